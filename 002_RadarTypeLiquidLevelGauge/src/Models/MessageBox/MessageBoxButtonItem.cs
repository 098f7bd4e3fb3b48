/*
 * Holds the text, focus flag, optional icon and click action for one message-box button, and
 * exposes values a view can bind to. Null or empty text collapses the button, and a null icon
 * collapses the icon and reports PackIconKind.None. Every value is set once in the constructor, so
 * no change notifications are raised.
 */
using Livet;
using Livet.Commands;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;

namespace RadarTypeLiquidLevelGauge.Models.MessageBox
{
    /// <summary>
    /// メッセージボックスのボタンアイテムのクラス
    /// </summary>
    public class MessageBoxButtonItem : NotificationObject
    {
        /// <summary>
        /// インスタンスを生成
        /// </summary>
        /// <param name="buttonText"></param>
        /// <param name="buttonFocused"></param>
        public MessageBoxButtonItem(string buttonText, bool buttonFocused, PackIconKind? icon, Action buttonExecution)
        {
            ButtonText = buttonText;
            ButtonFocused = buttonFocused;
            _icon = icon;
            _buttonExecution = buttonExecution;
        }

        /// <summary>
        /// ボタンの文字列を取得する
        /// </summary>
        public string ButtonText { get; }

        /// <summary>
        /// ボタンの表示状態
        /// </summary>
        public Visibility ButtonVisibility
            => string.IsNullOrEmpty(ButtonText)
            ? Visibility.Collapsed
            : Visibility.Visible;

        /// <summary>
        /// ボタンにフォーカスするかどうか
        /// </summary>
        public bool ButtonFocused { get; }

        /// <summary>
        /// アイコンを取得
        /// </summary>
        public PackIconKind Icon
            => _icon ?? PackIconKind.None;
        /// <summary>
        /// Null is kept apart from PackIconKind.None so that IconVisibility can tell "no icon" from
        /// an icon of kind None.
        /// </summary>
        private readonly PackIconKind? _icon;

        /// <summary>
        /// アイコンの表示状態
        /// </summary>
        public Visibility IconVisibility
            => _icon == null
            ? Visibility.Collapsed
            : Visibility.Visible;

        /// <summary>
        /// ボタンのコマンド
        /// </summary>
        public ViewModelCommand ButtonCommand
            => _buttonCommand ?? (_buttonCommand = new ViewModelCommand(Button));
        /// <summary>
        /// Created on first read and then reused, so every binding gets the same command instance.
        /// </summary>
        private ViewModelCommand _buttonCommand;
        private readonly Action _buttonExecution;
        /// <summary>
        /// Runs the action given to the constructor each time the command executes; that action
        /// must not be null, or this call throws.
        /// </summary>
        public void Button()
        {
            _buttonExecution();
        }
    }
}
