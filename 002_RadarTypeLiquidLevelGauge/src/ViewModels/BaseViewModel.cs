/*
 * Base class for the application's Livet view models, providing window housekeeping shared by
 * screens. It owns a TaskManager whose tasks Dispose waits on for up to a minute.
 * UpdateActiveWindow captures a window that WindowHide and WindowShow later act on, and two
 * helpers find open windows by the exact type of their DataContext. Back and close buttons both
 * route to Close, which sends a Livet close message; subclasses override the virtual Can and
 * handler methods to change this.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using JALDETIX.Win.Common;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using Livet.Messaging.Windows;

namespace RadarTypeLiquidLevelGauge.ViewModels
{
    /// <summary>
    /// ViewModelの基底クラス
    /// </summary>
    public class BaseViewModel : ViewModel
    {
        /// <summary>
        /// タスク終了にかかる待機時間：１分
        /// </summary>
        private static readonly TimeSpan TaskEndWaitTime = TimeSpan.FromSeconds(60);

        /// <summary>
        /// 非同期操作の管理用
        /// </summary>
        protected readonly TaskManager TaskManager = new TaskManager();

        /// <summary>
        /// キャンセルトークン
        /// </summary>
        protected readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// メッセージ表示前の活性化済みのウィンドウ
        /// </summary>
        [SuppressMessage("ReSharper", "NotAccessedField.Local")]
        private Window? _window = null;


        /// <summary>
        /// Dispose済みか
        /// </summary>
        public bool IsDisposed { get; private set; } = false;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public virtual void InitializeAsync()
        {
        }

        /// <summary>
        /// 後処理
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            DebugLog.PutLog($"Dispose [{GetType().Name}]");

            // Dispose済みの状態にする
            IsDisposed = true;

            // IsDisposed is set before this wait so that code running in those tasks can check it.
            // The wait is capped at TaskEndWaitTime (60000 ms); if tasks are still running after
            // that, an error is logged and disposal continues anyway.
            if (!TaskManager.WaitEndAll((int)TaskEndWaitTime.TotalMilliseconds))
            {
                DebugLog.PutLog("終了しないタスクあり", DebugLog.Division.Error);
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// アクティブなウィンドウを取得して、内部状態を更新する
        /// </summary>
        protected bool UpdateActiveWindow()
        {
            // Application.Current.Windows must be read on the UI thread. SingleOrDefault gives
            // null when no window is active and throws InvalidOperationException if more than one
            // reports IsActive.
            var w = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
            if (w == null)
            {
                DebugLog.PutLog("アクティブなウィンドウが存在しない", DebugLog.Division.Error);
                return false;
            }
            // Only a successful lookup replaces _window; after a failure the previously captured
            // window, if any, is kept.
            _window = w;
            return true;
        }

        /// <summary>
        /// ウィンドウ非表示
        /// </summary>
        protected bool WindowHide()
        {
            // Requires an earlier successful UpdateActiveWindow call; without one this logs an
            // error and returns false without touching any window.
            if(_window == null)
            {
                DebugLog.PutLog("ウィンドウインスタンスが未設定", DebugLog.Division.Error);
                return false;
            }
            // Hide keeps the Window object alive rather than closing it, so WindowShow can display
            // the same instance again.
            _window.Hide();
            return true;
        }

        /// <summary>
        /// ウィンドウ表示
        /// </summary>
        protected bool WindowShow()
        {
            if(_window == null)
            {
                DebugLog.PutLog("ウィンドウインスタンスが未設定", DebugLog.Division.Error);
                return false;
            }
            _window.Show();
            return true;
        }

        #region BackVisibility変更通知プロパティ

        /// <summary>
        /// BackButtonの表示状態
        /// </summary>
        private Visibility _backVisibility;

        /// <summary>
        /// BackButtonの表示状態
        /// </summary>
        public Visibility BackVisibility
        {
            get => _backVisibility;
            set
            {
                // Equal values return early, so no-op assignments raise nothing. The initial value
                // is default(Visibility), which is Visible.
                if (_backVisibility == value)
                    return;

                _backVisibility = value;
                RaisePropertyChanged(nameof(BackVisibility));
            }
        }


        #endregion

        #region BackButtonText 変更通知プロパティ

        private string _backButtonText;

        /// <summary>
        /// 戻るボタン表示文字列
        /// </summary>
        public string BackButtonText
        {
            get => _backButtonText;
            set
            {
                if (_backButtonText == value)
                    return;
                _backButtonText = value;
                // The argument-free call relies on Livet's caller-member-name parameter, so the
                // notified name is BackButtonText.
                RaisePropertyChanged();
            }
        }

        #endregion


        #region BackCommand コマンド

        /// <summary>
        /// 戻るボタンコマンド用
        /// </summary>
        private ViewModelCommand _backCommand;

        /// <summary>
        /// 戻るボタンコマンド
        /// </summary>
        public ViewModelCommand BackCommand => _backCommand ?? (_backCommand = new ViewModelCommand(Back, CanBack));

        /// <summary>
        /// 戻るボタンコマンドの実行可否
        /// </summary>
        /// <returns>実行可否</returns>
        public virtual bool CanBack()
        {
            return true;
        }

        /// <summary>
        /// 戻るボタンコマンドの処理
        /// </summary>
        public virtual void Back()
        {
            // Back closes by default, so overriding Close also changes what Back does unless Back
            // is overridden too.
            Close();
        }
        #endregion

        #region Implements

        /// <summary>
        /// 指定したビューモデルのウィンドウが開いてるか判定する
        /// </summary>
        /// <param name="viewModelType"></param>
        /// <returns></returns>
        protected bool IsOpenedWindow(Type viewModelType)
        {
            // Compares exact runtime types: a window whose DataContext is a subclass of
            // viewModelType does not match, and windows with a null DataContext are skipped.
            return Application.Current.Windows.Cast<Window>()
                .Any(window => window.DataContext?.GetType() == viewModelType);
        }

        /// <summary>
        /// 指定したビューモデルのウィンドウをアクティブにする
        /// </summary>
        /// <param name="viewModelType"></param>
        /// <returns></returns>
        protected bool ActivateWindow(Type viewModelType)
        {
            // With several matching windows, only the first in Application.Current.Windows order
            // is activated; the return value says whether one was found.
            var w = Application.Current.Windows.Cast<Window>().FirstOrDefault(n => n.DataContext?.GetType() == viewModelType);
            w?.Activate();
            return w != null;
        }
        #endregion

        #region WindowTitleText 変更通知プロパティ

        /// <summary>
        /// ウィンドウタイトルバー部分の文字列Binding用
        /// </summary>
        private string _windowTitleText;

        /// <summary>
        /// ウィンドウタイトルバー部分の文字列Binding用
        /// </summary>
        public string WindowTitleText
        {
            get => _windowTitleText;
            set
            {
                if (_windowTitleText == value)
                    return;
                _windowTitleText = value;
                RaisePropertyChanged();
            }
        }
        #endregion
        #region CloseCommand 閉じるボタン用

        /// <summary>
        /// 閉じるボタン用
        /// </summary>
        private ViewModelCommand _closeCommand;

        /// <summary>
        /// 閉じるボタンコマンド
        /// </summary>
        public ViewModelCommand CloseCommand => _closeCommand ?? (_closeCommand = new ViewModelCommand(Close, CanClose));

        /// <summary>
        /// 閉じるボタンコマンドの実行可否
        /// </summary>
        /// <returns>実行可否</returns>
        public virtual bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// 閉じるボタンコマンドの処理
        /// </summary>
        public virtual void Close()
        {
            DebugLog.PutLog($"Close [{GetType().Name}]");

            // BackgroundSettingsViewModel raises the same "CloseCommand" key, so both depend on
            // the view listening for that key.
            Messenger.Raise(new WindowActionMessage(WindowAction.Close, "CloseCommand"));
        }

        #endregion
        #region CanCloseWindow 変更通知プロパティ

        /// <summary>
        /// 画面を閉じられる
        /// </summary>
        private bool _canCloseWindow;

        /// <summary>
        /// 画面を閉じられる
        /// </summary>
        public bool CanCloseWindow
        {
            get => _canCloseWindow;
            set
            {
                if (_canCloseWindow == value)
                    return;
                _canCloseWindow = value;
                RaisePropertyChanged();
            }
        }

        #endregion
        /// <summary>
        /// 画面クローズキャンセル時に保持する値のリセットを行う
        /// </summary>
        public virtual void CloseCanceledCallback()
        {
            // BeginInvoke queues Close on the UI dispatcher instead of calling it inline, so it
            // runs after the current close-cancel handling has returned.
            CanCloseWindow = true;

            // CloseCancelしたときにDataContextにViewModelがセットされてない問題の回避
            DispatcherHelper.UIDispatcher.BeginInvoke(new Action(Close));
        }
    }
}
