/*
 * Parent unit data commands, from liquid level reads to debug log fetches.
 */
namespace RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;

/// <summary>
///     データコマンド列挙型
/// </summary>
internal enum DataCommand
{
    GetLiquidLevel,
    DigitalOutput,
    ParingChildUnit,
    StartMeas,
    GetMeasHistory,
    GetDebugLog,
}
