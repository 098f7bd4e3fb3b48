/*
 * Drives the main window. It starts measurement on the parent unit, builds one drum button view
 * model per child unit, and runs three loops: a five-second dispatcher timer that updates liquid
 * levels and the guidance line, and two background polling tasks, one for measured values and one
 * for parent-unit debug notifications, both registered with TaskManager under the shared
 * CancellationTokenSource. Each drum button is given delegates back into this class, so per-child
 * actions such as digital output, the graph window, the background colour, ID and comment edits
 * and visibility all go through _parentUnitController. IsPairedButMeasurementNotStarted is the
 * shared pairing state. It is set after a child is registered and cleared when measurement starts
 * successfully. While it is set, the timer skips level updates and the guidance asks the user to
 * finish registration. The window also exports a year of measurements to a file chosen by the user
 * and edits the COM port setting.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using JALDETIX.Win.Common;
using Livet.Commands;
using Livet.Messaging;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using RadarTypeLiquidLevelGauge.Configurations;
using RadarTypeLiquidLevelGauge.Models;
using RadarTypeLiquidLevelGauge.Models.ChildUnit;
using RadarTypeLiquidLevelGauge.Models.MeasuredData;
using RadarTypeLiquidLevelGauge.Models.ParentUnitDebugLog;
using RadarTypeLiquidLevelGauge.Models.SystemSetting;
using RadarTypeLiquidLevelGauge.Models.UserOutputCsv;
using RadarTypeLiquidLevelGauge.ParentUnitController;

namespace RadarTypeLiquidLevelGauge.ViewModels
{
    /// <summary>
    /// メインウィンドウのビューモデル
    /// </summary>
    internal class MainWindowViewModel : BaseViewModel
    {
        public MainWindowViewModel()
        {
            // Field initializers run before this body, so both managers get the same
            // already-created controller and share one cancellation source.
            _measuredItemManager = new MeasuredItemManager(CancellationTokenSource, _parentUnitController);
            _parentUnitDebugLogManager = new ParentUnitDebugLogManager(CancellationTokenSource, _parentUnitController);
        }

        /// <summary>
        /// システム設定（件名）
        /// </summary>
        public string SystemComment
        {
            get => _systemSettingHolder.Comment;

            set
            {
                // The setting is saved only when the text actually differs, so the binding writing
                // back the same value does not save again. No change notification is raised here.
                if (_systemSettingHolder.Comment != value)
                {
                    _systemSettingHolder.SetAndSaveComment(value);
                }
            }
        }

        private void RefreshGuidance()
        {
            (string guidanceText, GuidanceDivision division) = GetGuidance();
            Guidance.SetGuidance(guidanceText, division);
            // NextHistoryFetchStart is read from the manager and has no notification of its own,
            // so it is re-raised on every guidance refresh to keep the view current.
            RaisePropertyChanged("NextHistoryFetchStart");
        }

        /// <summary>
        /// 画面下部に表示するガイダンス用の
        /// 表示するガイダンス文言と区分のタプルを返す
        /// </summary>
        /// <returns></returns>
        private (string, GuidanceDivision) GetGuidance()
        {
            // The checks run in priority order and the first match wins: an empty port name gives
            // a warning, a failed parent communication gives an error, a pending pairing gives a
            // warning, and otherwise empty text is returned with Information.
            var portName  = InitialSystemSetting.System.ParentCommunicationPortName;
            if (string.IsNullOrEmpty(portName))
            {
                return ("COMポートを設定をして下さい。", GuidanceDivision.Warning);
            }

            var isSuccessParentCommunication = _parentUnitController.IsSuccessParentCommunication();
            if (isSuccessParentCommunication is false)
            {
                return ("親機との通信に失敗しました。", GuidanceDivision.Error);
            }

            if (IsPairedButMeasurementNotStarted)
            {
                return ("子機を登録したため、登録終了ボタンを押して下さい。", GuidanceDivision.Warning);
            }

            return ("", GuidanceDivision.Information);
        }

        /// <summary>
        /// 次に測定値履歴を問い合わせに行く日の0時0分0秒
        /// </summary>
        public DateTime? NextHistoryFetchStart => _measuredItemManager?.NextHistoryFetchStart;

        private readonly SystemSettingHolder _systemSettingHolder = new SystemSettingHolder(true);

        /// <summary>
        /// ガイダンス欄の内容や区分
        /// </summary>
        public Guidance Guidance { get; } = new Guidance();

        /// <summary>
        /// 親機との通信を管理するオブジェクト
        /// </summary>
        private readonly ParentUnitController.ParentUnitController _parentUnitController = new ParentUnitController.ParentUnitController();

        /// <summary>
        /// 測定値のデータを管理するオブジェクト
        /// </summary>
        private readonly MeasuredItemManager _measuredItemManager;

        /// <summary>
        ///  親機のデバッグ通知情報を管理するオブジェクト
        /// </summary>
        private readonly ParentUnitDebugLogManager _parentUnitDebugLogManager;

        /// <summary>
        /// 子機の情報を表示するボタンの内容
        /// </summary>
        private ObservableCollection<DrumButtonViewModel> _drumButtonItems;

        public override async void InitializeAsync()
        {
            // A failed start command is only logged as a warning. Initialization continues, so the
            // buttons, the timer and the polling tasks still start.
            if (!await _parentUnitController.StartMeasurementAsync())
            {
                DebugLog.PutLog("液量測定開始コマンドの送信に失敗。", DebugLog.Division.Warning);
            }

            // The buttons are built before the timer starts, so the collection is already assigned
            // when ticks and pairing changes begin to use it.
            DrumButtonItems = await CreateDrumButtonItemsAsync();

            // 定周期処理を開始する
            _periodicDispatcherTimer.Interval = TimeSpan.FromSeconds(5);
            _periodicDispatcherTimer.Tick += PeriodicTimer;
            _periodicDispatcherTimer.Start();

            // Taskとして測定値情報の取得処理を開始する
            var task = new Task(_measuredItemManager.PollingAsync, CancellationTokenSource.Token);
            TaskManager.AddTask(task, "MeasuredPollingAsync", CancellationTokenSource);
            task.Start();

            // Taskとして通知情報情報の取得処理を開始する
            task = new Task(_parentUnitDebugLogManager.PollingAsync, CancellationTokenSource.Token);
            TaskManager.AddTask(task, "ParentUnitDebugLogPollingAsync", CancellationTokenSource);
            task.Start();
        }

        protected override void Dispose(bool disposing)
        {
            // ウィンドウが破棄されたので、定周期処理を止める
            _periodicDispatcherTimer.Stop();

            base.Dispose(disposing);
        }

        /// <summary>
        /// 子機の内容を表示するビューモデルを初期化して返す
        /// </summary>
        /// <returns>初期化した内容</returns>
        private async Task<ObservableCollection<DrumButtonViewModel>> CreateDrumButtonItemsAsync()
        {
            var ret = new ObservableCollection<DrumButtonViewModel>();
            // The buttons appear in the order that GetChildUnits returns the child units.
            foreach (ChildUnit childUnit in await _parentUnitController.GetChildUnits())
            {
                // Each button receives delegates that call back into this view model, so its menu
                // actions run against the same controller and pairing state.
                ret.Add(new DrumButtonViewModel(childUnit,
                    DigitalOutput,
                    ShowGraphWindow,
                    ShowBackgroundSettingsWindowAsync,
                    EditChildUnitIdAsync,
                    EditChildCommentAsync,
                    EditChildComment2Async,
                    GetIsPairedButMeasurementNotStarted,
                    SetChildVisibleAsync));
            }

            return ret;
        }

        /// <summary>
        /// 筒状にデータを表示するボタンコントロールのビューモデルのリスト。
        /// </summary>
        public ObservableCollection<DrumButtonViewModel> DrumButtonItems
        {
            get => _drumButtonItems;

            set
            {
                if (_drumButtonItems == value)
                {
                    return;
                }

                _drumButtonItems = value;
                RaisePropertyChanged("DrumButtonItems");
            }
        }

        /// <summary>
        /// データ更新タイマー
        /// </summary>
        private readonly DispatcherTimer _periodicDispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// 定周期処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void PeriodicTimer(object sender, EventArgs e)
        {
            var timer = (DispatcherTimer) sender;
            // The timer is stopped before the await so ticks cannot overlap during a slow level
            // update, and it is restarted after the guidance is refreshed.
            timer.Stop();

            // While a pairing is pending, the level query is skipped but the guidance is still
            // refreshed, so the prompt to finish registration keeps showing.
            if (!IsPairedButMeasurementNotStarted)
            {
                await _parentUnitController.UpdateLiquidLevelAsync();
            }

            RefreshGuidance();

            timer.Start();
        }

        /// <summary>
        /// デジタルの端子出力を設定する
        /// </summary>
        /// <param name="id">出力端子。'1'や'2'の文字列。</param>
        /// <param name="isOn">true=ON、false=OFF</param>
        private async void DigitalOutput(string id, bool isOn)
        {
            // Because this method is async void, the button that calls it cannot wait for the
            // output command, and any result from DigitalOutputAsync is not used.
            await _parentUnitController.DigitalOutputAsync(id, isOn);
        }

        /// <summary>
        /// グラフ画面を表示する
        /// </summary>
        /// <param name="childUnit"></param>
        private void ShowGraphWindow(ChildUnit childUnit)
        {
            // If ActivateWindow reports an existing graph window, the request stops here, so the
            // clicked child unit is not opened in a second window.
            if (ActivateWindow(typeof(GraphWindowViewModel)))
            {
                return;
            }

            // The graph view model gets the same measured item manager that this window polls
            // with, so its queries use the same data source.
            Messenger.Raise(new TransitionMessage(new GraphWindowViewModel(childUnit, _measuredItemManager), "ShowGraphWindow"));
        }

        /// <summary>
        /// 背景色設定のダイアログを表示し、指定された設定をデータベースに保存する
        /// </summary>
        /// <param name="childUnit"></param>
        private async Task ShowBackgroundSettingsWindowAsync(ChildUnit childUnit)
        {
            // The dialog edits a BackgroundSettings built from the child's setting. Nothing is
            // applied unless the user presses OK.
            var (isOk, settings) = BackgroundSettingsViewModel.ShowDialog(this, BackgroundSettings.Create(childUnit.Setting));
            if (!isOk)
            {
                return;
            }

            // The chosen values are copied into the child's setting, the child's settings are
            // saved by machine number, and then the controller's change notification is raised.
            settings.SetChildUnitSetting(childUnit.Setting);
            await _parentUnitController.SaveChildSettings(childUnit.Setting.MachineNo);
            _parentUnitController.RaisePropertyChangedChildUnitHolder();
        }

        /// <summary>
        /// 子機情報メニューの「IDを編集」操作を受け、子機の編集内容をデータベースに保存する
        /// </summary>
        /// <param name="childUnit">編集対象の子機</param>
        /// <param name="editText">編集を求められた値</param>
        /// <returns>true=編集成功。false=編集失敗</returns>
        private async Task<bool> EditChildUnitIdAsync(ChildUnit childUnit, string editText)
        {
            // A null or empty text is passed on, and any other text must be exactly four
            // characters. For example, "12345" is rejected here, while "" and "0012" go on to be
            // saved.
            if (!string.IsNullOrEmpty(editText) && (editText.Length != 4))
            {
                return false;
            }

            // The result reflects whether the controller both set and saved the ID.
            if (!await _parentUnitController.SetAndSaveChildUnitIdAsync(childUnit.Setting.MachineNo, editText))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 子機情報メニューの「コメントを編集」操作を受け、子機の編集内容をデータベースに保存する
        /// </summary>
        /// <param name="childUnit">編集対象の子機</param>
        /// <param name="editText">編集を求められた値</param>
        /// <returns>true=編集成功。false=編集失敗</returns>
        private async Task<bool> EditChildCommentAsync(ChildUnit childUnit, string editText)
        {
            // Any text, including empty, is passed straight to the controller, and its result is
            // returned.
            if (!await _parentUnitController.SetAndSaveChildCommentAsync(childUnit.Setting.MachineNo, editText))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 子機情報メニューの「2行目のコメントを編集」操作を受け、子機の編集内容をデータベースに保存する
        /// </summary>
        /// <param name="childUnit">編集対象の子機</param>
        /// <param name="editText">編集を求められた値</param>
        /// <returns>true=編集成功。false=編集失敗</returns>
        private async Task<bool> EditChildComment2Async(ChildUnit childUnit, string editText)
        {
            // Same flow as the first comment line, but for the second comment line.
            if (!await _parentUnitController.SetAndSaveChildComment2Async(childUnit.Setting.MachineNo, editText))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 子機情報メニューの「表示切り替え」操作を受け、子機の編集内容をデータベースに保存する
        /// </summary>
        /// <param name="childUnit">編集対象の子機</param>
        /// <param name="visible">true=表示する、false=表示しない</param>
        /// <returns>true=編集成功。false=編集失敗</returns>
        private async Task<bool> SetChildVisibleAsync(ChildUnit childUnit, bool visible)
        {
            // The visibility flag is stored by machine number, and the controller's result is
            // returned.
            if (!await _parentUnitController.SetAndSaveChildVisibleAsync(childUnit.Setting.MachineNo, visible))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 「CSVファイル保存」ボタン押下時のコマンド
        /// </summary>
        private ViewModelCommand _csvSaveCommand;
        public ViewModelCommand CsvSaveCommand
        {
            get
            {
                if (_csvSaveCommand == null)
                {
                    // The command is created once, on first access, and it is always enabled.
                    _csvSaveCommand = new ViewModelCommand(CsvSaveAsync, CanCsvSave);
                }

                return _csvSaveCommand;
            }
        }

        public virtual bool CanCsvSave()
        {
            return true;
        }

        /// <summary>
        /// 「CSVファイル保存」ボタン押下時の処理
        /// </summary>
        public async void CsvSaveAsync()
        {
            // 今日から一年前までの測定値を検索する
            DateTime toDateTime = DateTime.Now;
            // The range matches the graph window: from midnight one year back through 23:59:59
            // today, queried with an empty unit id.
            DateTime fromDateTime = toDateTime.AddYears(-1);

            // The query runs before the file dialog opens, so cancelling the dialog throws away
            // data that was already fetched.
            MeasuredItem[] measuredItems = await _measuredItemManager.GetMeasuredItemsAsync(
                string.Empty, fromDateTime.Date, toDateTime.Date.AddDays(1).AddSeconds(-1));
            
            // 保存ファイル名を設定する
            var dialog = new SaveFileDialog
            {
                FileName = $"液体管理システムログ_{toDateTime:yyyyMMdd}.csv",
                Filter = "CSV(*.csv) | *.csv",
                Title = "保存するファイル名を選択して下さい",
                RestoreDirectory = true
            };

            // 保存ファイル名を選択
            if (!(dialog.ShowDialog() ?? false))
            {
                // ShowDialog returns null or false when the user cancels, and both end the save
                // here.
                return;
            }

            // データベースから検索した値をCSVファイルに保存する
            var userOutputCsvItemHolder = new UserOutputCsvItemHolder(dialog.FileName);
            // Each measured item is converted in query order before being handed to the holder.
            var items = measuredItems.Select(UserOutputCsvItem.Create).ToList();
            userOutputCsvItemHolder.SetItems(items);
            // On failure, the holder's message is logged with the target path and an error box is
            // shown, and the folder is not opened.
            if (!userOutputCsvItemHolder.SaveToTsv(true, out string message))
            {
                DebugLog.PutLog($"CSVファイル保存失敗。{userOutputCsvItemHolder.FilePath}。{message}", DebugLog.Division.Warning);
                MessageBoxViewModel.ShowMessageBox(this, "エラー", "CSVファイルの保存に失敗しました。", MessageBoxViewModel.Division.Warning,
                    "OK", PackIconKind.CheckboxMarkedCircle);
                return;
            }

            DebugLog.PutLog($"CSVファイル保存成功。{userOutputCsvItemHolder.FilePath}。{message}");

            // CSVファイルが入っているフォルダをエクスプローラで開く
            ShowDirectory(Path.GetDirectoryName(userOutputCsvItemHolder.FilePath));
        }

        /// <summary>
        /// ディレクトリをエクスプローラで開く
        /// </summary>
        /// <param name="directory">開くディレクトリ</param>
        private void ShowDirectory(string directory)
        {
            try
            {
                // Any exception from launching explorer is only logged as a warning, so a failed
                // launch does not disturb the UI after a successful save.
                Process.Start("explorer.exe", directory);
            }
            catch (Exception e)
            {
                DebugLog.PutLog($"{e}", DebugLog.Division.Warning);
            }
        }

        /// <summary>
        /// 「通信開始」ボタン押下時のコマンド
        /// </summary>
        private ViewModelCommand _startCommCommand;
        public ViewModelCommand StartCommCommand
        {
            get
            {
                if (_startCommCommand == null)
                {
                    // The Start Communication button calls the same start routine that the second
                    // pairing press uses.
                    _startCommCommand = new ViewModelCommand(StartMeasurementAsync, CanStartComm);
                }

                return _startCommCommand;
            }
        }

        public bool CanStartComm()
        {
            return true;
        }

        public async void StartMeasurementAsync()
        {
            DebugLog.PutLog("通信開始ボタン押下");
            await StartMeasurementExecutionAsync();
        }

        private async Task StartMeasurementExecutionAsync()
        {
            // The flag is cleared only when the start command succeeds. On failure the pairing
            // stays pending and the guidance keeps asking to finish registration.
            if (await _parentUnitController.StartMeasurementAsync())
            {
                IsPairedButMeasurementNotStarted = false;
            }
        }

        /// <summary>
        /// ペアリングボタン押下時のコマンド
        /// </summary>
        private ViewModelCommand _pairingCommand;
        public ViewModelCommand PairingCommand
        {
            get
            {
                if (_pairingCommand == null)
                {
                    _pairingCommand = new ViewModelCommand(PairingAsync, CanPairing);
                }

                return _pairingCommand;
            }
        }

        public bool CanPairing()
        {
            return true;
        }

        public async void PairingAsync()
        {
            DebugLog.PutLog("ペアリングボタン押下");

            // 通信開始と同じ処理を走らせることで次回から計測値が見えるようになる挙動を防ぐ
            if (IsPairedButMeasurementNotStarted)
            {
                // The pairing button works as a two-step toggle: the first press registers a child
                // and sets the flag, and the next press, while the flag is set, starts measurement
                // and clears it.
                await StartMeasurementExecutionAsync();
            }
            else
            {
                // The flag is set only if registering the child succeeds.
                if (await _parentUnitController.AddRegisterChildAsync())
                {
                    IsPairedButMeasurementNotStarted = true;
                }
            }
        }

        /// <summary>
        /// 子機の登録しているが計測が開始されていない状態か？
        /// </summary>
        private bool _isPairedButMeasurementNotStarted;
        public bool IsPairedButMeasurementNotStarted
        {
            get => _isPairedButMeasurementNotStarted;

            set
            {
                if (_isPairedButMeasurementNotStarted == value)
                {
                    return;
                }

                // The log is written before the assignment so it shows the old value and the new
                // value.
                DebugLog.PutLog($"IsPairedButMeasurementNotStarted is {_isPairedButMeasurementNotStarted} -> {value}");
                _isPairedButMeasurementNotStarted = value;
                RaisePropertyChanged("IsPairedButMeasurementNotStarted");
                // CanPairing always returns true, but this makes bound controls query the command
                // again.
                PairingCommand.RaiseCanExecuteChanged();

                // 子機の計測値可視化ボタンのメニューの活性制御を行うため
                foreach (DrumButtonViewModel drumButtonViewModel in DrumButtonItems)
                {
                    // Each button raises its own change so that its menu enabling is re-read
                    // through the GetIsPairedButMeasurementNotStarted delegate.
                    drumButtonViewModel.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// 子機の登録しているが計測が開始されていない状態か取得する。
        /// </summary>
        private bool GetIsPairedButMeasurementNotStarted()
        {
            // Passed to the drum buttons as a delegate, so they always read the current value
            // instead of a copy taken when they were built.
            return IsPairedButMeasurementNotStarted;
        }

        private ViewModelCommand _systemSettingsCommand;
        public ViewModelCommand SystemSettingsCommand
        {
            get
            {
                if (_systemSettingsCommand == null)
                {
                    _systemSettingsCommand = new ViewModelCommand(SystemSettings, CanSystemSettings);
                }
                return _systemSettingsCommand;
            }
        }

        public bool CanSystemSettings()
        {
            return true;
        }

        public void SystemSettings()
        {
            // The dialog lists the available COM ports and preselects the key that matches the
            // currently saved port name.
            var comPortHolder = ComPortHolder.Create();
            (MessageBoxViewModel.ButtonNo buttonNo, int? index, long? selectedKey) =
                MessageBoxViewModel.ShowMessageBox(this, "システム設定", "設定項目を入力、選択して下さい。",
                    MessageBoxViewModel.Division.Information, "OK", PackIconKind.CheckboxMarkedCircle, "キャンセル",
                    PackIconKind.WindowClose, MessageBoxViewModel.ButtonNo.Button1, null, null, comPortHolder.ComPorts,
                    "COMポート", comPortHolder.GetKey(InitialSystemSetting.System.ParentCommunicationPortName));

            // Any button other than Button1 (OK) is treated as cancel, and the setting is left
            // untouched.
            if (buttonNo != MessageBoxViewModel.ButtonNo.Button1)
            {
                DebugLog.PutLog("システム設定でキャンセルボタンを押下された。");
                return;
            }

            // No selection stores an empty string, which GetGuidance reports on the next tick as
            // the warning that the COM port is not set.
            InitialSystemSetting.System.ParentCommunicationPortName =
                selectedKey != null ? comPortHolder.GetPortName(selectedKey.Value) : string.Empty;
        }
    }
}
