/*
 * Holds the display settings for one child unit, identified by its machine number: unit ID, two
 * comments, visibility, four remaining-level thresholds and six background brushes. TryParse turns
 * one row of text columns into a setting by reading the columns in the order of
 * ParseConfigurations, and ToColumns writes them back in that same order, so the two must change
 * together. DeepCopy and EqualsValue copy and compare every field. The Set methods change fields
 * in place and write a debug log entry only for values that actually change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using JALDETIX.Win.Common;

namespace RadarTypeLiquidLevelGauge.Models.ChildUnitSetting
{
    public class ChildUnitSetting : IDeepCopyable<ChildUnitSetting>
    {
        public int MachineNo { get; }
        public string UnitId { get; private set; }
        public string Comment { get; private set; }
        public bool Visible { get; private set; }
        public string Comment2 { get; private set; }
        /// <summary>
        /// The thresholds default to 90, 70, 30 and 10 and the brushes default to these colors;
        /// only the short constructor keeps these defaults, because the full constructor overwrites
        /// every one.
        /// </summary>
        public int RemainingFullThreshold { get; private set; } = 90;
        public int RemainingHighThreshold { get; private set; } = 70;
        public int RemainingMediumThreshold { get; private set; } = 30;
        public int RemainingLowThreshold { get; private set; } = 10;

        public Brush BackgroundFull { get; private set; } = Brushes.LightSkyBlue;
        public Brush BackgroundHigh { get; private set; } = Brushes.LightGreen;
        public Brush BackgroundMedium { get; private set; } = Brushes.White;
        public Brush BackgroundLow { get; private set; } = Brushes.Yellow;
        public Brush BackgroundCritical { get; private set; } = Brushes.Red;
        public Brush BackgroundFailedCommunication { get; private set; } = Brushes.Gray;

        /// <summary>
        /// Assigns every field as given with no validation, so values such as null brushes are
        /// stored unchanged.
        /// </summary>
        public ChildUnitSetting(
            int machineNo,
            string unitId,
            string comment,
            bool visible,
            string comment2,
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
            this.MachineNo = machineNo;
            this.UnitId = unitId;
            this.Comment = comment;
            this.Visible = visible;
            this.Comment2 = comment2;
            this.RemainingFullThreshold = remainingFullThreshold;
            this.RemainingHighThreshold = remainingHighThreshold;
            this.RemainingMediumThreshold = remainingMediumThreshold;
            this.RemainingLowThreshold = remainingLowThreshold;
            this.BackgroundFull = backgroundFull;
            this.BackgroundHigh = backgroundHigh;
            this.BackgroundMedium = backgroundMedium;
            this.BackgroundLow = backgroundLow;
            this.BackgroundCritical = backgroundCritical;
            this.BackgroundFailedCommunication = backgroundFailedCommunication;
        }

        /// <summary>
        /// Used for rows without the added columns and for auto-created machines; Comment2 stays
        /// null and the thresholds and brushes keep their initializer defaults.
        /// </summary>
        public ChildUnitSetting(int machineNo, string unitId, string comment = "", bool visible = false)
        {
            this.MachineNo = machineNo;
            this.UnitId = unitId;
            this.Comment = comment;
            this.Visible = visible;
        }

        /// <summary>
        /// Passes every field to the full constructor, so the copy holds the same string and brush
        /// references as this object; later Set calls on either object replace references rather
        /// than altering the shared ones.
        /// </summary>
        public ChildUnitSetting DeepCopy()
        {
            return new ChildUnitSetting(
                this.MachineNo,
                this.UnitId,
                this.Comment,
                this.Visible,
                this.Comment2,
                this.RemainingFullThreshold,
                this.RemainingHighThreshold,
                this.RemainingMediumThreshold,
                this.RemainingLowThreshold,
                this.BackgroundFull,
                this.BackgroundHigh,
                this.BackgroundMedium,
                this.BackgroundLow,
                this.BackgroundCritical,
                this.BackgroundFailedCommunication);
        }

        /// <summary>
        /// Strings compare by value, but Brush has no equality operator of its own, so two distinct
        /// brushes of the same color count as different.
        /// </summary>
        public bool EqualsValue(ChildUnitSetting target)
        {
            // A null target is never equal; otherwise the first differing field ends the
            // comparison.
            if (target == null) return false;
            if (target.MachineNo != this.MachineNo) return false;
            if (target.UnitId != this.UnitId) return false;
            if (target.Comment != this.Comment) return false;
            if (target.Visible != this.Visible) return false;
            if (target.Comment2 != this.Comment2) return false;
            if (target.RemainingFullThreshold != this.RemainingFullThreshold) return false;
            if (target.RemainingHighThreshold != this.RemainingHighThreshold) return false;
            if (target.RemainingMediumThreshold != this.RemainingMediumThreshold) return false;
            if (target.RemainingLowThreshold != this.RemainingLowThreshold) return false;
            if (target.BackgroundFull != this.BackgroundFull) return false;
            if (target.BackgroundHigh != this.BackgroundHigh) return false;
            if (target.BackgroundMedium != this.BackgroundMedium) return false;
            if (target.BackgroundLow != this.BackgroundLow) return false;
            if (target.BackgroundCritical != this.BackgroundCritical) return false;
            if (target.BackgroundFailedCommunication != this.BackgroundFailedCommunication) return false;
            
            return true;
        }

        /// <summary>
        /// One entry per column, in file order: the title used in error messages, a maximum length
        /// passed to the parser (null for none), and the parser that turns the text into a value.
        /// TryParse casts the results by index, so index 0 must yield an int, 1 and 2 strings, 3 a
        /// bool, 4 a string, 5 to 8 ints and 9 to 14 brushes.
        /// </summary>
        private static readonly ParseConfiguration[] ParseConfigurations = new ParseConfiguration[]
        {
            new ParseConfiguration("号機No", null, ParseHelper.TryParseInt),
            new ParseConfiguration("子機ID", 4, ParseHelper.TryParseString),
            new ParseConfiguration("コメント", 10, ParseHelper.TryParseString),
            new ParseConfiguration("表示有無", null, ParseHelper.TryParseBool),
            new ParseConfiguration("コメント２", 10, ParseHelper.TryParseString),
            new ParseConfiguration("残量「満」の閾値", null, ParseHelper.TryParseInt),
            new ParseConfiguration("残量「高」の閾値", null, ParseHelper.TryParseInt),
            new ParseConfiguration("残量「中」の閾値", null, ParseHelper.TryParseInt),
            new ParseConfiguration("残量「低」の閾値", null, ParseHelper.TryParseInt),
            new ParseConfiguration("残量「満」の背景色", null, ParseHelper.TryParseSolidColorBrush),
            new ParseConfiguration("残量「高」の背景色", null, ParseHelper.TryParseSolidColorBrush),
            new ParseConfiguration("残量「中」の背景色", null, ParseHelper.TryParseSolidColorBrush),
            new ParseConfiguration("残量「低」の背景色", null, ParseHelper.TryParseSolidColorBrush),
            new ParseConfiguration("残量「空」の背景色", null, ParseHelper.TryParseSolidColorBrush),
            new ParseConfiguration("通信断の背景色", null, ParseHelper.TryParseSolidColorBrush),
        };

        /// <summary>
        /// Returns false with errorMessage set and toData null for a null array, a too-short row or
        /// a column its parser rejects; columns beyond the fifteenth are ignored.
        /// </summary>
        public static bool TryParse(string[] items, out ChildUnitSetting toData, out string errorMessage)
        {
            toData = null; errorMessage = string.Empty;
            if (items == null) { errorMessage = "文字列配列がnullのためパースできない。"; return false; }

            // itemsIndex is the column being read and always equals the number of values already
            // added to itemList.
            int itemsIndex = 0;
            var itemList = new List<object>();
            foreach (var conf in ParseConfigurations)
            {
                // 不足有り
                if (items.Length <= itemsIndex)
                {
                    // A row with exactly four columns first runs short at Comment2 and takes the
                    // fallback below. A row with 5 to 14 columns runs short at a later column and
                    // is rejected, as is a row with fewer than four.
                    var tempError = string.Format("文字列配列の要素数が少ないため、{0}をパースできない。items.Length={1} itemsIndex={2}", conf.Title, items.Length, itemsIndex);
                    #region 追加フィールドに対応
                    // コメント２以降の列がなかった場合、既定値で作成する
                    if (conf.Title == "コメント２")
                    {
                        // The logged text is the same message that would otherwise have become
                        // errorMessage.
                        DebugLog.PutLog(tempError, DebugLog.Division.Warning);
                        // The short row is logged as a warning but still succeeds, and the
                        // remaining fields take constructor defaults.
                        toData = new ChildUnitSetting((int)itemList[0], (string)itemList[1], (string)itemList[2], (bool)itemList[3]);
                        return true;
                    }
                    #endregion
                    errorMessage = tempError;
                    return false;
                }

                (string parseError, var value) = conf.TryParseFunc(conf.Title, items[itemsIndex], conf.MaxLength);
                // The parser reports failure through a non-empty error string in its returned
                // tuple; the message adds the raw text and its zero-based column index.
                if (!string.IsNullOrEmpty(parseError))
                { errorMessage = string.Format("{0} 値={1} itemsIndex={2}", parseError, items[itemsIndex], itemsIndex); return false; }

                itemList.Add(value);
                ++itemsIndex;
            }

            // The column titled for an empty remaining level fills BackgroundCritical.
            toData = new ChildUnitSetting(
                (int)itemList[0],
                (string)itemList[1],
                (string)itemList[2],
                (bool)itemList[3],
                (string)itemList[4],
                (int)itemList[5],
                (int)itemList[6],
                (int)itemList[7],
                (int)itemList[8],
                (Brush)itemList[9],
                (Brush)itemList[10],
                (Brush)itemList[11],
                (Brush)itemList[12],
                (Brush)itemList[13],
                (Brush)itemList[14]);
            return true;
        }

        /// <summary>
        /// Writes the columns in the same order TryParse reads them. Each brush is cast to
        /// SolidColorBrush, so a setting holding any other Brush type throws InvalidCastException
        /// here.
        /// </summary>
        public static string[] ToColumns(ChildUnitSetting data)
        {
            return new string[] {
                string.Format("{0}", data.MachineNo),
                data.UnitId,
                data.Comment,
                string.Format("{0}", data.Visible),
                data.Comment2,
                string.Format("{0}", data.RemainingFullThreshold),
                string.Format("{0}", data.RemainingHighThreshold),
                string.Format("{0}", data.RemainingMediumThreshold),
                string.Format("{0}", data.RemainingLowThreshold),
                ConvertSolidColorBrushToColorCode((SolidColorBrush)data.BackgroundFull),
                ConvertSolidColorBrushToColorCode((SolidColorBrush)data.BackgroundHigh),
                ConvertSolidColorBrushToColorCode((SolidColorBrush)data.BackgroundMedium),
                ConvertSolidColorBrushToColorCode((SolidColorBrush)data.BackgroundLow),
                ConvertSolidColorBrushToColorCode((SolidColorBrush)data.BackgroundCritical),
                ConvertSolidColorBrushToColorCode((SolidColorBrush)data.BackgroundFailedCommunication)
            };
        }

        // 「#AARRGGBB」の形式で返す(ARGBの16進数8桁)
        private static string ConvertSolidColorBrushToColorCode(SolidColorBrush brush)
        {
            // Transparent is only the initial value; Invoke runs synchronously, so color already
            // holds the brush's color when the string is built.
            Color color = Colors.Transparent;

            // UIスレッドでbrush.Colorにアクセスする
            System.Windows.Application.Current.Dispatcher.Invoke(() => color = brush.Color);

            // Each channel becomes two uppercase hex digits, so opaque red gives #FFFF0000.
            return $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        /// <summary>
        /// Produces a single comma-separated line of labeled values for logging, with the four
        /// thresholds and the six brushes each grouped after one label.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format(" MachineNo,{0}", this.MachineNo));
            sb.Append(",UnitId," + this.UnitId);
            sb.Append(",Comment," + this.Comment);
            sb.Append(string.Format(",Visible,{0}", this.Visible));
            sb.Append(",Comment2," + this.Comment2);
            sb.Append(string.Format(",Threshold,{0},{1},{2},{3}", this.RemainingFullThreshold, this.RemainingHighThreshold, this.RemainingMediumThreshold, this.RemainingLowThreshold));
            sb.Append(string.Format(",Background,{0},{1},{2},{3},{4},{5}", this.BackgroundFull, this.BackgroundHigh, BackgroundMedium, this.BackgroundLow, this.BackgroundCritical, this.BackgroundFailedCommunication));

            return sb.ToString();
        }

        /// <summary>
        /// Each Set method returns without logging when the value is unchanged, so only real
        /// changes reach the debug log.
        /// </summary>
        public void SetUnitId(string unitId)
        {
            if (this.UnitId == unitId) return;
            DebugLog.PutLog($"子機IDを設定。号機No：{this.MachineNo}。{this.UnitId}->{unitId}");
            this.UnitId = unitId;

        }
        public void SetComment(string comment)
        {
            if (this.Comment == comment) return;
            DebugLog.PutLog($"コメントを設定。号機No：{this.MachineNo}。{this.Comment}->{comment}");
            this.Comment = comment;

        }
        public void SetVisible(bool visible)
        {
            if (this.Visible == visible) return;
            DebugLog.PutLog($"表示有無を設定。号機No：{this.MachineNo}。{this.Visible}->{visible}");
            this.Visible = visible;

        }
        public void SetComment2(string comment2)
        {
            if (this.Comment2 == comment2) return;
            DebugLog.PutLog($"コメント２を設定。号機No：{this.MachineNo}。{this.Comment2}->{comment2}");
            this.Comment2 = comment2;
        }
        /// <summary>
        /// Each threshold is compared and logged separately, so a call that changes only the low
        /// threshold writes one log entry.
        /// </summary>
        public void SetThreshold(int full, int high, int medium, int low)
        {
            if(this.RemainingFullThreshold != full)
            {
                DebugLog.PutLog($"残量「満」の閾値を設定。号機No：{this.MachineNo}。{this.RemainingFullThreshold}->{full}");
                this.RemainingFullThreshold = full;
            }
            if(this.RemainingHighThreshold != high)
            {
                DebugLog.PutLog($"残量「高」の閾値を設定。号機No：{this.MachineNo}。{this.RemainingHighThreshold}->{high}");
                this.RemainingHighThreshold = high;
            }
            if (this.RemainingMediumThreshold != medium)
            {
                DebugLog.PutLog($"残量「中」の閾値を設定。号機No：{this.MachineNo}。{this.RemainingMediumThreshold}->{medium}");
                this.RemainingMediumThreshold = medium;
            }
            if (this.RemainingLowThreshold != low)
            {
                DebugLog.PutLog($"残量「低」の閾値を設定。号機No：{this.MachineNo}。{this.RemainingLowThreshold}->{low}");
                this.RemainingLowThreshold = low;
            }            
        }
        /// <summary>
        /// Brushes compare by reference, so passing a new brush with the same color as the current
        /// one still logs and replaces it.
        /// </summary>
        public void SetBackground(
            Brush full,
            Brush high,
            Brush medium,
            Brush low,
            Brush critical,
            Brush failedCommunication)
        {
            if(this.BackgroundFull != full)
            {
                DebugLog.PutLog($"残量「満」の背景色を設定。号機No：{this.MachineNo}。{this.BackgroundFull}->{full}");
                this.BackgroundFull = full;
            }
            if (this.BackgroundHigh != high)
            {
                DebugLog.PutLog($"残量「高」の背景色を設定。号機No：{this.MachineNo}。{this.BackgroundHigh}->{high}");
                this.BackgroundHigh = high;
            }
            if (this.BackgroundMedium != medium)
            {
                DebugLog.PutLog($"残量「中」の背景色を設定。号機No：{this.MachineNo}。{this.BackgroundMedium}->{medium}");
                this.BackgroundMedium = medium;
            }
            if (this.BackgroundLow != low)
            {
                DebugLog.PutLog($"残量「低」の背景色を設定。号機No：{this.MachineNo}。{this.BackgroundLow}->{low}");
                this.BackgroundLow = low;
            }
            if (this.BackgroundCritical != critical)
            {
                DebugLog.PutLog($"残量「警告」の背景色を設定。号機No：{this.MachineNo}。{this.BackgroundCritical}->{critical}");
                this.BackgroundCritical = critical;
            }
            if (this.BackgroundFailedCommunication != failedCommunication)
            {
                DebugLog.PutLog($"通信異常の背景色を設定。号機No：{this.MachineNo}。{this.BackgroundFailedCommunication}->{failedCommunication}");
                this.BackgroundFailedCommunication = failedCommunication;
            }
        }
    }
}
