/*
 * Builds the request that tells the parent unit to start measuring, carrying a start time, the
 * measurement interval in seconds, an error count and the child unit settings. ToSendDataString
 * flattens these into one list in fixed order: the start-time pieces from GetRequestDateTime, the
 * interval, the count, then the UnitId and two-digit machine number of each setting. It then joins
 * them with the base class's Division. ToString gives a multi-line form for logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData
{
    /// <summary>
    /// 計測開始処理要求データ
    /// </summary>
    class MeasurementStartRequestData : BaseData
    {
        /// <summary>
        /// インスタンスを生成
        /// </summary>
        /// <param name="settings">機器設定</param>
        /// <param name="startDateTime">計測開始日時</param>
        /// <param name="liquidMeasurementIntervalSeconds">液面測定周期</param>
        /// <param name="errorThreshold">異常継続回数</param>
        public MeasurementStartRequestData(Models.ChildUnitSetting.ChildUnitSetting[] settings, DateTime startDateTime, int liquidMeasurementIntervalSeconds, int errorThreshold) : base()
        {
            // The base constructor has already run, so this sets the command for this request
            // type.
            DataCommand = DataCommand.StartMeas;
            Settings = settings;
            StartDateTime = startDateTime;
            LiquidMeasurementIntervalSeconds = liquidMeasurementIntervalSeconds;
            ErrorThreshold = errorThreshold;
        }

        /// <summary>
        /// 機器設定
        /// </summary>
        private Models.ChildUnitSetting.ChildUnitSetting[] Settings { get; }

        /// <summary>
        /// 計測開始日時
        /// </summary>
        private DateTime StartDateTime { get; }

        /// <summary>
        /// 液面測定周期
        /// </summary>
        public int LiquidMeasurementIntervalSeconds { get; }

        /// <summary>
        /// 異常継続回数
        /// </summary>
        public int ErrorThreshold { get; }

        #region 共通メソッド

        /// <summary>
        /// このオブジェクトの文字列表現
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(base.ToString());
            // The identity Select joins each setting's own ToString with "/"; settings must not be
            // null here or in ToSendDataString.
            builder.Append($"{Environment.NewLine}" + "Settings," + string.Join("/", Settings.Select(n => n)));
            builder.Append($"{Environment.NewLine}StartDateTime,{StartDateTime}");
            builder.Append($"{Environment.NewLine}LiquidMeasurementIntervalSeconds,{LiquidMeasurementIntervalSeconds}");
            builder.Append($"{Environment.NewLine}ErrorThreshold,{ErrorThreshold}");
            return builder.ToString();
        }

        /// <summary>
        /// 送信用データの文字列表現を取得
        /// </summary>
        /// <returns></returns>
        public override string ToSendDataString()
        {
            // The position of each value comes from the order of the Add calls below, so
            // reordering them changes the message. Empty settings end the message after the error
            // count.
            var collect = new List<string>();

            // 送信日時
            collect.AddRange(GetRequestDateTime(StartDateTime).ToList());

            // 液面測定周期
            collect.Add($"{LiquidMeasurementIntervalSeconds}");

            // 異常継続回数
            collect.Add($"{ErrorThreshold}");

            // 機器設定の数だけ追加
            foreach (var settingData in Settings)
            {
                // ID
                collect.Add(settingData.UnitId);

                // 機器番号
                collect.Add($"{settingData.MachineNo:D2}");
            }

            // カンマ区切りにして返却
            return string.Join(Division, collect);
        }
        #endregion
    }
}
