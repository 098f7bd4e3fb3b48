/*
 * Maps each DataCommand value to the fixed code used on the wire and back again. BaseData uses the
 * forward mapping when framing requests and the reverse lookup when dispatching received frames.
 * ToCommunication indexes the dictionary directly, so a value missing from it throws
 * KeyNotFoundException when sent.
 */
using System.Collections.Generic;

namespace RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;

/// <summary>
///     データコマンド列挙型拡張
/// </summary>
internal static class DataCommandExtensions
{
    /// <summary>
    ///     データコマンド列挙型のディクショナリ
    /// </summary>
    private static readonly Dictionary<DataCommand, string> DataCommandDictionary = new()
    {
        { DataCommand.GetLiquidLevel, "01" }
      , { DataCommand.DigitalOutput, "02" }
      , { DataCommand.ParingChildUnit, "03" }
      , { DataCommand.StartMeas, "04" }
      , { DataCommand.GetMeasHistory, "05" }
      , { DataCommand.GetDebugLog, "99" }
    };
    
    /// <summary>
    ///     通信用文字列に変換して返す。
    /// </summary>
    /// <param name="command">データコマンド列挙型</param>
    /// <returns>通信用文字列</returns>
    public static string ToCommunication(this DataCommand command) => DataCommandDictionary[command];

    /// <summary>
    ///     通受信文字列からデータコマンドを返す。
    /// </summary>
    /// <param name="communication">通受信文字列</param>
    /// <returns>データコマンド</returns>
    public static DataCommand? DataCommandFromCommunication(string communication)
    {
        // Linear search over the dictionary entries with exact string comparison; the codes are
        // distinct, so at most one entry matches.
        foreach (var keyValue in DataCommandDictionary)
        {
            if (keyValue.Value == communication)
            {
                return keyValue.Key;
            }
        }
        // An unknown or differently formatted code returns null, which CreateReceiveData logs and
        // accepts without data.
        return null;
    }
}
