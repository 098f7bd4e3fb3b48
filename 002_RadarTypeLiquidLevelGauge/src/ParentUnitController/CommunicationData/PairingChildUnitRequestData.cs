/*
 * Request asking the parent unit to pair with child units; it sets only its command and carries no
 * fields.
 */
namespace RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData
{
    /// <summary>
    /// 子機とのペアリング要求データ
    /// </summary>
    class PairingChildUnitRequestData : BaseData
    {
        /// <summary>
        /// インスタンスを生成
        /// </summary>
        public PairingChildUnitRequestData() : base()
        {
            DataCommand = DataCommand.ParingChildUnit;
        }
    }
}
