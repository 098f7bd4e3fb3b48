/*
 * Immutable row for the user output CSV, holding measured time, machine number, remaining rate and
 * two comments. Create copies these from a MeasuredItem, and ToColumns turns a row into five text
 * columns in the same order as the column titles in UserOutputCsvItemHolder. EqualsValue compares
 * all five fields, and the holder also uses it as its key test, so two rows match only when every
 * field matches.
 */
using RadarTypeLiquidLevelGauge.Models.MeasuredData;
using JALDETIX.Win.Common;
using System;
using System.Linq;
using System.Text;

namespace RadarTypeLiquidLevelGauge.Models.UserOutputCsv
{
    /// <summary>
    /// ユーザ出力CSVアイテムのクラス
    /// </summary>
    internal class UserOutputCsvItem : IDeepCopyable<UserOutputCsvItem>
    {
        /// <summary>
        /// インスタンスを生成
        /// </summary>
        public UserOutputCsvItem(DateTime measuredDateTime, int machineNo, int remainingRate, string comment, string comment2)
        {
            MeasuredDateTime = measuredDateTime;
            MachineNo = machineNo;
            RemainingRate = remainingRate;
            Comment = comment;
            Comment2 = comment2;
        }

        /// <summary>
        /// 測定日時を取得
        /// </summary>
        public DateTime MeasuredDateTime { get; }

        /// <summary>
        /// 号機Noを取得
        /// </summary>
        public int MachineNo { get; }

        /// <summary>
        /// 残量率を取得
        /// </summary>
        public int RemainingRate { get; }

        /// <summary>
        /// コメントを取得
        /// </summary>
        public string Comment { get; }

        /// <summary>
        /// コメント2を取得
        /// </summary>
        public string Comment2 { get; }

        /// <summary>
        /// ディープコピー
        /// </summary>
        /// <returns></returns>
        public UserOutputCsvItem DeepCopy()
        {
            // Every field is a value type or a string, so a new instance with the same values is a
            // full copy.
            return new UserOutputCsvItem(MeasuredDateTime, MachineNo, RemainingRate, Comment, Comment2);
        }

        /// <summary>
        /// 値を比較
        /// </summary>
        public bool EqualsValue(UserOutputCsvItem target)
        {
            // 対象がnullの場合
            if (target == null)
            {
                return false;
            }

            // 測定日時が異なる場合
            if (target.MeasuredDateTime != MeasuredDateTime)
            {
                // DateTime inequality compares ticks, so two times that differ only by a
                // millisecond are unequal here, even though ToColumns prints both the same.
                return false;
            }

            // 号機Noが異なる場合
            if (target.MachineNo != MachineNo)
            {
                return false;
            }

            // 残量率が異なる場合
            if (target.RemainingRate != RemainingRate)
            {
                return false;
            }

            // コメントが異なる場合
            if (target.Comment != Comment)
            {
                return false;
            }

            // コメント2が異なる場合
            if (target.Comment2 != Comment2)
            {
                return false;
            }

            // 一致する場合
            return true;
        }

        /// <summary>
        /// ユーザ出力CSVアイテムからcsvの項目を生成し返却
        /// </summary>
        /// <param name="data">ユーザ出力CSVアイテム</param>
        /// <returns></returns>
        public static string[] ToColumns(UserOutputCsvItem data)
        {
            // The time is cut to whole seconds in year/month/day, 24-hour order; "/" and ":" in
            // the format are the current culture's separators. The column order must match
            // ColumnTitles in the holder.
            return new[]
            {
                string.Format("{0:yyyy/MM/dd HH:mm:ss}", data.MeasuredDateTime), // 測定日時
                string.Format("{0}", data.MachineNo), // 号機No
                string.Format("{0}", data.RemainingRate), // 残量率
                data.Comment, // コメント
                data.Comment2, // コメント2
            };
        }

        /// <summary>
        /// このオブジェクトの文字列表現を取得
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(string.Format(" MeasurementDateTime,{0:yyyy/MM/dd HH:mm:ss}", MeasuredDateTime));
            builder.Append(string.Format(",MachineNo,{0}", MachineNo));
            builder.Append(string.Format(",RemainingRate,{0}", RemainingRate));
            // A null comment gives ",Comment," with nothing after it.
            builder.Append(",Comment," + Comment);
            builder.Append(",Comment2," + Comment2);
            return builder.ToString();
        }

        /// <summary>
        /// 測定アイテムからユーザ出力CSVアイテムを生成
        /// </summary>
        public static UserOutputCsvItem Create(MeasuredItem measuredItem)
        {
            // measuredItem must not be null; its MeasurementDateTime becomes MeasuredDateTime.
            return new UserOutputCsvItem(
                measuredItem.MeasurementDateTime,
                measuredItem.MachineNo,
                measuredItem.RemainingRate,
                measuredItem.Comment,
                measuredItem.Comment2);
        }
    }
}
