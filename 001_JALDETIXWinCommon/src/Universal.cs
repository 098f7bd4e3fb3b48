/*
 * Stateless static helpers for process setup, file copying, input-format checks and minute-of-hour
 * arithmetic. Array sizes are counted through GetLength, which treats null as empty. The two copy
 * helpers report failure through a bool and an out message instead of throwing. CopyDirectory
 * calls itself for each subdirectory and stops at the first one that fails. Because no state is
 * shared, the methods can be called in any order.
 */
using System;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Globalization;

namespace JALDETIX.Win.Common
{
    public class Universal
    {
        /// <summary>
        /// カレントディレクトリに実行ファイルのルートパスを設定
        /// </summary>
        public static void SetCurrentDirectoryExeDirectory()
        {
            //実行ファイルのあるディレクトリをカレントディレクトリにする。
            Assembly assembly = Assembly.GetEntryAssembly();
            // The entry assembly can be null in some hosting cases; the current directory is then
            // left unchanged.
            if( assembly != null)
            {
                string directory = Path.GetDirectoryName(assembly.Location);
                // GetDirectoryName returns null for a root path, so the directory is changed only
                // when a parent directory exists.
                if (directory != null)
                {
                    Environment.CurrentDirectory = directory;
                }
            }
        }

        /// <summary>
        /// NULLチェック付きのサイズ取得
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="trg"></param>
        /// <returns></returns>
        public static int GetLength<T>(T[] trg)
        {
            // Treats a null array as length 0, so callers can use it in loops and comparisons
            // without their own null checks.
            int retval = 0;
            if (trg != null)
            {
                retval = trg.Length;
            }
            return retval;
        }
        /// <summary>
        /// IPアドレスの書式に合っているか
        /// </summary>
        /// <param name="ipAddressText"></param>
        /// <returns>true:合っている</returns>
        public static bool IsIpAddressText(string ipAddressText)
        {
            bool retval = false;
            // TryParse also accepts IPv6 and shortened IPv4 forms. The dot count rejects, for
            // example, "10.1", which parses but splits into only 2 parts.
            if (IPAddress.TryParse(ipAddressText, out var ipaddress))
            {
                if (GetLength(ipAddressText.Split('.')) != 4)
                {
                    //4分割にならなかった。
                    return false;
                }
                retval = (GetLength(ipaddress.GetAddressBytes()) == 4);
            }
            return retval;
        }

        /// <summary>
        /// リストを指定数にグループ分けした物にして返す。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<List<T>> Split<T>(List<T> items, int count)
        {
            // Integer division of the index assigns items to groups in order. For example, 5 items
            // with count 2 give indices 0,1 | 2,3 | 4, which becomes [[a,b],[c,d],[e]]. An empty
            // list gives an empty result, and a count of 0 throws DivideByZeroException when
            // ToList enumerates the groups.
            return items
                    .Select((x, i) => new { Index = i, Value = x })
                    .GroupBy(x => x.Index / count)
                    .Select(x => x.Select(v => v.Value).ToList())
                    .ToList();
        }

