/*
 * Checks that system settings show default values after their config file is deleted, and that a
 * comment saved by one holder is read back by a new one. Each test deletes its file in the shared
 * ApplicationConfiguration.ConfigDirectory first.
 */
using System.IO;
using RadarTypeLiquidLevelGauge.Configurations;
using RadarTypeLiquidLevelGauge.Models.SystemSetting;
using Xunit;

namespace RadarTypeLiquidLevelGauge.Tests
{
    public class SettingsTests
    {
        private static void DeleteConfigFile(string fileName)
        {
            var path = Path.Combine(ApplicationConfiguration.ConfigDirectory, fileName);
            // Checking first means a test can run before any file was ever written.
            if (File.Exists(path)) File.Delete(path);
        }

        [Fact]
        public void SystemSettingKeepsTheWrittenPortNameAndDefaultsTheRest()
        {
            DeleteConfigFile("SystemSetting.ini");

            Assert.Equal(string.Empty, InitialSystemSetting.System.ParentCommunicationPortName);
            InitialSystemSetting.System.ParentCommunicationPortName = "COM3";

            // Only the port name was set, so the other four asserts expect defaults such as 900
            // seconds and threshold 3.
            Assert.Equal("COM3", InitialSystemSetting.System.ParentCommunicationPortName);
            Assert.Equal(900, InitialSystemSetting.System.ParentLiquidMeasurementIntervalSeconds);
            Assert.Equal(3, InitialSystemSetting.System.ParentUnitErrorThreshold);
            Assert.False(InitialSystemSetting.System.CommunicationFailedCountVisible);
            Assert.False(InitialSystemSetting.System.DigitalOutputVisible);
        }

        [Fact]
        public void SystemCommentIsSavedAndReadBackByANewHolder()
        {
            DeleteConfigFile("SystemSetting.tsv");
            Assert.Equal(string.Empty, new SystemSettingHolder(true).Comment);

            new SystemSettingHolder(true).SetAndSaveComment("第1工場");

            // A third holder is built so the value must come from the saved file, not the writing
            // instance.
            Assert.Equal("第1工場", new SystemSettingHolder(true).Comment);
        }
    }
}
