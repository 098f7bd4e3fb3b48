/*
 * Holds the single comment of the system settings and converts it to and from one row of columns.
 * TryParse reads only the first column, and ToColumns writes a one-element row, so a parse
 * followed by ToColumns gives back the same comment. DeepCopy and EqualsValue let a list holder
 * copy and compare entries by that comment alone.
 */
using JALDETIX.Win.Common;
using System.Linq;
using System.Text;

namespace RadarTypeLiquidLevelGauge.Models.SystemSetting
{
    internal class SystemSetting : IDeepCopyable<SystemSetting>
    {
        public string Comment { get; set; }
        #region コンストラクタ処理

        /// <summary>
        /// インスタンスを生成
        /// </summary>
        /// <param name="comment">コメント</param>
        public SystemSetting(string comment)
        {
            Comment = comment;
        }
        #endregion

        #region 共通メソッド

        /// <summary>
        /// ディープコピー
        /// </summary>
        /// <returns></returns>
        public SystemSetting DeepCopy()
        {
            return new SystemSetting(Comment);
        }

        /// <summary>
        /// 値を比較
        /// </summary>
        public bool EqualsValue(SystemSetting target)
        {
            // 対象がnullの場合
            if (target == null)
            {
                // A null target never counts as equal, while two settings whose comments are both
                // null do.
                return false;
            }

            // コメントが異なる場合
            if (target.Comment != Comment)
            {
                return false;
            }

            // 一致する場合
            return true;
        }
        #endregion

        #region 生成処理

        /// <summary>
        /// 文字配列からデータを生成し返却
        /// </summary>
        /// <param name="items">文字配列（タブ区切りで分解した配列）</param>
        /// <param name="toData">出力：生成したデータ。値を返却しない場合はnull。</param>
        /// <param name="errorMessage">出力：エラーメッセージ。エラーがない場合はnullまたは空文字。</param>
        /// <returns>生成に成功したかどうか</returns>
        public static bool TryParse(string[] items, out SystemSetting toData, out string errorMessage)
        {
            // Setting toData to null first means every failing return below leaves it null.
            toData = null;

            // nullの場合
            if (items == null)
            {
                errorMessage = $"文字列配列がnullのためパースできない。";
                return false;
            }

            var itemsIndex = 0;

            // 最初でリターン
            if (items.Length <= itemsIndex)
            {
                // This fails only for an empty array: Length 0 with itemsIndex 0 gives this
                // message.
                errorMessage = $"文字列配列の要素数が少ないため、コメントをパースできない。items.Length={items.Length} {nameof(itemsIndex)}={itemsIndex}";
                return false;
            }
            // コメントを変換
            var comment = items[itemsIndex];

            // エラーメッセージを初期化
            errorMessage = string.Empty;

            // 値を生成し返却
            toData = new SystemSetting(comment);
            // Any extra columns are ignored, so the row "a","b" gives the comment "a".
            return true;
        }
        #endregion

        #region 項目生成

        /// <summary>
        /// システム設定からcsvの項目を生成し返却
        /// </summary>
        /// <param name="data">システム設定</param>
        /// <returns></returns>
        public static string[] ToColumns(SystemSetting data)
        {
            // The data must not be null; a null Comment becomes a null column.
            return new[]
            {
                data.Comment
            };
        }
        #endregion

        #region 共通メソッド

        /// <summary>
        /// このオブジェクトの文字列表現を取得
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            // The output has a leading space, for example " Comment,abc".
            builder.Append($" Comment,{Comment}");
            return builder.ToString();
        }
        #endregion
    }
}
