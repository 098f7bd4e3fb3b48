/*
 * Frames every message exchanged with the parent unit and routes received frames to the matching
 * response type. A request is written as the prefix character, the command code, optional
 * comma-separated fields and the suffix character. Subclasses set DataCommand in their
 * constructors and override ToSendDataString to supply the fields, which ToSendString then wraps.
 * On receipt, CreateReceiveData cuts out the first prefix-to-suffix frame, splits it on commas and
 * passes it to the liquid-level, measurement-history or debug-log factory. Other commands are
 * logged and yield no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JALDETIX.Win.Common;

namespace RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;

/// <summary>
///     基底通受信データ
/// </summary>
internal abstract class BaseData
{
    /// <summary>
    ///     プレフィックス
    /// </summary>
    public const string Prefix = "\u0002";

    /// <summary>
    ///     サフィックス
    /// </summary>
    public const string Suffix = "\u0003";

    /// <summary>
    ///     区切り文字
    /// </summary>
    public const string Division = ",";

    /// <summary>
    ///     データコマンド
    /// </summary>
    public DataCommand DataCommand { get; protected set; }
    
    /// <summary>
    ///     文字列として出力する。
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append($"DataCommand,{DataCommand}");
        return sb.ToString();
    }

    /// <summary>
    ///     送信データ文字列に変換して出力する。
    /// </summary>
    /// <remarks>本クラスでは、送信データは空文字列。送信データがある場合はオーバーライドして実装する。</remarks>
    public virtual string ToSendDataString() => string.Empty;

    /// <summary>
    ///     送信データ文字列に変換して出力する。
    /// </summary>
    public string ToSendString()
    {
        // ToSendDataString is called here and again on the line that builds the full frame, so an
        // override runs twice per send. An empty result leaves out the division character, so a
        // bare command is framed with nothing between code and suffix.
        if (string.IsNullOrEmpty(ToSendDataString()))
        {
            return Prefix + DataCommand.ToCommunication() + Suffix;
        }

        // Example: a digital-output request for unit A1 switched on gives prefix + "02,A1,1" +
        // suffix.
        return Prefix + DataCommand.ToCommunication() + Division + ToSendDataString() + Suffix;
    }

    /// <summary>
    ///     受信データ文字列から受信データ構造体を生成して出力する。
    /// </summary>
    /// <param name="receivedString">受信データ文字列</param>
    /// <returns>受信データ構造体</returns>
    /// <remarks>Item1=受付有無,Item2=データ</remarks>
    public static (bool, BaseData?) CreateReceiveData(string receivedString)
    {
        // Item1 is false only when no complete frame is found: empty input, no prefix, or no
        // suffix after it. Once a frame is found, Item1 is true even if Item2 ends up null.
        if (string.IsNullOrEmpty(receivedString)) return (false, null);

        // プレフィックスの開始位置を特定する。
        var prefixStartAt = receivedString.IndexOf(Prefix, StringComparison.Ordinal);
        if (prefixStartAt < 0)
        {
            DebugLog.PutLog("受信データにプレフィックスがない。" + receivedString, DebugLog.Division.Error);
            return (false, null);
        }

        // サフィックスの開始位置をプレフィックス開始位置からサフィックス開始位置を特定する。
        var suffixStartAt = receivedString.IndexOf(Suffix, prefixStartAt, StringComparison.Ordinal);
        // A missing suffix returns without logging, so a frame whose end has not arrived is not
        // accepted. The search starts at the prefix, so a stray suffix before it is ignored.
        if (suffixStartAt < 0)
        {
            return (false, null);
        }

        // データ部を抜き出す。
        var data = receivedString.Substring(prefixStartAt + 1, suffixStartAt - prefixStartAt - 1);
        var columns = data.Split(new[] { Division }, StringSplitOptions.None);
        if (!columns.Any())
        {
            DebugLog.PutLog("受信データにデータ部がない。" + receivedString, DebugLog.Division.Warning);
            return (true, null);
        }

        // The first column must match a command code exactly, so "1" does not match "01".
        var columnCommand = DataCommandExtensions.DataCommandFromCommunication(columns[0]);
        if (null == columnCommand)
        {
            DebugLog.PutLog($"規定外のデータコマンドを受信した。{nameof(DataCommand)}={columns[0]}。{receivedString}", DebugLog.Division.Warning);
            return (true, null);
        }
        
        // データコマンド以降の項目は以降で配列化して取得する。
        var dataColumns = Array.Empty<string>();
        if (1 < columns.Length)
        {
            // Holds all columns after the command code, in order. A frame that holds only the code
            // leaves this empty, and each factory then handles that case.
            dataColumns = columns.Skip(1).Take(columns.Length - 1).ToArray();
        }
        
        switch (columnCommand)
        {
            case DataCommand.GetLiquidLevel:
                return (true, GetLiquidLevelResponseData.CreateFromReceivedItems(dataColumns));
                
            case DataCommand.GetMeasHistory:
                return (true, GetMeasurementHistoryResponseData.CreateFromReceivedItems(dataColumns));
                
            case DataCommand.GetDebugLog:
                // Debug-log text is passed unsplit, taken from the data after the command code, so
                // commas inside the message survive. The string still starts with the division
                // character when fields follow: "99,abc,def" gives ",abc,def".
                return (true, GetDebugLogResponseData.CreateFromReceivedItems(data.Substring(columns[0].Length)));
                
            default:
                {
                    // Commands with no case above, such as digital output, are logged and accepted
                    // without data.
                    DebugLog.PutLog($"受信に対応していないデータコマンドを受信した。{nameof(DataCommand)}={columnCommand}。{receivedString}", DebugLog.Division.Warning);
                    return (true, null);
                }
        }
    }
    /// <summary>
    ///     DateTimeから送信用の配列を生成する。
    /// </summary>
    public static string[] GetRequestDateTime(DateTime dateTime)
    {
        // Produces seven fields with no zero padding, so month 3 becomes "3". The last field is
        // DayOfWeek as an integer, from 0 for Sunday to 6 for Saturday.
        return new List<string>
        {
            $"{dateTime.Year}",
            $"{dateTime.Month}",
            $"{dateTime.Day}",
            $"{dateTime.Hour}",
            $"{dateTime.Minute}",
            $"{dateTime.Second}",
            $"{(int)dateTime.DayOfWeek}"
        }.ToArray();
    }
}
