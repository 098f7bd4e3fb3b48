/*
 * Builds the request that switches a unit's digital output. The constructor fixes the command to
 * DigitalOutput and stores the unit ID and the on/off state. ToSendDataString supplies the two
 * fields that BaseData.ToSendString frames.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;

/// <summary>
///     デジタル出力 要求データ
/// </summary>
internal class DigitalOutputRequestData : BaseData
{
    /// <summary>
    ///     コンストラクタ。
    /// </summary>
    public DigitalOutputRequestData(string unitId, bool isOn)
    {
        DataCommand = DataCommand.DigitalOutput;
        UnitId = unitId;
        IsOn = isOn;
    }

    /// <summary>
    ///     子器ID
    /// </summary>
    private string UnitId { get; }

    /// <summary>
    ///     出力
    /// </summary>
    private bool IsOn { get; }
    
    /// <summary>
    ///     文字列化
    /// </summary>
    public override string ToString()
    {
        // Adds one name,value line per field after the base command line, for logging.
        var sb = new StringBuilder();
        sb.Append(base.ToString());
        sb.Append($"{Environment.NewLine}UnitId,{UnitId}");
        sb.Append($"{Environment.NewLine}IsOn,{IsOn}");
        return sb.ToString();
    }

    /// <summary>
    ///     送信文字列化
    /// </summary>
    public override string ToSendDataString()
    {
        // The unit ID is sent as given and the state as "1" or "0", giving for example "A1,0" for
        // off.
        var items = new List<string>
        {
            UnitId,
            IsOn ? "1" : "0"
        };
        return string.Join(Division, items);
    }
}
