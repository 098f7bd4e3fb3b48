/*
 * Reads and writes typed settings from one section of an INI file for derived classes. The file
 * path and section name are fixed at construction, and every call is forwarded to
 * InitialFileController. Each getter passes its default down as text, so a missing key gives the
 * default back. It then parses the returned text and falls back to the default when parsing fails.
 * Colors are stored as #AARRGGBB hex text: SetSolidColorBrush writes them and GetSolidColorBrush
 * reads them back.
 */
using System;
using System.Globalization;
using System.Windows.Media;

namespace JALDETIX.Win.Common
{
    /// <summary>
    /// セクションごとにファイルを見に行くメソッドを定義したクラス
    /// </summary>
    public class BaseInitialSectionHolder
    {
        protected string IniFilePath { get; }

        protected string SectionName { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="iniFilePath">Ｉｎｉファイルを含むパス</param>
        /// <param name="sectionName">[SectionName]となるセクション名</param>
        public BaseInitialSectionHolder(string iniFilePath, string sectionName)
        {
            IniFilePath = iniFilePath;
            SectionName = sectionName;
        }

        protected int GetInteger(string key, int defaultValue)
        {
            return InitialFileController.GetIniInteger(IniFilePath, SectionName, key, defaultValue);
        }

        protected string GetString(string key, string defaultValue)
        {
            return InitialFileController.GetIniString(IniFilePath, SectionName, key, defaultValue);
        }

        protected bool SetString(string key, string settingValue)
        {
            return InitialFileController.SetIniString(IniFilePath, SectionName, key, settingValue);
        }

        /// <summary>
        /// Enum.TryParse matches names case-sensitively and also accepts numeric text, so a stored
        /// "2" gives the member with value 2 even if no member is defined with that value. Any
        /// other text gives defaultValue.
        /// </summary>
        protected TEnum GetEnum<TEnum>(string key, TEnum defaultValue) where TEnum : struct
        {
            if (!Enum.TryParse(InitialFileController.GetIniString(IniFilePath, SectionName, key, defaultValue.ToString()), out TEnum value))
            {
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Only a stored value equal to "true", ignoring case, gives true. A missing key gives
        /// defaultValue, but any other stored text, such as "1" or "yes", gives false.
        /// </summary>
        protected bool GetBoolean(string key, bool defaultValue)
        {
            return InitialFileController.GetIniString(IniFilePath, SectionName, key, defaultValue.ToString()).ToLower() == "true";
        }

        /// <summary>
        /// Both the stored text and defaultValue are hex without a "0x" prefix, so "FF" gives 255.
        /// When the stored text does not parse, defaultValue is parsed instead, and that throws if
        /// it is not hex either.
        /// </summary>
        protected int GetIntegerHex(string key, string defaultValue)
        {
            var str = InitialFileController.GetIniString(IniFilePath, SectionName, key, defaultValue);
            if (!int.TryParse(str, NumberStyles.HexNumber, null, out int result))
            {
                result = int.Parse(defaultValue, NumberStyles.HexNumber, null);
            }
            return result;
        }

        /// <summary>
        /// The default is passed as hh:mm:ss text so that a missing key parses back to it. A stored
        /// "1:30:00" gives one hour thirty minutes.
        /// </summary>
        protected TimeSpan GetTimeHHmmss(string key, TimeSpan defaultValue)
        {
            if (TimeSpan.TryParse(GetString(key, string.Format("{0:hh\\:mm\\:ss}", defaultValue)), out TimeSpan result))
            {
                return result;
            }
            return defaultValue;
        }

        protected SolidColorBrush GetSolidColorBrush(string key, SolidColorBrush defaultValue)
        {
            // ConvertFromString throws on text that is not a color rather than returning null, so
            // a bad stored value is caught here and gives defaultValue.
            try
            {
                var convertedColor = ColorConverter.ConvertFromString(GetString(key, ConvertSolidColorBrushToColorCode(defaultValue)));
                if (convertedColor != null)
                {
                    return new SolidColorBrush((Color)convertedColor);
                }
            }
            catch (FormatException)
            {
            }
            return defaultValue;
        }

        protected bool SetSolidColorBrush(string key, SolidColorBrush settingValue)
        {
            return SetString(key, ConvertSolidColorBrushToColorCode(settingValue));
        }

        /// <summary>
        /// Alpha comes first, then red, green and blue, each as two upper-case hex digits: opaque
        /// red becomes "#FFFF0000".
        /// </summary>
        private string ConvertSolidColorBrushToColorCode(SolidColorBrush brush)
        {
            var color = brush.Color;
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }
    }
}
