/*
 * Backs one drum button and forwards each user action to a delegate supplied at construction.
 * Clicking passes the ChildUnit to the click delegate, a settings button awaits the
 * background-settings delegate, and the digital-output On and Off buttons pass the unit id with
 * true or false. The editable id, comment, second comment and visibility fields hand each new
 * value to an async callback. These values are cached in fields copied from ChildUnit.Setting; the
 * setters update the cache and start the callback without awaiting it. Each command's enablement
 * can be narrowed by an optional Can...Delegate.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Livet;
using Livet.Commands;
using RadarTypeLiquidLevelGauge.Configurations;
using RadarTypeLiquidLevelGauge.Models.ChildUnit;

namespace RadarTypeLiquidLevelGauge.ViewModels
{
    /// <summary>
    /// ドラムボタン用ViewModel
    /// </summary>
    public class DrumButtonViewModel : ViewModel
    {
        #region Implements

        /// <summary>
        /// 空コンストラクタ
        /// </summary>
        public DrumButtonViewModel()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DrumButtonViewModel(
            ChildUnit childUnit,
            Action<string, bool> digitalOutput,
            Action<ChildUnit> showGraphWindow,
            Func<ChildUnit, Task> showBackgroundSettingsAsync,
            Func<ChildUnit, string, Task<bool>> editChildUnitIdAsync,
            Func<ChildUnit, string, Task<bool>> editChildCommentAsync,
            Func<ChildUnit, string, Task<bool>> editChildComment2Async,
            Func<bool> isPairedButMeasurementNotStarted,
            Func<ChildUnit, bool, Task<bool>> setChildVisibleAsync
        )
        {
            // No delegate is null-checked; the setters and commands below invoke them directly.
            ChildUnit = childUnit;
            DigitalOutputDelegate = digitalOutput;
            ClickDelegate = showGraphWindow;
            ShowBackgroundSettingsAsync = showBackgroundSettingsAsync;
            EditChildUnitIdAsync = editChildUnitIdAsync;
            EditChildCommentAsync = editChildCommentAsync;
            EditChildComment2Async = editChildComment2Async;
            IsPairedButMeasurementNotStarted = isPairedButMeasurementNotStarted;
            SetChildVisibleAsync = setChildVisibleAsync;

            // The four editable values are copied once here. Their getters return these cached
            // copies, so later changes to ChildUnit.Setting don't appear through these properties.
            _editingChildId = ChildUnit.Setting.UnitId;
            _editingChildComment = ChildUnit.Setting.Comment;
            _visibleChild = ChildUnit.Setting.Visible;
            _editingChildComment2 = ChildUnit.Setting.Comment2;
        }
        #endregion

        #region Binding Properties

        #region ChildIdText 変更通知プロパティ

        private string _editingChildId;

        /// <summary>
        /// 子機番号テキストボックスBinding用
        /// </summary>
        public string ChildIdText
        {
            get => _editingChildId;
            set
            {
                // Returns early when the text is unchanged, so writing back the same text doesn't
                // call the edit delegate again.
                if (_editingChildId == value) 
                    return;

                _editingChildId = value;
                // The returned Task<bool> is discarded: the cache already holds the new id
                // whatever the callback reports, and no PropertyChanged is raised here.
                EditChildUnitIdAsync(ChildUnit, value);
            }
        }
        #endregion

        private Func<ChildUnit, string, Task<bool>> EditChildUnitIdAsync { get; }

        #region ChildCommentText 変更通知プロパティ

        private string _editingChildComment;

        /// <summary>
        /// 子機コメント用テキストボックスBinding用
        /// </summary>
        public string ChildCommentText
        {
            get => _editingChildComment;
            set
            {
                if (_editingChildComment == value)
                    return;

                _editingChildComment = value;
                // The cache is written first, then the callback is started, so a read of
                // ChildCommentText made during the callback already sees the new comment.
                EditChildCommentAsync(ChildUnit, value);
            }
        }
        #endregion
        private Func<ChildUnit, string, Task<bool>> EditChildCommentAsync { get; }

        #region ChildComment2Text 変更通知プロパティ
        private string _editingChildComment2;

        /// <summary>
        /// 子機コメント2用テキストボックスBinding用
        /// </summary>
        public string ChildComment2Text
        {
            get => _editingChildComment2;
            set
            {
                if (_editingChildComment2 == value)
                    return;

                _editingChildComment2 = value;
                // Same fire-and-forget pattern for the second comment; its result is ignored as
                // well.
                EditChildComment2Async(ChildUnit, value);
            }
        }
        #endregion
        /// <summary>
        /// 子機コメント2の編集処理
        /// </summary>
        private Func<ChildUnit, string, Task<bool>> EditChildComment2Async { get; }

        #region VisibleChild 変更通知プロパティ
        private bool _visibleChild;

        /// <summary>
        /// 子機表示Binding用
        /// </summary>
        public bool VisibleChild
        {
            get => _visibleChild;
            set
            {
                if (_visibleChild == value)
                    return;

                _visibleChild = value;
                // For example, unticking passes false to SetChildVisibleAsync; _visibleChild is
                // already false whatever the callback returns.
                SetChildVisibleAsync(ChildUnit, value);
            }
        }
        #endregion

        private Func<ChildUnit, bool, Task<bool>> SetChildVisibleAsync { get; }


        /// <summary>
        /// 通信失敗回数テキストボックスの表示有無
        /// </summary>
        public Visibility CommunicationFailedCountVisibility
        {
            get
            {
                // Read from InitialSystemSetting on every get, but no change notification is
                // raised for it here. A false setting collapses the field; any other value shows
                // it.
                if (InitialSystemSetting.System.CommunicationFailedCountVisible == false)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }


        /// <summary>
        /// 子機識別番号の表示有無
        /// </summary>
        public Visibility ChildUnitIdVisibility
        {
            get
            {
                // The predicate is called on every read, so its current answer only reaches the
                // view when RaisePropertyChanged below announces this property.
                if (IsPairedButMeasurementNotStarted() == true)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Implicitly private; it is called on every read of ChildUnitIdVisibility.
        /// </summary>
        Func<bool> IsPairedButMeasurementNotStarted { get; }

        /// <summary>
        /// 真空オンボタンの表示有無
        /// </summary>
        public Visibility DigitalOutputVisibility
        {
            get
            {
                if (InitialSystemSetting.System.DigitalOutputVisible == false)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }


        /// <summary>
        /// 約1秒ごとに発火するタイマーイベント内でupdateElapsedTimeを呼ぶと画面が揺れるので、Bindingで画面の表示/非表示を制御する
        /// </summary>
        public void RaisePropertyChanged()
        {
            // Refreshes only these two properties. VisibleChild re-reports the cached
            // _visibleChild, not ChildUnit.Setting.Visible. Inside this class, a bare
            // RaisePropertyChanged() call resolves to this method rather than the base overload
            // with an optional name.
            RaisePropertyChanged(nameof(ChildUnitIdVisibility));
            RaisePropertyChanged(nameof(VisibleChild));
        }


        #region ChildUnit

        /// <summary>
        /// ドラムボタンで使用するデータ
        /// </summary>
        public ChildUnit ChildUnit { get; }

        #endregion

        #endregion

        #region Commands
        #region ClickCommand コマンド

        /// <summary>
        /// ドラムボタンクリック用
        /// </summary>
        private ViewModelCommand _clickCommand;

        /// <summary>
        /// ドラムボタンコマンド
        /// </summary>
        public ViewModelCommand ClickCommand => _clickCommand ?? (_clickCommand = new ViewModelCommand(Click, CanClick));

        /// <summary>
        /// ドラムボタンコマンドのデリゲート
        /// </summary>
        public Func<bool>? CanClickDelegate { get; set; }

        /// <summary>
        /// ドラムボタンコマンドの実行可否
        /// </summary>
        /// <returns>実行可否</returns>
        private bool CanClick()
        {
            // A null delegate means the command is always enabled; the delegate is re-evaluated
            // only when CanExecute is queried.
            return CanClickDelegate == null || CanClickDelegate();
        }

        /// <summary>
        /// ドラムボタンコマンドの処理
        /// </summary>
        private Action<ChildUnit> ClickDelegate { get; }

        private void Click()
        {
            // Passes the whole ChildUnit, unlike the digital-output commands, which pass only its
            // UnitId.
            ClickDelegate(ChildUnit);
        }

        #endregion
        #region BackgroundSettingsCommand コマンド

        /// <summary>
        /// 背景色設定を開くボタン用
        /// </summary>
        private ViewModelCommand _backgroundSettingsCommand;

        /// <summary>
        /// 背景色設定を開くボタンコマンド
        /// </summary>
        public ViewModelCommand BackgroundSettingsCommand => _backgroundSettingsCommand ?? (_backgroundSettingsCommand = new ViewModelCommand(BackgroundSettingsAsync, CanBackgroundSettings));

        /// <summary>
        /// 背景色設定を開くボタンコマンドのデリゲート
        /// </summary>
        public Func<bool>? CanBackgroundSettingsDelegate { get; set; }

        /// <summary>
        /// 背景色設定を開くボタンコマンドの実行可否
        /// </summary>
        /// <returns>実行可否</returns>
        private bool CanBackgroundSettings()
        {
            // Same null-means-enabled rule as CanClick, with a separate delegate so the two
            // buttons can be gated independently.
            return CanBackgroundSettingsDelegate == null || CanBackgroundSettingsDelegate();
        }

        /// <summary>
        /// 背景色設定を開くボタンコマンドの処理
        /// </summary>
        private Func<ChildUnit, Task> ShowBackgroundSettingsAsync { get; }

        private async void BackgroundSettingsAsync()
        {
            // async void because ViewModelCommand takes an Action; the command returns at the
            // first await, while the delegate's task carries on.
            await ShowBackgroundSettingsAsync(ChildUnit);
        }


        #endregion


        #region DigitalOutputOnCommand  真空On

        /// <summary>
        /// 真空Onボタン用
        /// </summary>
        private ViewModelCommand _digitalOutputOnCommand;
        /// <summary>
        /// 真空オンボタンコマンド
        /// </summary>
        public ViewModelCommand DigitalOutputOnCommand => _digitalOutputOnCommand ?? (_digitalOutputOnCommand = new ViewModelCommand(DigitalOutputOn, CanDigitalOutputOn));

        /// <summary>
        /// 真空オンボタンコマンドのデリゲート
        /// </summary>
        public Func<bool>? CanDigitalOutputOnDelegate { get; set; }

        /// <summary>
        /// 真空オンボタンコマンドの実行可否
        /// </summary>
        /// <returns>実行可否</returns>
        private bool CanDigitalOutputOn()
        {
            // Gated by its own delegate, separate from the Off command's.
            return CanDigitalOutputOnDelegate == null || CanDigitalOutputOnDelegate();
        }

        /// <summary>
        /// 真空オンボタンコマンドの処理
        /// </summary>
        private Action<string, bool> DigitalOutputDelegate { get; }

        private void DigitalOutputOn()
        {
            // UnitId is read from ChildUnit.Setting at click time, not from the _editingChildId
            // cache.
            DigitalOutputDelegate(ChildUnit.Setting.UnitId, true);
        }

        #endregion

        #region DigitalOutputOffCommand  真空Off

        /// <summary>
        /// 真空Offボタン用
        /// </summary>
        private ViewModelCommand _digitalOutputOffCommand;
        /// <summary>
        /// 真空オフボタンコマンド
        /// </summary>
        public ViewModelCommand DigitalOutputOffCommand => _digitalOutputOffCommand ?? (_digitalOutputOffCommand = new ViewModelCommand(DigitalOutputOff, CanDigitalOutputOff));

        /// <summary>
        /// 真空オフボタンコマンドのデリゲート
        /// </summary>
        public Func<bool>? CanDigitalOutputOffDelegate { get; set; }

        /// <summary>
        /// 真空オフボタンコマンドの実行可否
        /// </summary>
        /// <returns>実行可否</returns>
        private bool CanDigitalOutputOff()
        {
            return CanDigitalOutputOffDelegate == null || CanDigitalOutputOffDelegate();
        }

        private void DigitalOutputOff()
        {
            // Uses the same delegate as the On command, with false; separate Can methods let On
            // and Off be enabled independently.
            DigitalOutputDelegate(ChildUnit.Setting.UnitId, false);
        }
        #endregion
        #endregion
    }
}
