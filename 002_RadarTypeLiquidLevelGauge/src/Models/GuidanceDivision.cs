/*
 * Severity of a guidance message: information, warning or error.
 */
namespace RadarTypeLiquidLevelGauge.Models
{
    /// <summary>
    /// 案内のメッセージ区分
    /// </summary>
    public enum GuidanceDivision
    {
        Information,
        Warning,
        Error,
    }
}
