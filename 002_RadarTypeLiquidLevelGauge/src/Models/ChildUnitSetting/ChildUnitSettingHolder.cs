/*
 * Keeps the list of child unit settings stored in ChildUnitSetting.tsv in the Config directory.
 * The list base class handles the file, ChildUnitSetting parses and writes each row, and the
 * machine number is the item key. Construction optionally loads the file and then makes sure
 * machines 1 to 15 have settings.
 */
using JALDETIX.Win.Common;
using RadarTypeLiquidLevelGauge.Configurations;
using System.Collections.Generic;
using System.Linq;

namespace RadarTypeLiquidLevelGauge.Models.ChildUnitSetting
{
    class ChildUnitSettingHolder : ListModelBase<ChildUnitSetting>
    {
        public ChildUnitSettingHolder(bool needsToLoad) : base(GetFilePath(), true, null, "\t")
        {
            if (needsToLoad)
            {
                string errorMessage;
                // A failed load is only logged as a warning, so construction continues and
                // AutoAddItems can still fill in defaults.
                if (!this.LoadFromTsv(out errorMessage)) { DebugLog.PutLog("子機設定ファイルの読込失敗。" + this.FilePath + "。" + errorMessage, DebugLog.Division.Warning); }
            }
            this.AutoAddItems();
        }

        #region Implements of extend class

        protected override bool TryParse(string[] columns, out ChildUnitSetting toItem, out string errorMessage) => ChildUnitSetting.TryParse(columns, out toItem, out errorMessage);

        protected override string[] ToColumns(ChildUnitSetting item) => ChildUnitSetting.ToColumns(item);

        /// <summary>
        /// Two settings are the same item when both are non-null and share a MachineNo; a null on
        /// either side never matches.
        /// </summary>
        protected override bool EqualsKey(ChildUnitSetting item1, ChildUnitSetting item2) 
            => item1 != null && item2 != null && item1.MachineNo  == item2.MachineNo;

        protected override string[] ColumnTitles
        {
            get
            {
                return new string[] { "号機No", "子機ID", "コメント", "表示有無", "コメント２", "残量「満」の閾値", "残量「高」の閾値", "残量「中」の閾値", "残量「低」の閾値", "残量「満」の背景色", "残量「高」の背景色", "残量「中」の背景色", "残量「低」の背景色", "残量「空」の背景色", "通信断の背景色" };
            }
        }
        #endregion

        private void AutoAddItems()
        {
            // 最低15号機分のChildUnitSettingを作成する．
            // 最低15号機分揃っていない場合は，1～15号機の設定を作成し直す(既存の号機の設定は引き継ぐ)．
            var itemArray = this.GetItems();
            // A list with 15 or more items is kept as it is, whatever machine numbers it holds.
            if (itemArray.Any() && 15 <= itemArray.Length) return;
            var list = new List<ChildUnitSetting>();
            // Rebuilds machines 1 to 15, keeping the existing setting for each number found and
            // otherwise creating a hidden one; for machine 3 the new unit ID is 0004. Items
            // numbered outside 1 to 15 are left out of the new list.
            for (int machineNo = 1; machineNo <= 15; ++machineNo)
            {
                var existingSetting = itemArray.FirstOrDefault(n => n.MachineNo == machineNo);
                list.Add(existingSetting ?? new ChildUnitSetting(machineNo, string.Format("{0:D4}", machineNo + 1)));
            }
            this.SetItems(list.OrderBy(n => n.MachineNo).ToList());
        }

        private static string GetFilePath()
        {
            return System.IO.Path.Combine(ApplicationConfiguration.ConfigDirectory, "ChildUnitSetting.tsv");
        }
    }
}
