/*
 * Requests and parses liquid-level readings. The request carries only the command, so its send
 * string is the bare framed code. A reply's columns are read in groups of four: unit ID, remaining
 * rate, failed-communication count and success flag. Each group becomes a LiquidLevel through its
 * validating factory; groups that fail validation are logged and dropped, and the rest are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JALDETIX.Win.Common;

namespace RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;

/// <summary>
///     液量 要求データ
/// </summary>
internal class GetLiquidLevelRequestData : BaseData
{
    /// <summary>
    ///     コンストラクタ。
    /// </summary>
    public GetLiquidLevelRequestData() => DataCommand = DataCommand.GetLiquidLevel;
}

/// <summary>
///     液量 応答データ
/// </summary>
internal class GetLiquidLevelResponseData : BaseData
{
    /// <summary>
    ///     コンストラクタ。
    /// </summary>
    private GetLiquidLevelResponseData(LiquidLevel[] items)
    {
        DataCommand = DataCommand.GetLiquidLevel;
        Items = items;
    }

    /// <summary>
    ///     受信項目から生成する
    /// </summary>
    public static GetLiquidLevelResponseData CreateFromReceivedItems(string[] columns)
    {
        // An empty reply yields an empty Items array rather than null, so callers can iterate
        // without a check.
        if (!columns.Any())
        {
            DebugLog.PutLog("受信液量データが空。", DebugLog.Division.Error);
            return new GetLiquidLevelResponseData(Array.Empty<LiquidLevel>());
        }

        // A column count that is not a multiple of four discards the whole reply, because the
        // groups cannot be aligned. For example, 7 columns give no items even if the first four
        // are valid.
        if (0 != columns.Length % 4)
        {
            DebugLog.PutLog($"受信液量データの項目数が4の倍数でない。columns.Length={columns.Length}", DebugLog.Division.Warning);
            return new GetLiquidLevelResponseData(Array.Empty<LiquidLevel>());
        }

        var items = new List<LiquidLevel>();
        // Example: 8 columns give groups starting at indices 0 and 4. A group that fails
        // validation returns null and is left out, so Items can be shorter than columns.Length /
        // 4.
        for (var columnIndex = 0; columnIndex < columns.Length; columnIndex += 4)
        {
            var line = LiquidLevel.CreateFromReceivedItems(columns.Skip(columnIndex).Take(4).ToArray());
            if (null != line)
            {
                items.Add(line);
            }
        }
        return new GetLiquidLevelResponseData(items.ToArray());
    }

    /// <summary>
    ///     項目（液量）
    /// </summary>
    public LiquidLevel[] Items { get; }

    /// <summary>
    ///     文字列化
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        for (var i = 0; i < Items.Length; i++)
        {
            sb.Append($"Items[{i}]{Environment.NewLine}{Items[i]}");
        }
        return sb.ToString();
    }
}

/// <summary>
///     液量
/// </summary>
internal class LiquidLevel
{
    /// <summary>
    ///     コンストラクタ。
    /// </summary>
    private LiquidLevel(string id, int remainingRate, int communicationFailedCount, bool isCommunicationSuccessful)
    {
        Id = id;
        RemainingRate = remainingRate;
        CommunicationFailedCount = communicationFailedCount;
        IsCommunicationSuccessful = isCommunicationSuccessful;
    }
    
    /// <summary>
    ///     受信項目から生成する。
    /// </summary>
    public static LiquidLevel? CreateFromReceivedItems(string[] columns)
    {
        if (!columns.Any())
        {
            DebugLog.PutLog("液量項目が0件のため、液量データを生成できない。", DebugLog.Division.Warning);
            return null;
        }

        // Built once so that every failure message below shows the whole group.
        var columnLog = $"columns=【{string.Join(",", columns)}】";

        var columnIndex = 0;
        if (columns.Length <= columnIndex)
        {
            DebugLog.PutLog($"IDが存在しないため、液量データを生成できない。{columnLog}", DebugLog.Division.Warning);
            return null;
        }
        var id = columns[columnIndex++];

        if (columns.Length <= columnIndex)
        {
            DebugLog.PutLog($"残量率が存在しないため、液量データを生成できない。{columnLog}", DebugLog.Division.Warning);
            return null;
        }
        // The rate must parse as an integer and lie in 0..9999 inclusive, so "10000" or "-1"
        // rejects the group.
        if (!int.TryParse(columns[columnIndex], out var remainingRate))
        {
            DebugLog.PutLog($"残量率が整数でないため、液量データを生成できない。残量率={columns[columnIndex]}。{columnLog}", DebugLog.Division.Warning);
            return null;
        }
        if ((remainingRate < 0) || (9999 < remainingRate))
        {
            DebugLog.PutLog($"残量率が0～9999の範囲外であるため、液量データを生成できない。残量率={remainingRate}。{columnLog}", DebugLog.Division.Warning);
            return null;
        }
        columnIndex++;

        if (columns.Length <= columnIndex)
        {
            DebugLog.PutLog($"通信失敗回数が存在しないため、液量データを生成できない。{columnLog}", DebugLog.Division.Warning);
            return null;
        }
        // The failed count is only checked for being an integer, so any integer, including a
        // negative one, is accepted.
        if (!int.TryParse(columns[columnIndex], out var communicationFailedCount))
        {
            DebugLog.PutLog($"通信失敗回数が整数でないため、液量データを生成できない。通信失敗回数={columns[columnIndex]}。{columnLog}", DebugLog.Division.Warning);
            return null;
        }
        columnIndex++;

        if (columns.Length <= columnIndex)
        {
            DebugLog.PutLog($"通信成功有無が存在しないため、液量データを生成できない。{columnLog}", DebugLog.Division.Warning);
            return null;
        }
        // Only the exact text "1" means success. "0", "true" or anything else gives false without
        // rejecting the group.
        var isCommunicationSuccessful = columns[columnIndex] == "1";

        return new LiquidLevel(id, remainingRate, communicationFailedCount, isCommunicationSuccessful);
    }

    /// <summary>
    ///     子器ID
    /// </summary>
    public string Id { get; }

    /// <summary>
    ///     残量率
    /// </summary>
    public int RemainingRate { get; }

    /// <summary>
    ///     通信失敗回数
    /// </summary>
    public int CommunicationFailedCount { get; }
    
    /// <summary>
    ///     通信成功有無
    /// </summary>
    public bool IsCommunicationSuccessful { get; }
    
    /// <summary>
    ///     文字列化
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        // LiquidLevel derives from object, so the first line is the type's full name, followed by
        // one name,value line per property.
        sb.Append(base.ToString());
        sb.Append($"{Environment.NewLine}UnitId,{Id}");
        sb.Append($"{Environment.NewLine}RemainingRate,{RemainingRate}");
        sb.Append($"{Environment.NewLine}CommunicationFailedCount,{CommunicationFailedCount}");
        sb.Append($"{Environment.NewLine}IsCommunicationSuccessful,{IsCommunicationSuccessful}");
        return sb.ToString();
    }
}
