using System;
using System.Text;

namespace RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;

/// <summary>
///     デバックログ 要求データ
/// </summary>
internal class GetDebugLogRequestData : BaseData
{
    /// <summary>
    ///     コンストラクタ。
    /// </summary>
    public GetDebugLogRequestData() => DataCommand = DataCommand.GetDebugLog;
    
    /// <summary>
    ///     文字列化
    /// </summary>
    public override string ToString()
    {
        // The request has no payload, so it is sent as prefix, "99", suffix, and logged with the
        // command only.
        var sb = new StringBuilder();
        sb.Append(base.ToString());
        return sb.ToString();
    }
}

/// <summary>
///     デバックログ 応答データ
/// </summary>
internal class GetDebugLogResponseData : BaseData
{
    /// <summary>
    ///     コンストラクタ。
    /// </summary>
    public GetDebugLogResponseData(string message) => Message = message;

    /// <summary>
    ///     メッセージ
    /// </summary>
    public string Message { get; }
    
    /// <summary>
    ///     受信項目から生成する
    /// </summary>
    public static GetDebugLogResponseData CreateFromReceivedItems(string message) => new(message);
    
    /// <summary>
    ///     文字列化
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        // Message is the raw text after the command code, so it starts with the comma separator
        // and may contain more commas. It is never split into columns.
        sb.Append("Message" + Environment.NewLine + Message);
        return sb.ToString();
    }
}
