/*
 * Carries the outcome of an operation as three settable values: success, cancellation and an error
 * message that may be null on success. The constructor assigns all three directly, and nothing
 * ties the two flags together.
 */
namespace JALDETIX.Win.Common
{
    public class TaskResult
    {
        /// <summary>処理成功フラグ</summary>
        public bool Success { get; set;}
        /// <summary>処理中断フラグ</summary>
        public bool Canceled { get; set;}
        /// <summary>エラーメッセジー。(成功されたらnullでも可)</summary>
        public string ErrorMessage { get; set;}

        /// <param name="success">処理成功フラグ</param>
        /// <param name="canceled">処理中断フラグ</param>
        /// <param name="errorMessage">エラーメッセジー。(成功されたらnullでも可)</param>
        public TaskResult(bool success, bool canceled, string errorMessage)
        {
            Success      = success;
            Canceled     = canceled;
            ErrorMessage = errorMessage;
        }
    }
}
