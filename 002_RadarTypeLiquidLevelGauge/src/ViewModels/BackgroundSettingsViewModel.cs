/*
 * Drives the modal background-colour dialog for one child unit. ShowDialog wraps a
 * BackgroundSettings in a new view model, raises a Livet transition message so the view opens the
 * dialog, and afterwards reads whether OK was pressed. The settings object is edited in place:
 * threshold text goes through its string properties, and each colour command opens a Windows Forms
 * colour picker and stores the chosen brush. OK is enabled only while the settings validate, and
 * both OK and Cancel close the window with a Livet close message and record the outcome in
 * _applied.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using JALDETIX.Win.Common;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using Livet.Messaging.Windows;
using RadarTypeLiquidLevelGauge.Models.ChildUnitSetting;

namespace RadarTypeLiquidLevelGauge.ViewModels
{
    /// <summary>
    /// 子機背景色設定ViewModel
    /// </summary>
    public class BackgroundSettingsViewModel : ViewModel
    {
        #region Public Properties

        /// <summary>
        /// 子機背景色設定
        /// </summary>
        public BackgroundSettings Settings { get; }

        #endregion

        #region Implements

        /// <summary>
        /// 子機背景色設定のコンストラクタ
        /// </summary>
        /// <param name="settings"></param>
        public BackgroundSettingsViewModel(BackgroundSettings settings)
        {
            // 背景色設定
            Settings = settings;
            // 子機背景色設定の背景色設定値が変わったら、OkCommadのCanExecuteChangedイベントを発行するように設定する
            Settings.RaisedPropertyAction = () => OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 子機背景色設定のコンストラクタ
        /// </summary>
        public BackgroundSettingsViewModel()
        {
        }

        #endregion

        #region OkCommand コマンド

        /// <summary>
        /// OKボタン押下フラグ
        /// </summary>
        private bool _applied;

        /// <summary>
        /// OKボタンコマンド用
        /// </summary>
        private ViewModelCommand _okCommand;
        /// <summary>
        /// OKボタンコマンド
        /// </summary>
        public ViewModelCommand OkCommand =>
            _okCommand ?? (_okCommand = new ViewModelCommand(Ok, CanOk));

        /// <summary>
        /// OKボタンコマンドの実行可否
        /// </summary>
        /// <returns>実行可否true</returns>
        [SuppressMessage("ReSharper", "SimplifyConditionalTernaryExpression")]
        public bool CanOk()
        {
            // The null-conditional guard covers the parameterless constructor, where Settings is
            // null: OK stays disabled instead of throwing. This is re-queried whenever a threshold
            // setter invokes RaisedPropertyAction.
            return Settings?.ValidateBackgroundSettings() ?? false;
        }

        /// <summary>
        /// OKボタンコマンドの処理
        /// </summary>
        public void Ok()
        {
            // The flag is set before the close message is sent, so it already holds true when
            // ShowDialog reads it after the window goes away.
            _applied = true;

            // The "CloseCommand" key only reaches a view-side listener registered under that key;
            // with no such listener the window stays open.
            Messenger.Raise(new WindowActionMessage(WindowAction.Close, "CloseCommand"));
            DebugLog.PutLog("OKボタン押下", DebugLog.Division.Information);
        }

        #endregion

        #region CancelCommand

        /// <summary>
        /// キャンセルボタンコマンド用
        /// </summary>
        private ViewModelCommand _cancelCommand;
        /// <summary>
        /// キャンセルコマンド
        /// </summary>
        public ViewModelCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new ViewModelCommand(Cancel, CanCancel));

        /// <summary>
        /// キャンセルボタンコマンドの実行可否
        /// </summary>
        /// <returns>実行可否</returns>
        public bool CanCancel()
        {
            return true;
        }

        /// <summary>
        /// キャンセルボタンコマンドの処理
        /// </summary>
        public void Cancel()
        {
            // Cancel only resets the flag. Edits already made to Settings are not undone, because
            // the dialog works on the caller's own instance.
            _applied = false;

            Messenger.Raise(new WindowActionMessage(WindowAction.Close, "CloseCommand"));
            DebugLog.PutLog("キャンセルボタン押下", DebugLog.Division.Information);
        }

        #endregion

        #region ColorDialog

        /// <summary>
        /// カラーダイアログにて背景色を設定する
        /// </summary>
        /// <returns></returns>
        private SolidColorBrush? SelectColor()
        {
            // using var disposes the Windows Forms dialog on every return path of this method.
            using var d = new System.Windows.Forms.ColorDialog();

            // Any result other than OK, such as Cancel or closing the picker, returns null, and
            // each caller then leaves its current brush as it was.
            if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return null;

            var c = d.Color;
            // The System.Drawing colour is copied channel by channel, alpha included, into a WPF
            // colour. A new SolidColorBrush replaces the old brush object rather than modifying
            // it.
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
        }

        #endregion

        #region BackgroundFullCommand

        /// <summary>
        /// FULL用背景色の設定コマンド用
        /// </summary>
        private ViewModelCommand _backgroundFullCommand;
        /// <summary>
        /// FULL用背景色の設定コマンド
        /// </summary>
        public ViewModelCommand BackgroundFullCommand =>
            _backgroundFullCommand ?? (_backgroundFullCommand = new ViewModelCommand(BackgroundFull, CanBackgroundFull));

        /// <summary>
        /// FULL用背景色の設定コマンドの実行可否
        /// </summary>
        /// <returns>実行可否true</returns>
        public bool CanBackgroundFull()
        {
            return true;
        }

        /// <summary>
        /// FULL用背景色の設定コマンドの処理
        /// </summary>
        public void BackgroundFull()
        {
            // The picker is shown synchronously, so this command handler blocks until the user
            // closes it.
            var color = SelectColor();
            if (color == null)
                return;

            Settings.BackgroundFull = color;
            // BackgroundSettings brush properties raise no change events, so PropertyChanged is
            // raised for the whole Settings object to make bindings re-read every brush.
            RaisePropertyChanged(nameof(Settings));
        }

        #endregion

        #region BackgroundHighCommand

        /// <summary>
        /// HIGH用背景色の設定コマンド用
        /// </summary>
        private ViewModelCommand _backgroundHighCommand;
        /// <summary>
        /// HIGH用背景色の設定コマンド
        /// </summary>
        public ViewModelCommand BackgroundHighCommand =>
            _backgroundHighCommand ?? (_backgroundHighCommand = new ViewModelCommand(BackgroundHigh, CanBackgroundHigh));

        /// <summary>
        /// HIGH用背景色の設定コマンドの実行可否
        /// </summary>
        /// <returns>実行可否true</returns>
        public bool CanBackgroundHigh()
        {
            return true;
        }

        /// <summary>
        /// HIGH用背景色の設定コマンドの処理
        /// </summary>
        public void BackgroundHigh()
        {
            // Same flow as BackgroundFull; only the HIGH brush is written, and a cancelled picker
            // leaves it unchanged.
            var color = SelectColor();
            if (color == null)
                return;

            Settings.BackgroundHigh = color;
            RaisePropertyChanged(nameof(Settings));
        }

        #endregion

        #region BackgroundMediumCommand

        /// <summary>
        /// MEDIUM用背景色の設定コマンド用
        /// </summary>
        private ViewModelCommand _backgroundMediumCommand;
        /// <summary>
        /// MEDIUM用背景色の設定コマンド
        /// </summary>
        public ViewModelCommand BackgroundMediumCommand =>
            _backgroundMediumCommand ?? (_backgroundMediumCommand = new ViewModelCommand(BackgroundMedium, CanBackgroundMedium));

        /// <summary>
        /// MEDIUM用背景色の設定コマンドの実行可否
        /// </summary>
        /// <returns>実行可否true</returns>
        public bool CanBackgroundMedium()
        {
            return true;
        }

        /// <summary>
        /// MEDIUM用背景色の設定コマンドの処理
        /// </summary>
        public void BackgroundMedium()
        {
            // Brush edits don't touch the thresholds, so OK enablement is unaffected here.
            var color = SelectColor();
            if (color == null)
                return;

            Settings.BackgroundMedium = color;
            RaisePropertyChanged(nameof(Settings));
        }

        #endregion

        #region BackgroundLowCommand

        /// <summary>
        /// LOW用背景色の設定コマンド用
        /// </summary>
        private ViewModelCommand _backgroundLowCommand;
        /// <summary>
        /// LOW用背景色の設定コマンド
        /// </summary>
        public ViewModelCommand BackgroundLowCommand =>
            _backgroundLowCommand ?? (_backgroundLowCommand = new ViewModelCommand(BackgroundLow, CanBackgroundLow));

        /// <summary>
        /// LOW用背景色の設定コマンドの実行可否
        /// </summary>
        /// <returns>実行可否true</returns>
        public bool CanBackgroundLow()
        {
            return true;
        }

        /// <summary>
        /// LOW用背景色の設定コマンドの処理
        /// </summary>
        public void BackgroundLow()
        {
            var color = SelectColor();
            if (color == null)
                return;

            // Replaces only the LOW brush; the other five keep their current instances.
            Settings.BackgroundLow = color;
            RaisePropertyChanged(nameof(Settings));
        }

        #endregion

        #region BackgroundCriticalCommand

        /// <summary>
        /// CRITICAL用背景色の設定コマンド用
        /// </summary>
        private ViewModelCommand _backgroundCriticalCommand;
        /// <summary>
        /// CRITICAL用背景色の設定コマンド
        /// </summary>
        public ViewModelCommand BackgroundCriticalCommand =>
            _backgroundCriticalCommand ?? (_backgroundCriticalCommand = new ViewModelCommand(BackgroundCritical, CanBackgroundCritical));

        /// <summary>
        /// CRITICAL用背景色の設定コマンドの実行可否
        /// </summary>
        /// <returns>実行可否true</returns>
        public bool CanBackgroundCritical()
        {
            return true;
        }

        /// <summary>
        /// CRITICAL用背景色の設定コマンドの処理
        /// </summary>
        public void BackgroundCritical()
        {
            var color = SelectColor();
            if (color == null)
                return;

            // Same pick, store and notify sequence, applied to the CRITICAL brush.
            Settings.BackgroundCritical = color;
            RaisePropertyChanged(nameof(Settings));
        }

        #endregion

        #region BackgroundFailedCommunicationCommand

        /// <summary>
        /// 通信失敗時用背景色の設定コマンド用
        /// </summary>
        private ViewModelCommand _backgroundFailedCommunicationCommand;
        /// <summary>
        /// 通信失敗時用背景色の設定コマンド
        /// </summary>
        public ViewModelCommand BackgroundFailedCommunicationCommand =>
            _backgroundFailedCommunicationCommand ?? (_backgroundFailedCommunicationCommand = new ViewModelCommand(BackgroundFailedCommunication, CanBackgroundFailedCommunication));

        /// <summary>
        /// 通信失敗時用背景色の設定コマンドの実行可否
        /// </summary>
        /// <returns>実行可否true</returns>
        public bool CanBackgroundFailedCommunication()
        {
            return true;
        }

        /// <summary>
        /// 通信失敗時用背景色の設定コマンドの処理
        /// </summary>
        public void BackgroundFailedCommunication()
        {
            var color = SelectColor();
            if (color == null)
                return;

            // The communication-failure brush is chosen the same way as the level brushes.
            Settings.BackgroundFailedCommunication = color;
            RaisePropertyChanged(nameof(Settings));
        }

        #endregion

        #region Method
        /// <summary>
        /// 子機背景色設定を表示する
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static (bool Applied, BackgroundSettings? Settings) ShowDialog(ViewModel vm, BackgroundSettings settings)
        {
            // using var disposes this dialog view model when ShowDialog returns, after the result
            // tuple below has been built from its fields.
            using var backgroundSettingsViewModel = new BackgroundSettingsViewModel(settings);
            // The transition key "ShowDialogBackgroundSettings" selects the view-side handler. The
            // values read next reflect OK or Cancel only if Raise returns after the window has
            // closed, which holds when the view opens it as a modal dialog.
            vm.Messenger.Raise(new TransitionMessage(backgroundSettingsViewModel, "ShowDialogBackgroundSettings"));

            // Settings is the same instance that was passed in, so the caller gets its own object
            // back with any edits applied; Applied is what separates the outcomes. Closing the
            // window without either button leaves _applied false.
            return (backgroundSettingsViewModel._applied, backgroundSettingsViewModel.Settings);
        }
        #endregion

    }
}
