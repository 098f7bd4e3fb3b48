/*
 * Keeps the system settings in a tab-separated file in the configuration directory and exposes the
 * comment of the first row. ListModelBase handles the file, while row parsing and writing go to
 * SystemSetting. EqualsKey treats any two non-null entries as having the same key. A failed load
 * is only logged as a warning, and a failed save is only logged as an error, so callers learn of
 * neither.
 */
using JALDETIX.Win.Common;
using RadarTypeLiquidLevelGauge.Configurations;
using System;
using System.IO;
using System.Linq;

namespace RadarTypeLiquidLevelGauge.Models.SystemSetting
{
    /// <summary>
    /// システム設定の保持クラス
    /// </summary>
    class SystemSettingHolder : ListModelBase<SystemSetting>
    {
        #region コンストラクタ処理

        /// <summary>
        /// インスタンスを生成
        /// </summary>
        /// <param name="needsToLoad">TSVファイルからデータを読込が必要かどうか</param>
        public SystemSettingHolder(bool needsToLoad) : base(GetFilePath(), true, null, "\t")
        {
            // 読込が必要な場合
            if (needsToLoad)
            {
                // 失敗した場合
                if (!LoadFromTsv(out var loadErrorMessage))
                {
                    // Construction goes on after a failed load. Comment then returns an empty
                    // string if no rows were read.
                    DebugLog.PutLog($"システム設定ファイルの読込失敗。{FilePath}。{loadErrorMessage}", DebugLog.Division.Warning);
                }
            }
        }

        /// <summary>
        /// ファイルパスを取得
        /// </summary>
        private static string GetFilePath()
        {
            // The file name is fixed, and the path is worked out once and passed to the base
            // constructor.
            return Path.Combine(ApplicationConfiguration.ConfigDirectory, "SystemSetting.tsv");
        }
        #endregion

        #region 生成・値取得

        /// <summary>
        /// 文字配列からデータを生成し返却
        /// </summary>
        /// <param name="columns">文字配列（タブ区切りで分解した配列）</param>
        /// <param name="toItem">出力：生成したデータ。値を返却しない場合はnull。</param>
        /// <param name="errorMessage">出力：エラーメッセージ。エラーがない場合はnullまたは空文字。</param>
        /// <returns>生成に成功したかどうか</returns>
        protected override bool TryParse(string[] columns, out SystemSetting toItem, out string errorMessage)
        {
            return SystemSetting.TryParse(columns, out toItem, out errorMessage);
        }

        /// <summary>
        /// システム設定を、tsvファイルの文字列配列へ変換し返却
        /// </summary>
        /// <param name="item">システム設定</param>
        protected override string[] ToColumns(SystemSetting item)
        {
            return SystemSetting.ToColumns(item);
        }

        /// <summary>
        /// データのキーが一致するかどうか
        /// </summary>
        /// <param name="item1">アイテム１</param>
        /// <param name="item2">アイテム２</param>
        /// <returns>キーが一致するかどうか</returns>
        protected override bool EqualsKey(SystemSetting item1, SystemSetting item2)
        {
            // Any two non-null settings match, whatever their comments.
            return item1 != null && item2 != null;
        }

        /// <summary>
        /// 項目タイトルの配列を取得する
        /// </summary>
        protected override string[] ColumnTitles => new string[]
        {
            "コメント",
        };

        public string Comment
        {
            get
            {
                var items = GetItems();
                if (items.Any())
                {
                    // Only the first row is read; any further rows are ignored.
                    return items.First().Comment;
                }
                // With no rows, the result is an empty string rather than null.
                return String.Empty;
            }
        }

        public void SetAndSaveComment(string comment)
        {
            var items = GetItems();
            // When there are no rows, a placeholder with an empty comment is stored through
            // SetItems, and the same array's first element is then changed below.
            if (!items.Any())
            {
                items = new SystemSetting[1];
                items[0] = new SystemSetting(string.Empty);
                SetItems(items.ToList());
            }

            // Comment is read before the assignment, so the log shows the old value and then the
            // new one.
            DebugLog.PutLog($"システムコメントを設定。{Comment} -> {comment}");
            items[0].Comment = comment;
            // The file is written on every call; the result is reported only through the log.
            if (SaveToTsv(true, out string errorMessage))
            {
                DebugLog.PutLog($"システム設定ファイルの保存に成功。{FilePath}");
            }
            else
            {
                DebugLog.PutLog($"システム設定ファイルの保存に失敗。{FilePath}。{errorMessage}", DebugLog.Division.Error);
            }
        }
        #endregion
    }
}
