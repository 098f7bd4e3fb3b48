/*
 * Turns one record received from the parent unit, already split into text columns, into a measured
 * time and a remaining rate. CreateFromReceivedItems reads fixed positions: year, month, day,
 * hour, minute and second at 0 to 5, a column at 6 that is skipped unread, and the rate at 7. A
 * missing or non-integer column, or a date that DateTime.TryParse rejects, logs an error with all
 * columns and returns null instead of throwing, so callers must check for null. Columns after
 * index 7 are ignored.
 */
using JALDETIX.Win.Common;
using System;
using System.Linq;
using System.Text;

namespace RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData
{
    /// <summary>
    /// 測定履歴データのクラス
    /// </summary>
    public class MeasurementHistory
    {
        /// <summary>
        /// インスタンスを生成
        /// </summary>
        private MeasurementHistory(DateTime measurementDateTime, int remainingRate)
        {
            MeasurementDateTime = measurementDateTime;
            RemainingRate = remainingRate;
        }

        /// <summary>
        /// 測定日時
        /// </summary>
        public DateTime MeasurementDateTime { get; }

        /// <summary>
        /// 液量の残量率
        /// </summary>
        public int RemainingRate { get; }

        #region コンストラクタ処理

        /// <summary>
        /// 受信データ項目からインスタンスを生成
        /// </summary>
        public static MeasurementHistory CreateFromReceivedItems(string[] columns)
        {
            // 項目数が0件の場合
            if (!columns.Any())
            {
                // A null array is not handled here; Any throws ArgumentNullException before this
                // check.
                DebugLog.PutLog("受信データ項目数が0件のため、測定履歴データを生成できない。", DebugLog.Division.Error);
                return null;
            }

            // Built once and added to every later error message, so each log line shows the whole
            // record.
            var dataString = $"columns=【{string.Join(",", columns)}】";
            // itemsIndex steps through the columns in order: year, month, day, hour, minute,
            // second, day of week (skipped), then remaining rate.
            var itemsIndex = 0;

            // 要素数が少ない場合
            if (columns.Length <= itemsIndex)
            {
                DebugLog.PutLog($"測定日時（年）が存在しないため、測定履歴データを生成できない。{dataString}", DebugLog.Division.Error);
                return null;
            }

            // 測定日時（年）の変換処理
            if (!int.TryParse(columns[itemsIndex], out var year))
            {
                // int.TryParse allows surrounding spaces and a sign, so " 5" and "-1" pass here;
                // ranges are checked only when the full date is parsed.
                DebugLog.PutLog($"測定日時（年）が整数でないため、測定履歴データを生成できない。測定日時（年）={columns[itemsIndex]}。{dataString}", DebugLog.Division.Error);
                return null;
            }
            // Each increment moves to the next fixed position; removing one would shift every
            // later field.
            itemsIndex++;   // 読込位置を1つ進める

            // 要素数が少ない場合
            if (columns.Length <= itemsIndex)
            {
                DebugLog.PutLog($"測定日時（月）が存在しないため、測定履歴データを生成できない。{dataString}", DebugLog.Division.Error);
                return null;
            }

            // 測定日時（月）の変換処理
            if (!int.TryParse(columns[itemsIndex], out var month))
            {
                DebugLog.PutLog($"測定日時（月）が整数でないため、測定履歴データを生成できない。測定日時（月）={columns[itemsIndex]}。{dataString}", DebugLog.Division.Error);
                return null;
            }
            itemsIndex++;   // 読込位置を1つ進める

            // 要素数が少ない場合
            if (columns.Length <= itemsIndex)
            {
                DebugLog.PutLog($"測定日時（日）が存在しないため、測定履歴データを生成できない。{dataString}", DebugLog.Division.Error);
                return null;
            }

            // 測定日時（日）の変換処理
            if (!int.TryParse(columns[itemsIndex], out var day))
            {
                DebugLog.PutLog($"測定日時（日）が整数でないため、測定履歴データを生成できない。測定日時（日）={columns[itemsIndex]}。{dataString}", DebugLog.Division.Error);
                return null;
            }
            itemsIndex++;   // 読込位置を1つ進める

            // 要素数が少ない場合
            if (columns.Length <= itemsIndex)
            {
                DebugLog.PutLog($"測定日時（時）が存在しないため、測定履歴データを生成できない。{dataString}", DebugLog.Division.Error);
                return null;
            }

            // 測定日時（時）の変換処理
            if (!int.TryParse(columns[itemsIndex], out var hour))
            {
                DebugLog.PutLog($"測定日時（時）が整数でないため、測定履歴データを生成できない。測定日時（時）={columns[itemsIndex]}。{dataString}", DebugLog.Division.Error);
                return null;
            }
            itemsIndex++;   // 読込位置を1つ進める

            // 要素数が少ない場合
            if (columns.Length <= itemsIndex)
            {
                DebugLog.PutLog($"測定日時（分）が存在しないため、測定履歴データを生成できない。{dataString}", DebugLog.Division.Error);
                return null;
            }

            // 測定日時（分）の変換処理
            if (!int.TryParse(columns[itemsIndex], out var minutes))
            {
                DebugLog.PutLog($"測定日時（分）が整数でないため、測定履歴データを生成できない。測定日時（分）={columns[itemsIndex]}。{dataString}", DebugLog.Division.Error);
                return null;
            }
            itemsIndex++;   // 読込位置を1つ進める

            // 要素数が少ない場合
            if (columns.Length <= itemsIndex)
            {
                DebugLog.PutLog($"測定日時（秒）が存在しないため、測定履歴データを生成できない。{dataString}", DebugLog.Division.Error);
                return null;
            }

            // 測定日時（秒）の変換処理
            if (!int.TryParse(columns[itemsIndex], out var seconds))
            {
                DebugLog.PutLog($"測定日時（秒）が整数でないため、測定履歴データを生成できない。測定日時（秒）={columns[itemsIndex]}。{dataString}", DebugLog.Division.Error);
                return null;
            }
            itemsIndex++;   // 読込位置を1つ進める

            // 日時を生成し変換処理
            var datetimeString = $"{year}/{month}/{day} {hour}:{minutes}:{seconds}";
            // Ranges are checked here rather than per field: month 13, hour 24 or minute 60 all
            // give a string that fails to parse, so null is returned.
            if (!DateTime.TryParse(datetimeString, out var measurementDateTime))
            {
                DebugLog.PutLog($"測定日時のフォーマットが正しくないため、測定履歴データを生成できない。日時={datetimeString}。{dataString}", DebugLog.Division.Error);
                return null;
            }
            // Moves from index 6 to 7 without reading or checking column 6, so a record needs at
            // least 8 columns; one with exactly 7 fails at the rate check below.
            itemsIndex++;   // 読込位置を1つ進める（曜日を読み飛ばす）

            // 要素数が少ない場合
            if (columns.Length <= itemsIndex)
            {
                DebugLog.PutLog($"液量の残量率が存在しないため、測定履歴データを生成できない。{dataString}", DebugLog.Division.Error);
                return null;
            }

            // 液量の残量率の変換処理
            if (!int.TryParse(columns[itemsIndex], out var remainingRate))
            {
                // The rate is not range-checked, so values such as 150 or -5 are accepted.
                DebugLog.PutLog($"液量の残量率が整数でないため、測定履歴データを生成できない。液量の残量率={columns[itemsIndex]}。{dataString}", DebugLog.Division.Error);
                return null;
            }

            // 測定履歴データを生成し返却
            return new MeasurementHistory(measurementDateTime, remainingRate);
        }
        #endregion

        #region 共通メソッド

        /// <summary>
        /// このオブジェクトの文字列表現
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            // With no base class declared, base.ToString gives the type's full name, which forms
            // the first line before the field lines.
            builder.Append(base.ToString());
            builder.Append($"{Environment.NewLine}MeasurementDateTime,{MeasurementDateTime}");
            builder.Append($"{Environment.NewLine}RemainingRate,{RemainingRate}");
            return builder.ToString();
        }

        #endregion
    }
}
