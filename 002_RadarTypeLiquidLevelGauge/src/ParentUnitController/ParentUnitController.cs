/*
 * Drives a parent unit over a serial port and keeps the child unit states it reports in a
 * ChildUnitHolder. Every public method except IsSuccessParentCommunication and
 * RaisePropertyChangedChildUnitHolder first takes one shared semaphore, so serial exchanges and
 * holder edits never overlap. Requests funnel through SendReceiveToParentUnitAsync, which opens
 * the port, writes the request and, when a reply is wanted, polls and parses it before closing the
 * port again. A liquid level poll feeds its readings into the holder, and an empty reading list
 * triggers a measurement start for the configured child units. Each exchange records whether the
 * link worked, and the holder can read that through a delegate.
 */
using JALDETIX.Win.Common;
using RadarTypeLiquidLevelGauge.Configurations;
using RadarTypeLiquidLevelGauge.Models.ChildUnit;
using RadarTypeLiquidLevelGauge.Models.ChildUnitSetting;
using RadarTypeLiquidLevelGauge.ParentUnitController.CommunicationData;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RadarTypeLiquidLevelGauge.ParentUnitController
{
    /// <summary>
    /// Public methods catch and log exceptions from the exchange, returning false or (false, null)
    /// instead of throwing, apart from GetChildUnits and the holder wrappers, which do no serial
    /// work.
    /// </summary>
    internal class ParentUnitController
    {
        #region 非公開変数

        /// <summary>
        /// Created lazily on the first exchange and replaced when the configured port name changes,
        /// so it stays null while no port name is configured.
        /// </summary>
        private System.IO.Ports.SerialPort? _serialPort;

        /// <summary>
        /// 親機との通信スレッドセーフにするためのセマフォ
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Tri-state link status: null until the first exchange finishes, then true or false from
        /// the most recent exchange.
        /// </summary>
        private bool? _isSuccessParentCommunication;

        private readonly ChildUnitHolder _childUnitHolder;
        #endregion

        #region 初期化

        public ParentUnitController()
        {
            // Passes the method itself rather than its current value, so the holder can read the
            // latest link status whenever it needs it.
            _childUnitHolder = new ChildUnitHolder(IsSuccessParentCommunication);
        }
        #endregion

        #region 公開メソッド

        /// <summary>
        /// 子機の状態を取得する
        /// </summary>
        /// <returns></returns>
        public async Task<ChildUnit[]> GetChildUnits()
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return _childUnitHolder.Items;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<bool> SetAndSaveChildUnitIdAsync(int machineNo, string unitId)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Task.Run moves the holder's save work off the caller's thread while the
                // semaphore stays held, so no serial exchange can run during the save.
                return await Task.Run(() =>
                {
                    return _childUnitHolder.SetAndSaveUnitId(machineNo, unitId);
                })
                .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<bool> SetAndSaveChildCommentAsync(int machineNo, string comment)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await Task.Run(() =>
                {
                    return _childUnitHolder.SetAndSaveComment(machineNo, comment);
                })
                .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<bool> SetAndSaveChildComment2Async(int machineNo, string comment2)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            
            try
            {
                return await Task.Run(() =>
                {
                    return _childUnitHolder.SetAndSaveComment2(machineNo, comment2);
                })
                .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<bool> SetAndSaveChildVisibleAsync(int machineNo, bool visible)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await Task.Run(() =>
                {
                    return _childUnitHolder.SetAndSaveVisible(machineNo, visible);
                })
                .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<bool> SaveChildSettings(int machineNo)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await Task.Run(() =>
                {
                    return _childUnitHolder.Save(machineNo);
                })
                .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task UpdateLiquidLevelAsync()
        {
            GetLiquidLevelRequestData request = new GetLiquidLevelRequestData();

            // The semaphore is held across the whole poll, including any measurement start it
            // triggers, so no other command can reach the port in between.
            await _semaphore.WaitAsync();
            
            try
            {
                var (isSuccess, response) = await SendReceiveToParentUnitAsync(request, true);

                // A failed exchange leaves every child unit's stored values as they were.
                if (!isSuccess)
                {
                    DebugLog.PutLog($"全子機の液量取得に失敗。", DebugLog.Division.Warning);
                    return;
                }

                // A reply of any other type is ignored without a log entry.
                if (response is GetLiquidLevelResponseData levelResponse)
                {
                    if (levelResponse.Items.Any())
                    {
                        foreach (var liquidLevel in levelResponse.Items)
                        {
                            // Each reading is matched to a child unit by its Id, and the holder
                            // receives the remaining rate, the failure count and the success flag.
                            _childUnitHolder.UpdateItem(
                                liquidLevel.Id,
                                liquidLevel.RemainingRate,
                                liquidLevel.CommunicationFailedCount,
                                liquidLevel.IsCommunicationSuccessful);
                        }
                    }
                    else
                    {
                        // 測定情報が1件も存在しないため、測定開始処理を実施
                        DebugLog.PutLog($"測定情報が1件も存在しないため、測定開始を行う", DebugLog.Division.Information);
                        // Calls the private helper rather than StartMeasurementAsync because the
                        // semaphore is already held here, and SemaphoreSlim(1, 1) is not
                        // reentrant, so the public method would wait on itself forever.
                        await StartMeasurementIfChildDeviceConfiguredAsync();
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog.PutLog($"{e}", DebugLog.Division.Warning);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public bool? IsSuccessParentCommunication()
        {
            return _isSuccessParentCommunication;
        }

        public async Task<bool> DigitalOutputAsync(string unitId, bool isOn)
        {
            DigitalOutputRequestData request = new DigitalOutputRequestData(unitId, isOn);

            await _semaphore.WaitAsync();

            try
            {
                // Sent without waiting for a reply, so success only means the port opened and the
                // write completed without an exception.
                var (isSuccess, dataMaybe) = await SendReceiveToParentUnitAsync(request, false);

                if (isSuccess)
                {
                    DebugLog.PutLog($"子機のDO設定に成功。unitId,{unitId},isOn,{isOn}", DebugLog.Division.Debug);
                }
                else
                {
                    DebugLog.PutLog($"子機のDO設定に失敗。unitId,{unitId},isOn,{isOn}", DebugLog.Division.Warning);
                }

                return isSuccess;
            }
            catch (Exception e)
            {
                DebugLog.PutLog($"{e}", DebugLog.Division.Warning);
                return false;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// 子機の親機ペアリングを実行する。
        /// </summary>
        public async Task<bool> AddRegisterChildAsync()
        {
            PairingChildUnitRequestData request = new PairingChildUnitRequestData();

            await _semaphore.WaitAsync();
            
            try
            {
                // Like DigitalOutputAsync, pairing does not wait for an answer, so true does not
                // confirm that a child unit actually paired.
                var (isSuccess, dataMaybe) = await SendReceiveToParentUnitAsync(request, false);

                if (isSuccess)
                {
                    DebugLog.PutLog("子機の親機ペアリングに成功。", DebugLog.Division.Debug);
                }
                else
                {
                    DebugLog.PutLog("子機の親機ペアリングに失敗", DebugLog.Division.Warning);
                }

                return isSuccess;
            }
            catch (Exception e)
            {
                DebugLog.PutLog($"{e}", DebugLog.Division.Warning);
                return false;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<bool> StartMeasurementAsync()
        {
            await _semaphore.WaitAsync();
            
            try
            {
                return await StartMeasurementIfChildDeviceConfiguredAsync();
            }
            catch (Exception e)
            {
                DebugLog.PutLog($"{e}", DebugLog.Division.Warning);
                return false;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Expects the caller to hold the semaphore, and does not catch exceptions itself, leaving
        /// that to its callers.
        /// </summary>
        private async Task<bool> StartMeasurementIfChildDeviceConfiguredAsync()
        {
            ChildUnitSetting[] settings = _childUnitHolder.GetChildUnitSettingsIfUnitIdConfigured();

            // With no child unit ID configured, nothing is sent and the link status flag is left
            // unchanged.
            if (!settings.Any())
            {
                DebugLog.PutLog("子機IDが設定されていないため測定開始できない。", DebugLog.Division.Information);
                return false;
            }

            // The local time is sent along with the interval and error threshold from the system
            // settings, so the parent unit gets the PC clock at measurement start.
            DateTime nowDateTime = DateTime.Now;
            MeasurementStartRequestData request = new MeasurementStartRequestData(
                settings,
                nowDateTime,
                InitialSystemSetting.System.ParentLiquidMeasurementIntervalSeconds,
                InitialSystemSetting.System.ParentUnitErrorThreshold);
            var (isSuccess, dataMaybe) = await SendReceiveToParentUnitAsync(request, false);

            if (isSuccess)
            {
                // Each setting is joined by "/" through its ToString form, so the log shows every
                // child setting that was sent.
                DebugLog.PutLog($"測定開始に成功しました。子機設定,{string.Join("/", settings.Select(n => n))},システム日時,{nowDateTime}", DebugLog.Division.Debug);
            }
            else
            {
                DebugLog.PutLog($"測定開始に失敗しました。子機設定,{string.Join("/", settings.Select(n => n))},システム日時,{nowDateTime}", DebugLog.Division.Warning);
            }

            return isSuccess;
        }

        /// <summary>
        /// Returns (false, null) when the exchange fails or the reply has another type, and returns
        /// (false, data) when the reply arrives but reports an unsuccessful read, so callers can
        /// still look at that reply.
        /// </summary>
        public async Task<(bool isSuccess, GetMeasurementHistoryResponseData? data)> GetMeasurementHistoryAsync(string unitId, DateTime fromDateTime, DateTime toDateTime)
        {
            GetMeasurementHistoryRequestData request = new GetMeasurementHistoryRequestData(unitId, fromDateTime, toDateTime);

            await _semaphore.WaitAsync();

            try
            {
                var (isSuccess, dataMaybe) = await SendReceiveToParentUnitAsync(request, true);

                if (!isSuccess)
                {
                    DebugLog.PutLog($"測定履歴の取得に失敗。子機ID,{unitId},開始日時,{fromDateTime:yyyy/MM/dd HH:mm:ss},終了日時,{toDateTime:yyyy/MM/dd HH:mm:ss}", DebugLog.Division.Warning);
                    return (false, null);
                }

                if (dataMaybe is GetMeasurementHistoryResponseData responseData)
                {
                    if (responseData.IsReadSuccessful)
                    {
                        DebugLog.PutLog($"測定履歴の取得に成功。子機ID,{unitId},開始日時,{fromDateTime:yyyy/MM/dd HH:mm:ss},終了日時,{toDateTime:yyyy/MM/dd HH:mm:ss},取得データ,{responseData}", DebugLog.Division.Debug);
                        return (true, responseData);
                    }
                    else
                    {
                        DebugLog.PutLog($"測定履歴の読込に失敗。子機ID,{unitId},開始日時,{fromDateTime:yyyy/MM/dd HH:mm:ss},終了日時,{toDateTime:yyyy/MM/dd HH:mm:ss},取得データ,{responseData}", DebugLog.Division.Information);
                        return (false, responseData);
                    }
                }

                DebugLog.PutLog($"応答を測定履歴に変換できない。子機ID,{unitId},開始日時,{fromDateTime:yyyy/MM/dd HH:mm:ss},終了日時,{toDateTime:yyyy/MM/dd HH:mm:ss}", DebugLog.Division.Warning);
                return (false, null);
            }
            catch (Exception e)
            {
                DebugLog.PutLog($"{e}", DebugLog.Division.Warning);
                return (false, null);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<(bool isSuccess, GetDebugLogResponseData? data)> GetDebugLogAsync()
        {
            GetDebugLogRequestData request = new GetDebugLogRequestData();

            await _semaphore.WaitAsync();

            try
            {
                var (isSuccess, dataMaybe) = await SendReceiveToParentUnitAsync(request, true);

                if (!isSuccess)
                {
                    DebugLog.PutLog($"親機のデバッグログ取得に失敗。", DebugLog.Division.Warning);
                    return (false, null);
                }

                if (dataMaybe is GetDebugLogResponseData responseData)
                {
                    return (true, responseData);
                }

                DebugLog.PutLog($"応答をデバッグログに変換できない。", DebugLog.Division.Warning);
                return (false, null);
            }
            catch (Exception e)
            {
                DebugLog.PutLog($"{e}", DebugLog.Division.Warning);
                return (false, null);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        #endregion

        /// <summary>
        /// 親機へのデータ送受信を実行する
        /// </summary>
        /// <param name="request">送信データ</param>
        /// <param name="needsToResponse">応答を求めるかどうか</param>
        private async Task<(bool isSuccess, BaseData? data)> SendReceiveToParentUnitAsync(BaseData request, bool needsToResponse)
        {
            // Built before the try block so that every failure log below can include the sent
            // text, and an exception here propagates to the caller without touching the link
            // status.
            string sendString = request.ToSendString();

            try
            {
                if (_serialPort == null)
                {
                    _serialPort = CreateSerialPort();

                    if (_serialPort == null)
                    {
                        DebugLog.PutLog($"_serialPortが未生成のため親機と通信できない。{sendString}", DebugLog.Division.Warning);
                        return (false, null);
                    }
                }
                else
                {
                    // The port is replaced only when the configured name is non-empty and differs,
                    // which guarantees that CreateSerialPort returns a port here. An empty
                    // configured name keeps the existing port in use.
                    if (_serialPort.PortName != InitialSystemSetting.System.ParentCommunicationPortName
                        && !string.IsNullOrEmpty(InitialSystemSetting.System.ParentCommunicationPortName))
                    {
                        _serialPort = CreateSerialPort();

                        DebugLog.PutLog($"COMポートが変更されたため、シリアルポートを再生成。{sendString}", DebugLog.Division.Information);
                    }
                }

                if(!_serialPort.IsOpen)
                {
                    _serialPort.Open();
                }

                // Discards bytes left over from earlier traffic, so that the parse below sees only
                // the reply to this request.
                _serialPort.ReadExisting(); // 古いバッファを一掃
                _serialPort.Write(sendString);

                // For requests that expect no reply, a completed write counts as a successful
                // link.
                if (!needsToResponse)
                {
                    _isSuccessParentCommunication = true;
                    return (true, null);
                }

                // Text is accumulated across polls because a reply may arrive in pieces, and each
                // pass parses everything received so far.
                StringBuilder allResponse = new StringBuilder();
                // Ten polls of 300 ms each wait at most about 3 seconds for a reply that parses.
                for (int i = 0; i < 10; i++)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(300));

                    allResponse.Append(_serialPort.ReadExisting());

                    var (isSuccessParse, dataMaybe) = BaseData.CreateReceiveData(allResponse.ToString());
                    // A false parse flag means keep waiting. A true flag with null data is treated
                    // as a failure and ends the wait at once, leaving the link status flag
                    // unchanged.
                    if (isSuccessParse)
                    {
                        if (dataMaybe == null)
                        {
                            DebugLog.PutLog($"受信データのパースに失敗。sent:{sendString} ,received:{allResponse}", DebugLog.Division.Warning);
                            return (false, null);
                        }

                        _isSuccessParentCommunication = true;
                        return (true, dataMaybe);
                    }
                }

                // Reached only when none of the ten polls produced a parsable reply.
                _isSuccessParentCommunication = false;
                DebugLog.PutLog($"受信タイムアウト。sent:{sendString}, received:{allResponse}", DebugLog.Division.Warning);

                return (false, null);
            }
            catch (Exception e)
            {
                _isSuccessParentCommunication = false;
                DebugLog.PutLog($"{e}", DebugLog.Division.Warning);
                return (false, null);
            }
            finally
            {
                // The port is closed after every exchange, including failed ones, so the next call
                // reopens it at the IsOpen check. A close error is only logged, so it cannot
                // replace the result already chosen.
                try
                {
                    _serialPort?.Close();
                }
                catch (Exception e)
                {
                    DebugLog.PutLog($"シリアルポートクローズ失敗。{e}", DebugLog.Division.Warning);
                }
            }
        }

        /// <summary>
        /// シリアルポートを生成して返す
        /// </summary>
        /// <returns></returns>
        private System.IO.Ports.SerialPort? CreateSerialPort()
        {
            // Returning null with an empty port name lets the caller log the send text and report
            // failure instead of throwing.
            if (string.IsNullOrEmpty(InitialSystemSetting.System.ParentCommunicationPortName))
            {
                return null;
            }

            // The port name comes from the system settings, while the baud rate, parity, data bits
            // and stop bits come from the application configuration.
            System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort(
                InitialSystemSetting.System.ParentCommunicationPortName,
                ApplicationConfiguration.ParentUnit.BaudRate,
                ApplicationConfiguration.ParentUnit.Parity,
                ApplicationConfiguration.ParentUnit.DataBits,
                ApplicationConfiguration.ParentUnit.StopBits);
            DebugLog.PutLog($"Created serial port.{serialPort}", DebugLog.Division.Debug);

            return serialPort;
        }

        /// <summary>
        /// Forwards the change notification to the holder without taking the semaphore.
        /// </summary>
        public void RaisePropertyChangedChildUnitHolder()
        {
            _childUnitHolder.RaisePropertyChanged();
        }
    }
}
