/*
 * Gives static access to the [System] section of SystemSetting.ini in the configuration directory;
 * each property reads the key named after itself and passes a fallback value, and only the COM
 * port name can also be written.
 */
using System.IO;
using JALDETIX.Win.Common;

namespace RadarTypeLiquidLevelGauge.Configurations
{
    /// <summary>
    /// INIファイルに保存するシステム設定
    /// </summary>
    static class InitialSystemSetting
    {
        static InitialSystemSetting()
        {
            // WritePrivateProfileString does not create folders, so the folder must exist before the first write.
            Directory.CreateDirectory(ApplicationConfiguration.ConfigDirectory);
        }

        /// <summary>
        /// The section object only keeps the path; the static constructor has created its folder
        /// before this property returns.
        /// </summary>
        public static SystemSection System { get; } = new SystemSection(Path.Combine(ApplicationConfiguration.ConfigDirectory, "SystemSetting.ini"));
    }

    /// <summary>
    /// [System]セクション
    /// </summary>
    class SystemSection : BaseInitialSectionHolder
    {
        /// <summary>
        /// Keys come from nameof, so renaming a property changes which INI key it reads and writes.
        /// </summary>
        public SystemSection(string iniFilePath) : base(iniFilePath, "System")
        {
        }

        /// <summary>親機と通信するCOMポート名</summary>
        public string ParentCommunicationPortName
        {
            get => GetString(nameof(ParentCommunicationPortName), string.Empty);
            set => SetString(nameof(ParentCommunicationPortName), value);
        }

        /// <summary>親機の液面測定周期（秒）。測定履歴の間隔の15分</summary>
        public int ParentLiquidMeasurementIntervalSeconds => GetInteger(nameof(ParentLiquidMeasurementIntervalSeconds), 900);

        /// <summary>親機の異常継続回数</summary>
        public int ParentUnitErrorThreshold => GetInteger(nameof(ParentUnitErrorThreshold), 3);

        /// <summary>通信失敗回数を表示するか</summary>
        public bool CommunicationFailedCountVisible => GetBoolean(nameof(CommunicationFailedCountVisible), false);

        /// <summary>真空On/Offボタンを表示するか</summary>
        public bool DigitalOutputVisible => GetBoolean(nameof(DigitalOutputVisible), false);
    }
}
