/*
 * Wraps the Win32 GetPrivateProfileString and WritePrivateProfileString calls to read and write
 * INI entries by file path, section and key. It also converts the text it reads into integers, hex
 * integers and floats. Each read goes through a 1024-character buffer. Each typed reader falls
 * back to a default value (0 for floats) when the key is missing or its text does not parse.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace JALDETIX.Win.Common
{
    public class InitialFileController
    {
        /// <summary>
        /// Copies the key's value, or lpDefault when the key or section is absent, into
        /// lpReturnedString, truncated to fit nSize characters including the terminator. The
        /// readers here ignore the returned count.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        private static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        private static extern uint WritePrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpString,
            string lpFileName);

        /// <summary>
        /// This is the capacity of every read buffer, so values longer than 1023 characters come
        /// back cut short.
        /// </summary>
        private const int BuffLen = 1024;

        /// <summary>
        /// iniファイルから文字列を読み込み
        /// </summary>
        /// <param name="iniPath">iniファイルパス</param>
        /// <param name="section">セクション</param>
        /// <param name="entry">エントリー</param>
        /// <param name="def">デフォルト</param>
        /// <returns>セットされた文字列</returns>
        public static string GetIniString(string iniPath, string section, string entry, string def)
        {
            var buff = new StringBuilder(BuffLen);
            GetPrivateProfileString(section, entry, def, buff, Convert.ToUInt32(buff.Capacity), iniPath);
            return buff.ToString();
        }

        /// <summary>
        /// iniファイルから文字列を読み込み
        /// </summary>
        /// <param name="iniPath">iniファイルパス</param>
        /// <param name="section">セクション</param>
        /// <param name="entry">エントリー</param>
        /// <returns>セットされた文字列</returns>
        public static string GetIniString(string iniPath, string section, string entry)
        {
            var buff = new StringBuilder(BuffLen);
            // With a null default, a missing key reads back as an empty string.
            GetPrivateProfileString(section, entry, null, buff, Convert.ToUInt32(buff.Capacity), iniPath);
            return buff.ToString();
        }

        /// <summary>
        /// iniファイルから整数を読み込み
        /// </summary>
        /// <param name="iniPath">iniファイルパス</param>
        /// <param name="section">セクション</param>
        /// <param name="entry">エントリー</param>
        /// <param name="def">デフォルト</param>
        /// <returns>セットされた整数</returns>
        public static int GetIniInteger(string iniPath, string section, string entry, int def)
        {
            var readIniNum = def;

            var buff = new StringBuilder(BuffLen);
            // The default is passed as text so that a missing key parses back to def. Text that is
            // present but is not an integer, such as "12a", also gives def.
            GetPrivateProfileString(section, entry, def.ToString(), buff, Convert.ToUInt32(buff.Capacity), iniPath);
            if (int.TryParse(buff.ToString(), out var parseOutput))
            {
                readIniNum = parseOutput;
            }

            return readIniNum;
        }

        /// <summary>
        /// iniファイルから浮動小数点値を読み込む
        /// </summary>
        /// <param name="iniPath"></param>
        /// <param name="section"></param>
        /// <param name="entry"></param>
        /// <returns></returns>
        public static float GetIniFloat(string iniPath, string section, string entry)
        {
            float readIniFloat = 0;
            // float.TryParse here uses the current culture, and missing or unparsable text gives
            // 0.
            if (float.TryParse(GetIniString(iniPath, section, entry), out var result))
            {
                readIniFloat = result;
            }

            return readIniFloat;
        }

        /// <summary>
        /// ｉｎｉファイルからIntegerを読み込む。16進表記
        /// </summary>
        /// <param name="iniPath"></param>
        /// <param name="section"></param>
        /// <param name="entry"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public static int GetIniIntegerHex(string iniPath, string section, string entry, int def)
        {
            var readIniNum = def;

            // Expects hex text without a "0x" prefix: "FF" gives 255 and "FFFFFFFF" gives -1. A
            // missing key reads as empty text, which fails to parse and leaves def.
            if (int.TryParse(GetIniString(iniPath, section, entry), NumberStyles.HexNumber, null, out var parseOutput))
            {
                readIniNum = parseOutput;
            }

            return readIniNum;
        }

        public static int GetIniIntegerHex(string iniPath, string section, string entry, string def)
        {
            var readIniNum = 0;

            if (int.TryParse(GetIniString(iniPath, section, entry), NumberStyles.HexNumber, null, out var parseOutput))
            {
                readIniNum = parseOutput;
            }
            else
            {
                // def is parsed as hex only on fallback, and it throws FormatException if it is
                // not hex.
                readIniNum = int.Parse(def, NumberStyles.HexNumber, null);
            }

            return readIniNum;
        }

        /// <summary>
        /// iniファイルへ文字列を書き込み
        /// </summary>
        /// <param name="iniPath">iniファイルパス</param>
        /// <param name="section">セクション</param>
        /// <param name="entry">エントリー</param>
        /// <param name="setVal">セットされた文字列</param>
        public static bool SetIniString(string iniPath, string section, string entry, string setVal)
        {
            // WritePrivateProfileString returns nonzero on success. A null setVal removes the key
            // instead of writing a value.
            return WritePrivateProfileString(section, entry, setVal, iniPath) != 0;
        }
    }
}
