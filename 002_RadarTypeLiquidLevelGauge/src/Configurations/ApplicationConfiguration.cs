/*
 * Builds the application's directory paths under the user's Personal folder and reads appSettings
 * once into read-only option sections for debug logging and for the parent unit's serial port. The
 * static constructor runs on first access to ApplicationConfiguration. It copies every appSettings
 * key into a dictionary and hands that same dictionary to each section, which picks out its own
 * prefixed keys and falls back to built-in defaults. ToConfigurationString joins the sections'
 * ToString output for display or logging.
 */
using JALDETIX.Win.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace RadarTypeLiquidLevelGauge.Configurations
{
    static class ApplicationConfiguration
    {
        static ApplicationConfiguration()
        {
            // The other directories are nested under HomeDirectory, so HomeDirectory must be
            // assigned first; on Windows the Personal folder is the user's Documents folder.
            HomeDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RadarTypeLiquidLevelGauge");
            ConfigDirectory = Path.Combine(HomeDirectory, "Config");
            DebugLogDirectory = Path.Combine(HomeDirectory, "DebugLogs");
            DataDirectory = Path.Combine(HomeDirectory, "Data");

            var settings = new Dictionary<string, string>();
            // Copying into a dictionary lets the sections use TryGetValue, so an absent key leaves
            // the default in place.
            foreach (string key in ConfigurationManager.AppSettings.AllKeys) settings[key] = ConfigurationManager.AppSettings[key];

            DebugLog = new DebugLogSection(settings);
            ParentUnit = new ParentUnitSection(settings);
        }

        public static DebugLogSection DebugLog { get; }
        public static ParentUnitSection ParentUnit { get; }

        /// <summary>
        /// Each section's ToString starts every line with a newline, so the result is one heading
        /// line per section followed by one Key=Value line per option, for example 【DebugLog】
        /// followed by KeepDays=120 and OutputLevel=Debug on their own lines.
        /// </summary>
        public static string ToConfigurationString()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("{0}【DebugLog】{1}", Environment.NewLine, DebugLog));
            sb.Append(string.Format("{0}【ParentUnit】{1}", Environment.NewLine, ParentUnit));
            return sb.ToString();
        }

        public static readonly string HomeDirectory;
        public static readonly string ConfigDirectory;
        public static readonly string DebugLogDirectory;
        public static readonly string DataDirectory;
    }

    class DebugLogSection
    {
        /// <summary>
        /// Each option starts at its default and is replaced only when the key exists and parses as
        /// an int; for example DebugLog_KeepDays=abc leaves 120.
        /// </summary>
        public DebugLogSection(IReadOnlyDictionary<string, string> appConf)
        {
            this.KeepDays = 120;
            var key = "DebugLog_KeepDays";
            if (appConf.TryGetValue(key, out var keepDaysStr) && int.TryParse(keepDaysStr, out var tempKeepDays)) { this.KeepDays = tempKeepDays; }

            this.OutputLevel = DebugLog.Division.Debug;
            key = "DebugLog_OutputLevel";
            // The level is read as a number and cast to the enum, so the setting holds the numeric
            // value of a DebugLog.Division member rather than its name.
            if (appConf.TryGetValue(key, out var outputLevelStr) && int.TryParse(outputLevelStr, out var tempOutputLevel)) { this.OutputLevel = (DebugLog.Division)tempOutputLevel; }
        }

        public int KeepDays { get; }
        public DebugLog.Division OutputLevel { get; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("{0}KeepDays={1}", Environment.NewLine, this.KeepDays));
            sb.Append(string.Format("{0}OutputLevel={1}", Environment.NewLine, this.OutputLevel));
            return sb.ToString();
        }
    }

    /// <summary>
    /// Serial port options for the parent unit read from appSettings, each falling back to its
    /// default when the key is missing or not valid.
    /// </summary>
    class ParentUnitSection
    {
        public ParentUnitSection(IReadOnlyDictionary<string, string> appConf)
        {
            this.BaudRate = 9600;
            if (appConf.TryGetValue("ParentUnit_BaudRate", out var baudRateStr) && int.TryParse(baudRateStr, out var tempBaudRate)) { this.BaudRate = tempBaudRate; }

            this.Parity = Parity.None;
            // Enum.TryParse accepts either a member name such as Even or a number; IsDefined then
            // rejects numbers that name no Parity member, so a value of 7 falls back to None.
            if (appConf.TryGetValue("ParentUnit_Parity", out var parityStr) && Enum.TryParse(parityStr, out Parity tempParity) && Enum.IsDefined(typeof(Parity), tempParity)) { this.Parity = tempParity; }

            this.DataBits = 8;
            if (appConf.TryGetValue("ParentUnit_DataBits", out var dataBitsStr) && int.TryParse(dataBitsStr, out var tempDataBits)) { this.DataBits = tempDataBits; }

            this.StopBits = StopBits.One;
            if (appConf.TryGetValue("ParentUnit_StopBits", out var stopBitsStr) && Enum.TryParse(stopBitsStr, out StopBits tempStopBits) && Enum.IsDefined(typeof(StopBits), tempStopBits)) { this.StopBits = tempStopBits; }
        }

        public int BaudRate { get; }
        public Parity Parity { get; }
        public int DataBits { get; }
        public StopBits StopBits { get; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("{0}BaudRate={1}", Environment.NewLine, this.BaudRate));
            sb.Append(string.Format("{0}Parity={1}", Environment.NewLine, this.Parity));
            sb.Append(string.Format("{0}DataBits={1}", Environment.NewLine, this.DataBits));
            sb.Append(string.Format("{0}StopBits={1}", Environment.NewLine, this.StopBits));
            return sb.ToString();
        }
    }
}
