/*
 * Builds the view model for a message box, and offers static ShowMessageBox helpers that create
 * one, ask the view to show it through a TransitionMessage with key MessageBoxCommand, and read
 * the result once Raise returns. Each of the three button items carries a callback that records
 * the pressed button in PushButton and then raises a close message, so the choice is stored before
 * the window goes away. The optional inputs are filled in only when their titles are non-empty: a
 * numeric field in input slot 0, a combo box and a set of color choices. Otherwise placeholder
 * items stay in place.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using WpfCommon.Models;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using Livet.Messaging.Windows;
using MaterialDesignThemes.Wpf;
using RadarTypeLiquidLevelGauge.Models.MessageBox;

namespace RadarTypeLiquidLevelGauge.ViewModels
{
    public class MessageBoxViewModel : ViewModel
    {
        /// <summary>
        /// Chooses the message text color through GetMessageForeColor.
        /// </summary>
        public enum Division
        {
            Question,
            Information,
            Warning,
            Error
        }

        /// <summary>
        /// Index into Buttons and InputData; ButtonMaximum is not a button but the slot count, 3.
        /// </summary>
        public enum ButtonNo
        {
            Button1 = 0,
            Button2,
            Button3,
            ButtonMaximum
        }
        /// <summary>
        /// Array length for Buttons and InputData, equal to 3.
        /// </summary>
        private const int InputMaximum = (int)ButtonNo.ButtonMaximum;

        /// <summary>
        /// All four division brushes are black, so every Division gives the same text color.
        /// </summary>
        private static readonly SolidColorBrush MessageForeColorQuestion = Brushes.Black;
        private static readonly SolidColorBrush MessageForeColorInformation = Brushes.Black;
        private static readonly SolidColorBrush MessageForeColorWarning = Brushes.Black;
        private static readonly SolidColorBrush MessageForeColorError = Brushes.Black;

        /// <summary>
        /// Set only by the button callbacks. If the window closes any other way it keeps its
        /// default, Button1 (value 0), so callers cannot tell that case from a press of button 1.
        /// </summary>
        public ButtonNo PushButton { get; private set; }

        public string WindowTitleText { get; }
        public string MessageText { get; }
        public Brush MessageForeColor { get; }

        /// <summary>
        /// Question, Information and Warning map to their own brushes; Error and any other value
        /// fall through to the Error brush.
        /// </summary>
        private static Brush GetMessageForeColor(Division division)
        {
            switch (division)
            {
                case Division.Question:
                    return MessageForeColorQuestion;

                case Division.Information:
                    return MessageForeColorInformation;

                case Division.Warning:
                    return MessageForeColorWarning;

                default:
                    return MessageForeColorError;
            }
        }

        /// <summary>
        /// Three slots; the full constructor fills every slot, but only slot 0 can get a title and
        /// value.
        /// </summary>
        public MessageBoxInputData[] InputData { get; } = new MessageBoxInputData[InputMaximum];

        /// <summary>
        /// Placeholder with no items, replaced by the constructor only when a combo box title is
        /// given.
        /// </summary>
        public MessageBoxComboBoxItem ComboBoxItem { get; } = new MessageBoxComboBoxItem(null, null, null);

        /// <summary>
        /// Empty placeholder, replaced only when a color title is given.
        /// </summary>
        public MessageBoxColorItems ColorItems { get; } = new MessageBoxColorItems("", null);

        public MessageBoxButtonItem[] Buttons { get; } = new MessageBoxButtonItem[InputMaximum];

        /// <summary>
        /// Leaves every Buttons and InputData slot null, since only the full constructor fills
        /// them.
        /// </summary>
        public MessageBoxViewModel()
        {

        }

        /// <summary>
        /// All three buttons are built even when their text is empty or null; defaultButton marks
        /// at most one of them as default, and null marks none.
        /// </summary>
        public MessageBoxViewModel(string windowTitle, string message,
                                   Brush messageForeColor,
                                   string button1Text, PackIconKind? button1Icon,
                                   string button2Text, PackIconKind? button2Icon,
                                   string button3Text, PackIconKind? button3Icon, ButtonNo? defaultButton,
                                   string inputNumeric1Title = null, int? inputNumeric1Value = null,
                                   ComboBoxItemModel<long>[] selectItems = null, string comboBoxTitle = null, long? comboBoxValue = null,
                                   string colorTitle = null, Tuple<string, Brush>[] colorItems = null)
        {
            WindowTitleText = windowTitle;
            MessageText = message;
            MessageForeColor = messageForeColor;

            // Each callback stores its button before raising the close message with key
            // CloseCommand, so PushButton already holds the choice when the caller's Raise
            // returns.
            Buttons[(int)ButtonNo.Button1] = new MessageBoxButtonItem(button1Text, defaultButton == ButtonNo.Button1, button1Icon, () =>
            {
                PushButton = ButtonNo.Button1;
                Messenger.Raise(new WindowActionMessage(WindowAction.Close, "CloseCommand"));
            });

            Buttons[(int)ButtonNo.Button2] = new MessageBoxButtonItem(button2Text, defaultButton == ButtonNo.Button2, button2Icon, () =>
            {
                PushButton = ButtonNo.Button2;
                Messenger.Raise(new WindowActionMessage(WindowAction.Close, "CloseCommand"));
            });

            Buttons[(int)ButtonNo.Button3] = new MessageBoxButtonItem(button3Text, defaultButton == ButtonNo.Button3, button3Icon, () =>
            {
                PushButton = ButtonNo.Button3;
                Messenger.Raise(new WindowActionMessage(WindowAction.Close, "CloseCommand"));
            });

            // Slot 0 carries a numeric input only when inputNumeric1Title is non-empty; every
            // other slot, and slot 0 otherwise, gets an empty MessageBoxInputData so no slot stays
            // null.
            for (int i = 0; i < InputMaximum; ++i)
            {
                if (i == 0 && !string.IsNullOrEmpty(inputNumeric1Title))
                {
                    InputData[i] = new MessageBoxInputData(inputNumeric1Title, inputNumeric1Value);
                }
                else
                {
                    InputData[i] = new MessageBoxInputData();
                }
            }

            if (!string.IsNullOrEmpty(comboBoxTitle))
            {
                ComboBoxItem = new MessageBoxComboBoxItem(selectItems, comboBoxTitle, comboBoxValue);
            }

            if (!string.IsNullOrEmpty(colorTitle))
            {
                // Turns each (text, brush) tuple into a MessageBoxColorItem, passing Item1 and
                // Item2 in that order.
                ColorItems = new MessageBoxColorItems(colorTitle, colorItems.Select(item => new MessageBoxColorItem(item.Item1, item.Item2)).ToArray());
            }
        }

        /// <summary>
        /// Core helper that the one-, two- and numeric-input overloads forward to; the text color
        /// is derived from div, and by default the third button gets empty text.
        /// </summary>
        public static (ButtonNo button, int? inputNumeric1Value) ShowMessageBox(ViewModel vm, string title, string msg, Division div,
                                                                                string btn1, PackIconKind? btnIcon1,
                                                                                string btn2, PackIconKind? btnIcon2 = null, string btn3 = "", PackIconKind? btnIcon3 = null, ButtonNo? defBtn = null,
                                                                                string inputNumeric1Title = null, int? inputNumeric1Value = null)
        {
            ButtonNo retButton;
            int? retInputNumeric1Value = null;
            // The view model is disposed only after the button and input values have been copied
            // into locals.
            using (var msgBox = new MessageBoxViewModel(title, msg, GetMessageForeColor(div), btn1, btnIcon1, btn2, btnIcon2, btn3, btnIcon3, defBtn, inputNumeric1Title, inputNumeric1Value))
            {
                // Results are read right after Raise returns, so this relies on the view showing
                // the dialog modally for the MessageBoxCommand key.
                vm.Messenger.Raise(new TransitionMessage(msgBox, "MessageBoxCommand"));
                retButton = msgBox.PushButton;

                // The numeric input comes back as text and becomes a value only if it parses as an
                // int, e.g. "25" gives 25 while "" or "2.5" gives null.
                if (int.TryParse(msgBox.InputData[0].Numeric.Value, out var value))
                {
                    retInputNumeric1Value = value;
                }
            }

            return (retButton, retInputNumeric1Value);
        }

        /// <summary>
        /// Two-button form: forwards with an empty third button and no numeric input, and returns
        /// only the pressed button.
        /// </summary>
        public static ButtonNo ShowMessageBox(ViewModel vm, string title, string msg, Division div,
                                              string btn1, PackIconKind? btnIcon1,
                                              string btn2, PackIconKind? btnIcon2, ButtonNo? defBtn = null)
        {
            var ret = ShowMessageBox(vm, title, msg, div, btn1, btnIcon1, btn2, btnIcon2, "", null, defBtn);

            return ret.button;
        }

        /// <summary>
        /// One-button form: button 2 text is null and the result is discarded.
        /// </summary>
        public static void ShowMessageBox(ViewModel vm, string title, string msg, Division div,
                                          string btn1, PackIconKind? btnIcon1)
        {
            ShowMessageBox(vm, title, msg, div, btn1, btnIcon1, null, null, "", null, null);
        }

        //数値入力付き
        public static (ButtonNo button, int? inputNumeric1Value) ShowMessageBox(ViewModel vm, string title, string msg, Division div,
                                                string btn1, PackIconKind? btnIcon1,
                                                string btn2, PackIconKind? btnIcon2, ButtonNo? defBtn, string inputNumeric1Title,
                                                int? inputNumeric1Value)
        {
            // Same as the core helper with an empty third button, but the numeric title and value
            // are required here rather than optional.
            var ret = ShowMessageBox(vm, title, msg, div, btn1, btnIcon1, btn2, btnIcon2, "", null, defBtn, inputNumeric1Title, inputNumeric1Value);

            return (ret.button, ret.inputNumeric1Value);
        }

        //コンボボックス付き
        public static (ButtonNo button, int? inputNumeric1Value, long? comboBoxValue) ShowMessageBox(ViewModel vm, string title, string msg, Division div,
                                                                                                     string btn1, PackIconKind? btnIcon1,
                                                                                                     string btn2, PackIconKind? btnIcon2, ButtonNo? defBtn, string inputNumeric1Title,
                                                                                                     int? inputNumeric1Value, ComboBoxItemModel<long>[] selectItems, string comboBoxTitle,
                                                                                                     long? comboBoxValue)
        {
            // Unlike the core helper, this passes null rather than an empty string as the third
            // button text, and also reads SelectedValue from ComboBoxItem; when comboBoxTitle is
            // empty that item is the placeholder built with nulls.
            ButtonNo retButton;
            int? retInputNumeric1Value = null;
            long? retComboBoxValue = null;
            using (var msgBox = new MessageBoxViewModel(title, msg, GetMessageForeColor(div), btn1, btnIcon1, btn2, btnIcon2, null, null, defBtn,
                                                        inputNumeric1Title, inputNumeric1Value, selectItems, comboBoxTitle, comboBoxValue))
            {
                vm.Messenger.Raise(new TransitionMessage(msgBox, "MessageBoxCommand"));
                retButton = msgBox.PushButton;

                // Same parse rule as the core helper: non-integer or empty text yields null.
                if (int.TryParse(msgBox.InputData[0].Numeric.Value, out var value))
                {
                    retInputNumeric1Value = value;
                }

                retComboBoxValue = msgBox.ComboBoxItem.SelectedValue;
            }

            return (retButton, retInputNumeric1Value, retComboBoxValue);
        }
    }
}
