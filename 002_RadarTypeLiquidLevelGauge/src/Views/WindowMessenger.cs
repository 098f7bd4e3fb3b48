/*
 * Lets view models drive windows through Livet messages: once a Listen window has loaded, it
 * handles its view model's Messenger, closing itself on a close action and, on a transition
 * message, opening the window picked by the message key, owned by itself and bound to the
 * message's view model. Each handler is removed when its window closes.
 */
using System;
using System.Windows;
using JALDETIX.Win.Common;
using Livet;
using Livet.Messaging;
using Livet.Messaging.Windows;
using RadarTypeLiquidLevelGauge.ViewModels;

namespace RadarTypeLiquidLevelGauge.Views
{
    /// <summary>
    /// ウィンドウとビューモデルをつなぐ。Listen="True"のウィンドウは、ビューモデルのMessengerのメッセージに応え、
    /// BaseViewModelなら表示後にInitializeAsyncを呼び、閉じたらDisposeする。
    /// </summary>
    public static class WindowMessenger
    {
        public static readonly DependencyProperty ListenProperty = DependencyProperty.RegisterAttached(
            "Listen", typeof(bool), typeof(WindowMessenger), new PropertyMetadata(false, OnListenChanged));

        public static bool GetListen(Window window) => (bool)window.GetValue(ListenProperty);

        public static void SetListen(Window window, bool value) => window.SetValue(ListenProperty, value);

        private static void OnListenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (Window)d;
            // The creator sets DataContext after the window is built, so the view model is read once it is loaded.
            window.Loaded += (sender, args) =>
            {
                // Any other DataContext leaves the window unconnected.
                if (!(window.DataContext is ViewModel viewModel))
                {
                    return;
                }

                // Kept in a variable so the same delegate can be removed on close; it is hooked
                // before InitializeAsync starts, so messages raised while that runs, unawaited,
                // already reach this window.
                Action<InteractionMessage> handler = message => OnMessage(window, message);
                viewModel.Messenger.Raised += handler;
                window.Closed += (s, a) =>
                {
                    viewModel.Messenger.Raised -= handler;
                    (viewModel as BaseViewModel)?.Dispose();
                };
                (viewModel as BaseViewModel)?.InitializeAsync();
            };
        }

        private static void OnMessage(Window window, InteractionMessage message)
        {
            // Other message types and window actions are ignored.
            if (message is WindowActionMessage action && action.Action == WindowAction.Close)
            {
                window.Close();
            }
            else if (message is TransitionMessage transition)
            {
                Open(window, transition);
            }
        }

        /// <summary>
        /// メッセージのキーに応じたウィンドウを、メッセージのビューモデルで開く。グラフ以外はダイアログで、閉じるまで戻らない。
        /// </summary>
        private static void Open(Window owner, TransitionMessage transition)
        {
            Window target;
            var isDialog = true;
            // Keys match exactly and case-sensitively; a window type without a case here only
            // produces a log entry.
            switch (transition.MessageKey)
            {
                case "MessageBoxCommand":
                    target = new MessageBoxWindow();
                    break;
                case "ShowDialogBackgroundSettings":
                    target = new BackgroundSettingsWindow();
                    break;
                case "ShowDialogSelectPeriodCommand":
                    target = new SelectPeriodWindow();
                    break;
                case "ShowGraphWindow":
                    target = new GraphWindow();
                    isDialog = false;
                    break;
                default:
                    DebugLog.PutLog($"メッセージキーに対応するウィンドウがない。{transition.MessageKey}", DebugLog.Division.Error);
                    return;
            }

            // An owned window stays above its owner and is closed together with it.
            target.Owner = owner;
            // Set before showing, so a child that listens finds this view model when its own
            // Loaded fires.
            target.DataContext = transition.TransitionViewModel;
            if (isDialog)
            {
                target.ShowDialog();
            }
            else
            {
                // Show returns at once, and each such message opens another graph window.
                target.Show();
            }
        }
    }
}