        /// <summary>
        /// リムーバブルメディアのドライブレターを取得する
        /// 最初に見つけた物を返す。雑な実装。
        /// </summary>
        /// <param name="toDriveName">リムーバブルメディアのドライブレター(最初に見つけたもの)</param>
        /// <returns>取得できたらtrue</returns>
        public static bool GetRemovableDriveName(out string toDriveName)
        {
            // The first ready removable drive in GetDrives order wins. Any exception is swallowed,
            // and the method then returns false with an empty name.
            bool retval = false;
            toDriveName = "";
            try
            {
                var drives = DriveInfo.GetDrives();
                for (int i = 0; i < GetLength(drives); i++)
                {
                    if (drives[i].DriveType == DriveType.Removable && drives[i].IsReady)
                    {
                        toDriveName = drives[i].Name;
                        retval = true;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return retval;
        }

        /// <summary>
        /// ディレクトリを中身ごとコピーする。
        /// </summary>
        /// <param name="srcDirName">コピー元ディレクトリ名</param>
        /// <param name="dstDirName">コピー先ディレクトリ名</param>
        /// <param name="errMsg">コピー失敗時のエラー検出を記録する</param>
        /// <returns>true;正常終了</returns>
        public static bool CopyDirectory(string srcDirName, string dstDirName, out string errMsg)
        {
            //コピー失敗したときのためにエラーメッセージ
            errMsg = "";

            //コピー先が無かったら作っておく。
            try
            {
                if (Directory.Exists(dstDirName) == false)
                {
                    Directory.CreateDirectory(dstDirName);
                    // Source attributes are copied only onto a newly created destination; an
                    // existing destination keeps its own attributes.
                    File.SetAttributes(dstDirName, File.GetAttributes(srcDirName));
                }
            }
            catch (Exception e)
            {
                // This failure does not stop the method. A later failing step overwrites errMsg,
                // but if the later steps succeed, the method returns true with this message still
                // set.
                errMsg = $"コピー先ディレクトリの作成失敗 dstDirName={dstDirName} {e}";
            }

            //"end with directory separator char" equals "end with '\'"
            if (dstDirName[dstDirName.Length - 1] != Path.DirectorySeparatorChar)
            {
                dstDirName += Path.DirectorySeparatorChar;
            }

            try
            {
                // コピー先のディレクトリにあるファイルをコピー
                var files = Directory.GetFiles(srcDirName);
                if (GetLength(files) > 0)
                {
                    foreach (var element in files)
                    {
                        // Passing true overwrites files that already exist at the destination.
                        File.Copy(element, dstDirName + Path.GetFileName(element), true);
                    }
                }
            }
            catch (Exception e)
            {
                errMsg = $"コピー先のディレクトリにあるファイルをコピー srcDirName={srcDirName} dstDirName={dstDirName} {e}";
                return false;
            }
            try
            {
                // コピー先のディレクトリにあるディレクトリを再帰呼出
                var directories = Directory.GetDirectories(srcDirName);
                if (GetLength(directories) > 0)
                {
                    foreach (var element in directories)
                    {
                        // The recursive call writes its message straight into errMsg. The first
                        // failing subdirectory stops the copy, and everything copied before it
                        // stays in place.
                        if (CopyDirectory(element, dstDirName + Path.GetFileName(element),out errMsg) == false)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errMsg = $"再帰呼出失敗 srcDirName={srcDirName} dstDirName={dstDirName} {e}";
                return false;
            }

            return true;
        }

        /// <summary>
        /// エンコードしたバイト数を取得
        /// </summary>
        /// <param name="val"></param>
        /// <param name="encodeName"></param>
        /// <returns></returns>
        public static int GetByteLength(string val, string encodeName)
        {
            // Counts bytes in the named encoding; for example, "あ" is 3 bytes in UTF-8. An unknown
            // encoding name makes GetEncoding throw.
            return Encoding.GetEncoding(encodeName).GetBytes(val).Length;
        }

        /// <summary>
        /// 現在のスレッドのUIカルチャを指定の物にする。
        /// </summary>
        /// <param name="langName"></param>
        public static void SetCurrentThreadLanguage(string langName)
        {
            // Only the UI culture, which is used for resource lookup, is changed; CurrentCulture,
            // which is used for formatting, stays as it is. An unknown name makes GetCultureInfo
            // throw CultureNotFoundException.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(langName);
        }

        /// <summary>
        /// デザインモードか?
        /// </summary>
        /// <returns>true：デザインモード</returns>
        public static bool IsInDesignMode()
        {
            // Decides from a case-sensitive substring in the path of the executing assembly.
            return Assembly.GetExecutingAssembly().Location.Contains("VisualStudio");
        }

        /// <summary>
        /// 半角英数文字かどうか
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool IsSingleByteAlphanumericCharacters(string target) {
            // The + quantifier requires at least one character, so an empty string gives false. A
            // null target makes Regex.IsMatch throw.
            return Regex.IsMatch(target, @"^[0-9a-zA-Z]+$");
        }

        /// <summary>
        /// 半角英数スペース文字かどうか
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool IsSingleByteAlphanumericSpaceCharacters(string target) {
            // Only the ASCII space is allowed; tabs and full-width spaces fail.
            return Regex.IsMatch(target, @"^[0-9a-zA-Z ]+$");
        }

        /// <summary>
        /// 半角英数スペース空以上の条件かどうか（何もなしも可）
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool IsZeroOrMoreSingleByteAlphanumericSpacesCharacters(string target) {
            // The * quantifier lets an empty string match.
            return Regex.IsMatch(target, @"^[0-9a-zA-Z ]*$");
        }

        /// <summary>
        /// 半角英数記号スペース空以上の条件かどうか（何もなしも可）
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool IsZeroOrMoreSingleByteAlphanumericSymbolSpacesCharacters(string target) {
            // The ranges !-/, :-@, [-` and {-~ together cover all ASCII punctuation, and the yen
            // sign and space are allowed too. For example, "a-b!" matches.
            return Regex.IsMatch(target, @"^[a-zA-Z0-9!-/:-@¥[-`{-~ ]*$");
        }

        /// <summary>
        /// ディレクトリが無ければ作ってコピーする
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool FileCopyWithCreateDirectory(string source, string destination, out string errorMessage)
        {
            // Every return path assigns errorMessage, and it is empty only on success.
            if (!File.Exists(source))
            {
                errorMessage = source + "が存在しないため、コピーできません。";
                return false;
            }

            // A bare file name yields an empty directory, which skips creation below and copies
            // relative to the current directory.
            string destinationDir = Path.GetDirectoryName(destination);
            if (destinationDir == null)
            {
                errorMessage = destination + "のディレクトリが不正のため、コピーできません。";
                return false;
            }

            // コピー先のディレクトリがなければ作成する。フォルダのないファイル名はカレントディレクトリへコピーする
            if (destinationDir.Length > 0 && !Directory.Exists(destinationDir))
            {
                try
                {
                    Directory.CreateDirectory(destinationDir);
                }
                catch (Exception ex)
                {
                    errorMessage = string.Format("{0}ディレクトリの作成に失敗したため、コピーできません。\n{1}", destinationDir, ex);
                    return false;
                }
            }

            try
            {
                // Passing true overwrites an existing destination file.
                File.Copy(source, destination, true);
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("{0}から{1}へのコピーに失敗しました。\n{2}", source, destinationDir, ex);
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// インターバルを満たしている時刻かどうか
        /// 所定のインターバルintervalMinutes分間隔の時刻から、前後toleranceMinutes分以内であれば成功する
        /// </summary>
        /// <param name="dateTime">判定したい時刻</param>
        /// <param name="intervalMinutes">インターバル（分単位）</param>
        /// <param name="toleranceMinutes">許容範囲（分単位）</param>
        /// <returns>成功：true　失敗：false</returns>
        public static bool IsWithinIntervalWindow(DateTime dateTime, int intervalMinutes, int toleranceMinutes)
        {
            // Invalid arguments throw rather than return false, because the modulo below needs a
            // positive interval.
            if (intervalMinutes <= 0)
            {
                throw new ArgumentException("インターバルは正の数である必要があります。", nameof(intervalMinutes));
            }

            if (toleranceMinutes < 0)
            {
                throw new ArgumentException("許容範囲は非負の数である必要があります。", nameof(toleranceMinutes));
            }

            // Only the minute of the hour is used. Take interval 15 and tolerance 2: minute 47
            // gives remainder 2 and mark 45, a distance of 2, so true. Minute 43 is 2 below the
            // next mark, 45, so true. Minute 40 is 10 past 30 and 5 before 45, so false. Minute 58
            // is 2 before 60, which matches the next hour's :00.
            int minute = dateTime.Minute;
            int remainder = minute % intervalMinutes;
            int nearestInterval = minute - remainder;

            // インターバルに近い値か判定
            if (Math.Abs(minute - nearestInterval) <= toleranceMinutes || Math.Abs(minute - (nearestInterval + intervalMinutes)) <= toleranceMinutes)
            {
                return true;
            }

            return false;
        }
    }
}
