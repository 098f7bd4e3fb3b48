using Livet;

namespace RadarTypeLiquidLevelGauge.Models
{
    /// <summary>
    /// 案内クラス
    /// </summary>
    public class Guidance : NotificationObject
    {
        /// <summary>
        /// 案内文を設定
        /// </summary>
        /// <param name="text">案内文</param>
        /// <param name="division">メッセージ区分</param>
        public void SetGuidance(string text, GuidanceDivision division)
        {
            // Both change notifications are raised on every call, even when the value is
            // unchanged, so bound views always refresh.
            Text = text;
            RaisePropertyChanged(nameof(Text));

            Division = division;
            RaisePropertyChanged(nameof(Division));
        }

        /// <summary>
        /// 案内文を取得
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// メッセージ区分を取得
        /// </summary>
        public GuidanceDivision Division { get; private set; }
    }
}
