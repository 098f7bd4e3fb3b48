using System;
using System.Windows.Media;

namespace RadarTypeLiquidLevelGauge.Models
{
    /// <summary>
    /// Every method returns (message, null) on failure or (null, value) on success. Only
    /// TryParseString uses maxLength; the others ignore it.
    /// </summary>
    class ParseHelper
    {
        /// <summary>
        /// Intの場合のパース処理
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="value">値</param>
        /// <param name="maxLength">対象の文字列の長さ</param>
        /// <returns></returns>
        public static (string errorMessage, object toValue) TryParseInt(string title, string value, int? maxLength)
        {
            // intとしてパースできない場合
            if (!int.TryParse(value, out int toValue))
            {
                // A value outside the int range also fails here.
                return (title + "が整数でないため、パースできない。", null);
            }
            // intとしてパースできた場合は値を返却
            return (null, toValue);
        }

        /// <summary>
        /// Stringの場合のパース処理
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="value">値</param>
        /// <param name="maxLength">対象の文字列の長さ</param>
        /// <returns></returns>
        public static (string errorMessage, object toValue) TryParseString(string title, string value, int? maxLength)
        {
            // A null value passes through and is returned as null. A length equal to the maximum
            // is allowed: with a maximum of 10, 10 characters pass and 11 fail.
            if (maxLength != null && value != null)
            {
                if (maxLength.Value < value.Length)
                {
                    return ($"{title}が{maxLength.Value}文字を超過しているため、パースできない。", null);
                }
            }
            return (null, value);
        }

        /// <summary>
        /// Boolの場合のパース処理
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="value">値</param>
        /// <param name="maxLength">対象の文字列の長さ</param>
        /// <returns></returns>
        public static (string errorMessage, object toValue) TryParseBool(string title, string value, int? maxLength)
        {
            // Boolとしてパースできない場合
            if (!bool.TryParse(value, out bool toValue))
            {
                return (title + "が真偽値でないため、パースできない。", null);
            }
            // Boolとしてパースできた場合は値を返却
            return (null, toValue);
        }

        /// <summary>
        /// SolidColorBrushの場合のパース処理
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="value">値</param>
        /// <param name="maxLength">対象の文字列の長さ</param>
        /// <returns></returns>
        public static (string errorMessage, object toValue) TryParseSolidColorBrush(string title, string value, int? maxLength)
        {
            // Accepts named colours and hex forms such as "#FF0000" or "#80FF0000". Other text makes
            // ConvertFromString throw, and is treated like a null result.
            object color;
            try
            {
                color = ColorConverter.ConvertFromString(value);
            }
            catch (FormatException)
            {
                color = null;
            }

            // Colorとしてパースできない場合
            if (color == null)
            {
                return (title + "がSolidColorBrushでないため、パースできない。", null);
            }

            // Colorとしてパースできた場合は値を返却
            return (null, new SolidColorBrush((Color)color));
        }

        /// <summary>
        /// DateTimeの場合のパース処理
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="value">値</param>
        /// <param name="maxLength">対象の文字列の長さ</param>
        /// <returns></returns>
        public static (string errorMessage, object toValue) TryParseDateTime(string title, string value, int? maxLength)
        {
            // DateTimeとしてパースできない場合
            if (!DateTime.TryParse(value, out DateTime toValue))
            {
                // The text is read with the current culture's date format.
                return (title + "が日時でないため、パースできない。", null);
            }
            // DateTimeとしてパースできた場合は値を返却
            return (null, toValue);
        }
    }
}
