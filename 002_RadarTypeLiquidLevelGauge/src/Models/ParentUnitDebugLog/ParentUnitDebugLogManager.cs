/*
 * Asks the parent-unit controller for its debug log every three seconds and writes each non-empty
 * message to the application debug log, until the shared cancellation source is cancelled.
 * Cancellation is checked only at the top of the loop, so the loop can run on for up to one
 * request and one delay after cancellation. A failing request is logged as an error and polling
 * continues.
 */
using JALDETIX.Win.Common;
using RadarTypeLiquidLevelGauge.ParentUnitController;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RadarTypeLiquidLevelGauge.Models.ParentUnitDebugLog
{
    class ParentUnitDebugLogManager
    {
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly ParentUnitController.ParentUnitController _parentUnitController;

        public ParentUnitDebugLogManager(
            CancellationTokenSource cancellationTokenSource, 
            ParentUnitController.ParentUnitController parentUnitController)
        {
            _cancellationTokenSource = cancellationTokenSource;
            _parentUnitController = parentUnitController;
        }

        /// <summary>
        /// ログ取得を開始
        /// </summary>
        public async void PollingAsync()
        {
            // As an async void method, it gives the caller no task to await; the caller regains
            // control at the first await.
            DebugLog.PutLog($"親機のデバッグログを取得するポーリング処理開始。");

            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    var (success, getData) = await _parentUnitController.GetDebugLogAsync();

                    if (success && getData != null)
                    {
                        if (!string.IsNullOrEmpty(getData.Message))
                        {
                            // Substring(1) drops the first character of the message, so a
                            // one-character message logs an empty body.
                            var message = getData.Message.Substring(1);
                            DebugLog.PutLog("【親機ログ】\n" + message + "\n");
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.PutLog($"{ex}", DebugLog.Division.Error);
                }
                // The delay does not take the token, so a cancel waits out the remaining seconds.
                await Task.Delay(TimeSpan.FromSeconds(3));  // 3秒間待機する
            }
            DebugLog.PutLog($"親機のデバッグログを取得するポーリング処理終了。");
        }
    }
}
