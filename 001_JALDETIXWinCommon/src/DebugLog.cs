/*
 * Writes timestamped log lines to one file per day, after a level filter, and appends the calling
 * member, source file and line to each message. Initialize must run first. It sets the directory,
 * the file name parts, the level and the retention period, then deletes files older than that
 * period. A process-wide semaphore makes PutLog and the cleanup run one at a time. Exceptions
 * during writing or cleanup are caught and dropped, so a failure loses the message instead of
 * reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace JALDETIX.Win.Common
{
    public static class DebugLog
    {
        private const string DateFormat = "yyyyMMdd";

        private static readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);
        
        private static string _logFileNameDir;
        private static string _logFileNameBody;
        private static string _logFileNameExt;
        private static int _logKeepDays;
        private static Division _logLevel;

        private static string _solutionDirectoryName;

        private static Dictionary<Division, string> DivisionDictionary { get; } =
            new Dictionary<Division, string>
            {
                { Division.Debug,       "[D]" },
                { Division.Information, "[I]" },
                { Division.Warning,     "[W]" },
                { Division.Error,       "[E]" },
            };

        public enum Division
        {
            Debug,
            Information,
            Warning,
            Error,
        }

        private static void FileToSolutionDirectoryName()
        {
            try
            {
                // Reads a path prefix from SolutionDirPath.txt in the current directory and
                // removes any CRLF from it; GetRelativeSourceFilePath strips this prefix from
                // source paths. If the file can't be read, the prefix stays as it was and full
                // paths are logged.
                _solutionDirectoryName = File.ReadAllText("SolutionDirPath.txt")
                    .Replace("\r\n", "");
            }
            catch (Exception ex)
            {
            }
        }
        
        public static void Initialize(string dirName, string fileName, int logKeepDays, Division logLevel)
        {
            FileToSolutionDirectoryName();
            
            _logFileNameDir = Path.GetFullPath(dirName);
            _logFileNameBody = Path.GetFileNameWithoutExtension(fileName);
            _logFileNameExt = Path.GetExtension(fileName);
            _logLevel = logLevel;
            _logKeepDays = logKeepDays;

            CleanUpLog();
        }

        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="msg">ログメッセージ</param>
        /// <param name="div">ログ区分</param>
        /// <param name="file">ソースファイルパス。自分でし設定しない</param>
        /// <param name="member">メンバー名。自分でし設定しない</param>
        /// <param name="line">ソースの行番号。自分でし設定しない</param>
        public static void PutLog(
            string msg, Division div = Division.Information,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            // Levels compare by enum order, Debug < Information < Warning < Error. With _logLevel
            // set to Warning, only Warning and Error messages are written.
            if (div < _logLevel)
                return;

            Semaphore.Wait();

            try
            {
                if (!Directory.Exists(_logFileNameDir))
                    Directory.CreateDirectory(_logFileNameDir);

                var nowDateTime = DateTime.Now;
                // The file name is the body, then today's date as yyyyMMdd, then the extension.
                // For fileName "app.log" this gives "app" plus eight date digits plus ".log", so a
                // new file starts each day.
                var logFileName =
                    Path.Combine(_logFileNameDir, _logFileNameBody + nowDateTime.ToString(DateFormat) + _logFileNameExt);

                var relFilePath = GetRelativeSourceFilePath(file);
                var message = $"{nowDateTime:yyyy/MM/dd HH:mm:ss.fff} {ToString(div)} " +
                              $"{msg} [{member}][{relFilePath}({line})]\r\n";

                File.AppendAllText(logFileName, message);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                Semaphore.Release();
            }
        }

        private static string GetRelativeSourceFilePath(string sourceFilePath)
        {
            if (string.IsNullOrEmpty(_solutionDirectoryName) || sourceFilePath == null)
                return sourceFilePath;

            // Replace removes every occurrence of the prefix, not only a leading one.
            return sourceFilePath.Replace(_solutionDirectoryName, "");
        }

        private static void CleanUpLog()
        {
            Semaphore.Wait();

            try
            {
                if (Directory.Exists(_logFileNameDir))
                {
                    var searchPattern = _logFileNameBody + "*" + _logFileNameExt;
                    var fileNames = Directory.GetFiles(_logFileNameDir, searchPattern).ToList();

                    var logLimitDateTime = DateTime.Now.AddDays(-1 * _logKeepDays);

                    // This is the length of the directory, the separator and the body. That is
                    // where the eight date digits start in each full path that GetFiles returns
                    // for the pattern.
                    var fileNameIndex = Path.Combine(_logFileNameDir, _logFileNameBody).Length;
                    foreach (var fileName in fileNames)
                    {
                        // Names too short to hold eight characters after the body are skipped, so
                        // Substring cannot run past the end.
                        if (fileName.Length < fileNameIndex + DateFormat.Length) continue;

                        var logDateTimeStr = fileName.Substring(fileNameIndex, DateFormat.Length);

                        // An ordinal comparison works because yyyyMMdd has a fixed width and sorts
                        // in date order. With 7 keep days, a file dated exactly seven days ago
                        // equals the limit and is kept, while one a day older is deleted.
                        if (string.Compare(logDateTimeStr, logLimitDateTime.ToString(DateFormat), StringComparison.Ordinal) < 0)
                            File.Delete(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                Semaphore.Release();
            }
        }

        private static string ToString(Division division)
        {
            return DivisionDictionary[division];
        }
    }
}
