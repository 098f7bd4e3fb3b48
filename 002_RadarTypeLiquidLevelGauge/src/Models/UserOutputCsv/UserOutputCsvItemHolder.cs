/*
 * Writes user output rows to a comma-separated file at a path the caller gives, in Shift_JIS,
 * through ListModelBase. Reading is not supported: TryParse always reports failure with a fixed
 * message. Rows are converted by UserOutputCsvItem.ToColumns and are matched only by full value
 * equality.
 */
using System.Text;

namespace RadarTypeLiquidLevelGauge.Models.UserOutputCsv
{
    class UserOutputCsvItemHolder : JALDETIX.Win.Common.ListModelBase<UserOutputCsvItem>
    {
        /// <summary>
        /// インスタンスを生成
        /// </summary>
        public UserOutputCsvItemHolder(string filePath) : base(filePath, false, Encoding.GetEncoding("Shift_JIS"), ",")
        {
        }

        /// <summary>
        /// 文字配列からデータを生成し返却
        /// </summary>
        /// <param name="columns">文字配列（タブ区切りで分解した配列）</param>
        /// <param name="toItem">出力：生成したデータ。値を返却しない場合はnull。</param>
        /// <param name="errorMessage">出力：エラーメッセージ。エラーがない場合はnullまたは空文字。</param>
        /// <returns>生成に成功したかどうか</returns>
        protected override bool TryParse(string[] columns, out UserOutputCsvItem toItem, out string errorMessage)
        {
            toItem = null;
            errorMessage = "ユーザ出力CSVの読込には対応していない。";
            // Each call fails, with toItem null, whatever the columns hold.
            return false;
        }

        /// <summary>
        /// ユーザ出力CSVアイテムを、csvファイルの文字列配列へ変換し返却
        /// </summary>
        /// <param name="item">ユーザ出力CSVアイテム</param>
        protected override string[] ToColumns(UserOutputCsvItem item)
        {
            return UserOutputCsvItem.ToColumns(item);
        }

        /// <summary>
        /// データのキーが一致するかどうか
        /// </summary>
        /// <param name="item1">アイテム１</param>
        /// <param name="item2">アイテム２</param>
        /// <returns>キーが一致するかどうか</returns>
        protected override bool EqualsKey(UserOutputCsvItem item1, UserOutputCsvItem item2)
        {
            // The key is the whole row, so rows with the same time and machine but different rates
            // count as different entries.
            return item1 != null && item2 != null && item1.EqualsValue(item2);
        }

        /// <summary>
        /// 項目タイトルの配列を取得する
        /// </summary>
        protected override string[] ColumnTitles => new string[]
        {
            "測定日時",
            "号機No",
            "残量率",
            "コメント",
            "コメント2",
        };
    }
}
