/*
 * Child unit states from Full down to Critical, plus communication failure.
 */
namespace RadarTypeLiquidLevelGauge.Models.ChildUnit
{
	/// <summary>
	/// 子機状態。
	/// </summary>
	public enum ChildStatus
	{
		Full,
		High,
		Medium,
		Low,
		Critical,
		FailedToCommunication,
	}
}
