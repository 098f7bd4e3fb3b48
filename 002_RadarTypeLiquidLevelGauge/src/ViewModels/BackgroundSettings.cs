/*
 * Holds the four remaining-level thresholds and six background brushes that the background-colour
 * dialog edits. Create copies them in from a ChildUnitSetting, and SetChildUnitSetting writes them
 * back to one. Thresholds are int? so a text box can be emptied. The string properties parse user
 * text, ignore text they can't parse, and call RaisedPropertyAction after each accepted change.
 * ValidateBackgroundSettings decides whether the dialog may accept: all four thresholds must be
 * set and ordered Low ≤ Medium ≤ High ≤ Full.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using JALDETIX.Win.Common;
using RadarTypeLiquidLevelGauge.Models.ChildUnitSetting;

namespace RadarTypeLiquidLevelGauge.ViewModels
{
    /// <summary>
    /// 背景色設定
    /// </summary>
    public class BackgroundSettings
    {
        #region Constructor

        /// <summary>
        /// 背景色設定のコンストラクタ
        /// </summary>
        /// <param name="remainingFullThreshold"></param>
        /// <param name="remainingHighThreshold"></param>
        /// <param name="remainingMediumThreshold"></param>
        /// <param name="remainingLowThreshold"></param>
        /// <param name="backgroundFull"></param>
        /// <param name="backgroundHigh"></param>
        /// <param name="backgroundMedium"></param>
        /// <param name="backgroundLow"></param>
        /// <param name="backgroundCritical"></param>
        /// <param name="backgroundFailedCommunication"></param>
        public BackgroundSettings(
            int remainingFullThreshold,
            int remainingHighThreshold,
            int remainingMediumThreshold,
            int remainingLowThreshold,
            Brush backgroundFull,
            Brush backgroundHigh,
            Brush backgroundMedium,
            Brush backgroundLow,
            Brush backgroundCritical,
            Brush backgroundFailedCommunication)
        {
            // 各閾値
            RemainingFullThreshold = remainingFullThreshold;
            // The constructor takes plain ints, so a new instance starts with all four thresholds
            // non-null; only the string setters can later make one null.
            RemainingHighThreshold = remainingHighThreshold;
            RemainingMediumThreshold = remainingMediumThreshold;
            RemainingLowThreshold = remainingLowThreshold;
            // 各背景色
            BackgroundFull = backgroundFull;
            // Brushes are stored as given with no null check, so a null brush from the source
            // setting is carried over unchanged.
            BackgroundHigh = backgroundHigh;
            BackgroundMedium = backgroundMedium;
            BackgroundLow = backgroundLow;
            BackgroundCritical = backgroundCritical;
            BackgroundFailedCommunication = backgroundFailedCommunication;
        }

        /// <summary>
        /// 子機のインスタンスから、背景色を生成して返却する
        /// </summary>
        /// <param name="childUnitSetting">子機の設定</param>
        /// <returns>背景色</returns>
        public static BackgroundSettings Create(ChildUnitSetting childUnitSetting)
        {
            // Argument order must match the constructor: four thresholds (Full, High, Medium,
            // Low), then six brushes. Swapping two ints or two brushes still compiles, so check
            // the order when adding a parameter.
            return new BackgroundSettings(
                childUnitSetting.RemainingFullThreshold,
                childUnitSetting.RemainingHighThreshold,
                childUnitSetting.RemainingMediumThreshold,
                childUnitSetting.RemainingLowThreshold,
                childUnitSetting.BackgroundFull,
                childUnitSetting.BackgroundHigh,
                childUnitSetting.BackgroundMedium,
                childUnitSetting.BackgroundLow,
                childUnitSetting.BackgroundCritical,
                childUnitSetting.BackgroundFailedCommunication);
        }

        #endregion

        /// <summary>
        /// 対象子機の背景色・残量閾値を更新する
        /// </summary>
        /// <param name="childUnitSetting">子機の設定</param>
        public void SetChildUnitSetting(ChildUnitSetting childUnitSetting)
        {
            // A threshold left empty (null) is written as 0 here; for example, a cleared Medium
            // field sends 0. Thresholds are written first, then brushes, and both calls run
            // without consulting ValidateBackgroundSettings.
            childUnitSetting.SetThreshold(RemainingFullThreshold ?? 0,
                                            RemainingHighThreshold ?? 0,
                                            RemainingMediumThreshold ?? 0,
                                            RemainingLowThreshold ?? 0);
            childUnitSetting.SetBackground(BackgroundFull,
                                            BackgroundHigh,
                                            BackgroundMedium,
                                            BackgroundLow,
                                            BackgroundCritical,
                                            BackgroundFailedCommunication);
        }

        #region 残量閾値

        #region RemainingFullThreshold,RemainingFullThresholdString

        /// <summary>
        /// 水位残量満タン
        /// </summary>
        public int? RemainingFullThreshold { get; private set; }

        /// <summary>
        /// 水位残量満タン(文字列)
        /// </summary>
        public string RemainingFullThresholdString
        {
            // Null is shown as an empty string, so a cleared threshold stays blank in the view
            // instead of showing 0.
            get => GetThreshold(RemainingFullThreshold);
            set
            {
                // Parse outcomes: "" or null gives (true, null) and clears the threshold; "75"
                // gives (true, 75). "7a" or a number outside int range gives (false, null): the
                // setter returns early, the old value stays and no notification is raised.
                var (success, threshold) = ParseThreshold(value);
                if (!success)
                    return;

                RemainingFullThreshold = threshold;
                // Runs only after a value has been accepted, so listeners re-evaluate on real
                // changes. The brush setters below never invoke it.
                RaisedPropertyAction?.Invoke();
            }
        }

        #endregion

        #region RemainingHighThreshold,RemainingHighThresholdString

        /// <summary>
        /// 水位残量High
        /// </summary>
        public int? RemainingHighThreshold { get; private set; }

        /// <summary>
        /// 水位残量Highブザー
        /// </summary>
        public string RemainingHighThresholdString
        {
            get => GetThreshold(RemainingHighThreshold);
            set
            {
                // Same rules as RemainingFullThresholdString: rejected text leaves the stored High
                // value untouched and raises nothing.
                var (success, threshold) = ParseThreshold(value);
                if (!success)
                    return;

                RemainingHighThreshold = threshold;
                RaisedPropertyAction?.Invoke();
            }
        }

        #endregion

        #region RemainingMediumThreshold,RemainingMediumThresholdString

        /// <summary>
        /// 水位残量Medium
        /// </summary>
        public int? RemainingMediumThreshold { get; private set; }

        /// <summary>
        /// 水位残量Mediumブザー
        /// </summary>
        public string RemainingMediumThresholdString
        {
            get => GetThreshold(RemainingMediumThreshold);
            set
            {
                // An empty Medium field becomes null, which makes ValidateBackgroundSettings
                // return false until a number is typed again.
                var (success, threshold) = ParseThreshold(value);
                if (!success)
                    return;

                RemainingMediumThreshold = threshold;
                RaisedPropertyAction?.Invoke();
            }
        }

        #endregion

        #region RemainingLowThreshold,RemainingLowThresholdString

        /// <summary>
        /// 水位残量Low
        /// </summary>
        public int? RemainingLowThreshold { get; private set; }

        /// <summary>
        /// 水位残量Lowブザー
        /// </summary>
        public string RemainingLowThresholdString
        {
            get => GetThreshold(RemainingLowThreshold);
            set
            {
                // Same parse-then-notify sequence for Low; the four string properties differ only
                // in which backing threshold they write.
                var (success, threshold) = ParseThreshold(value);
                if (!success)
                    return;

                RemainingLowThreshold = threshold;
                RaisedPropertyAction?.Invoke();
            }
        }

        #endregion

        #region GetThreshold,ParseThreshold

        /// <summary>
        /// 水位残量閾値をint？で受け取り、文字列で返却する
        /// </summary>
        /// <param name="nullableInt"></param>
        /// <returns></returns>
        private static string GetThreshold(int? nullableInt)
        {
            // Null maps to empty so that a round trip through ParseThreshold gives null again.
            if (nullableInt == null)
                return string.Empty;

            // For example, 40 becomes "40"; the value is formatted with the current culture.
            return $"{nullableInt.Value}";
        }

        /// <summary>
        /// 水位残量閾値を文字列で受け取り、int？で返却する
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static (bool Success, int? Threshold) ParseThreshold(string text)
        {
            // 文字列が空の場合、完全に消去したいので、nullをValueとして返す
            if (string.IsNullOrEmpty(text))
                return (true, null);

            // int.TryParse uses the current culture with integer rules. Surrounding spaces and a
            // sign are accepted (" 12 " gives 12, "-3" gives -3), while "1.5" and "1,000" are
            // rejected.
            if (!int.TryParse(text, out var threshold))
                return (false, null);

            return (true, threshold);
        }

        #endregion

        #endregion

        #region 各背景色

        /// <summary>
        /// FULL
        /// </summary>
        public Brush BackgroundFull { get; set; }

        /// <summary>
        /// HIGH
        /// </summary>
        public Brush BackgroundHigh { get; set; }

        /// <summary>
        /// MEDIUM
        /// </summary>
        public Brush BackgroundMedium { get; set; }

        /// <summary>
        /// LOW
        /// </summary>
        public Brush BackgroundLow { get; set; }

        /// <summary>
        /// CRITICAL
        /// </summary>
        public Brush BackgroundCritical { get; set; }

        /// <summary>
        /// 通信失敗時
        /// </summary>
        public Brush BackgroundFailedCommunication { get; set; }

        #endregion

        #region バリデーション

        /// <summary>
        /// バリデーション
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "SimplifyConditionalTernaryExpression")]
        public bool ValidateBackgroundSettings()
        {
            // All four thresholds must be set and non-decreasing from Low to Full; equal
            // neighbours pass. Example: Low 10, Medium 30, High 60, Full 90 gives true; High 60
            // with Full 50 gives false; any empty field gives false.
            return RemainingLowThreshold != null &&
                   RemainingMediumThreshold != null &&
                   RemainingHighThreshold != null &&
                   RemainingFullThreshold != null &&
                   RemainingLowThreshold <= RemainingMediumThreshold &&
                   RemainingMediumThreshold <= RemainingHighThreshold &&
                   RemainingHighThreshold <= RemainingFullThreshold ? true : false;
        }

        #endregion

        /// <summary>
        /// プロパティが変更されたら行うアクション
        /// </summary>
        public System.Action? RaisedPropertyAction
        {
            // Single subscriber slot: assigning replaces any earlier action, and while it is null
            // threshold edits notify nobody.
            get;
            set;
        }
    }
}
