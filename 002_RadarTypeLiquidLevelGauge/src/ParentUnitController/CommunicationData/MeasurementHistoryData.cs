/*
 * Requests and parses measurement history for one unit over a time range. The request sends the
 * unit ID, then the seven GetRequestDateTime fields for the start and seven for the end. The reply
 * starts with a status column and the unit ID, followed by groups of eight columns. Each group
 * goes to MeasurementHistory.CreateFromReceivedItems, and null results are dropped. The status
 * only sets IsReadSuccessful, so items are returned even when the read is reported as failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JALDETIX.Win.Common;

namespace RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;

/// <summary>
///     測定履歴 要求データ
/// </summary>
internal class GetMeasurementHistoryRequestData : BaseData
{
    /// <summary>
    ///     コンストラクタ。
    /// </summary>
    public GetMeasurementHistoryRequestData(string unitId, DateTime fromDateTime, DateTime toDateTime)
    {
        DataCommand = DataCommand.GetMeasHistory;
        UnitId = unitId;
        FromDateTime = fromDateTime;
        ToDateTime = toDateTime;
     }
    
    /// <summary>
    ///     子器ID
    /// </summary>
    private string UnitId { get; }

    /// <summary>
    ///     日時(FROM)
    /// </summary>
    private DateTime FromDateTime { get; }

    /// <summary>
    ///     日時(TO)
    /// </summary>
    private DateTime ToDateTime { get; }
    
    /// <summary>
    ///     文字列化
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append(base.ToString());
        sb.Append($"{Environment.NewLine}UnitId,{UnitId}");
        sb.Append($"{Environment.NewLine}FromDateTime,{FromDateTime}");
        sb.Append($"{Environment.NewLine}ToDateTime,{ToDateTime}");
        return sb.ToString();
    }

    /// <summary>
    ///     送信文字列化
    /// </summary>
    public override string ToSendDataString()
    {
        // Fifteen fields in all: the unit ID, then the start and end each as year, month, day,
        // hour, minute, second and day of week.
        var items = new List<string>(new[]
        {
            UnitId
        });
        items.AddRange(GetRequestDateTime(FromDateTime).ToList());
        items.AddRange(GetRequestDateTime(ToDateTime).ToList());
        return string.Join(Division, items);
    }
}

/// <summary>
///     測定履歴 応答データ
/// </summary>
internal class GetMeasurementHistoryResponseData : BaseData
{
    /// <summary>
    ///     コンストラクタ。
    /// </summary>
    private GetMeasurementHistoryResponseData(bool isReadSuccessful, string unitId, MeasurementHistory?[] items)
    {
        DataCommand = DataCommand.GetMeasHistory;
        IsReadSuccessful = isReadSuccessful;
        UnitId = unitId;
        Items = items;
    }

    /// <summary>
    ///     読込成功有無
    /// </summary>
    public bool IsReadSuccessful { get; }
    
    /// <summary>
    ///     子器ID
    /// </summary>
    private string UnitId { get; }
    
    /// <summary>
    ///     項目（履歴）
    /// </summary>
    public MeasurementHistory?[] Items { get; }

    /// <summary>
    ///     受信項目から生成する
    /// </summary>
    public static GetMeasurementHistoryResponseData CreateFromReceivedItems(string[] columns)
    {
        // An empty reply counts as a successful read with an empty unit ID and no items.
        if (!columns.Any())
        {
            DebugLog.PutLog("測定履歴データなし。", DebugLog.Division.Information);
            return new GetMeasurementHistoryResponseData(true, string.Empty, new MeasurementHistory[0]);
        }

        var columnLog = $"columns=【{string.Join(",", columns)}】";

        // After the two header columns, the rest must divide into whole groups of eight. For
        // example, 2 columns pass with no rows and 18 pass with two, while 1 or 11 columns are
        // rejected here.
        if (0 != (columns.Length - 2) % 8)
        {
            DebugLog.PutLog($"測定履歴データの項目数が8の倍数でない。columns.Length={columns.Length}。{columnLog}", DebugLog.Division.Warning);
            return null;
        }
        
        var columnIndex = 0;

        var items = new List<MeasurementHistory>();

        // 状態
        var resultState = columns[columnIndex++];

        // UnitId
        var unitId = columns[columnIndex++];
        
        // 項目列
        for (var rowIndex = columnIndex; rowIndex < columns.Length; rowIndex += 8)
        {
            // Groups start at rowIndex 2, 10, 18 and so on; any group for which the item factory
            // returns null is skipped.
            var item = MeasurementHistory.CreateFromReceivedItems(columns.Skip(rowIndex).Take(8).ToArray());
            if (null != item)
            {
                items.Add(item);
            }
        }

        // Only the exact status "1" counts as success. Any other value is logged as an error, but
        // the parsed items are still returned.
        if (resultState != "1")
        {
            DebugLog.PutLog($"測定履歴データの読込エラー。{string.Join(",", columns)}", DebugLog.Division.Error);
        }

        return new GetMeasurementHistoryResponseData(resultState == "1", unitId, items.ToArray());
    }
    
    /// <summary>
    ///     文字列化
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append($"{Environment.NewLine}IsReadSuccessful: {IsReadSuccessful}");
        sb.Append($",{Environment.NewLine}UnitId: {UnitId}");
        // Items are joined with CRLF, and the whole output begins with a line break before
        // IsReadSuccessful.
        sb.Append($",{Environment.NewLine}Items: {string.Join("\r\n", Items.Select(n => n))}");
        return sb.ToString();
    }
}
