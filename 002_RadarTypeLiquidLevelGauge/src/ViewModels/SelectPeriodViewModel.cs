/*
 * Drives a dialog for choosing a from/to date range. ShowDialog opens it through the
 * ShowDialogSelectPeriodCommand transition and, after Raise returns, reports whether OK was
 * pressed together with the current dates. Ok and Cancel each set the _applied flag before raising
 * the CloseCommand window message.
 */
using System;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using Livet.Messaging.Windows;

namespace RadarTypeLiquidLevelGauge.ViewModels
{
    public class SelectPeriodViewModel : ViewModel
    {
        private DateTime? _fromDate;
        public DateTime? FromDate
        {
            get { return _fromDate; }
            set
            {
                // Equal values return early, so no change notification or CanExecute refresh is
                // raised for them.
                if (_fromDate == value)
                    return;

                _fromDate = value;
                RaisePropertyChanged(nameof(FromDate));
                // Reading OkCommand here creates the command lazily, even during the constructor;
                // CanOk always returns true, so the refresh never disables OK.
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        private DateTime? _toDate;
        public DateTime? ToDate
        {
            get { return _toDate; }
            set
            {
                if (_toDate == value)
                    return;

                _toDate = value;
                RaisePropertyChanged(nameof(ToDate));
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Stays false unless Ok runs; closing the window without either button leaves it false.
        /// </summary>
        private bool _applied = false;

        private ViewModelCommand _okCommand;
        public ViewModelCommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new ViewModelCommand(Ok, CanOk)); }
        }
        public bool CanOk()
        {
            return true;
        }
        public void Ok()
        {
            // The flag is set before closing so ShowDialog sees it once Raise returns.
            _applied = true;
            Messenger.Raise(new WindowActionMessage(WindowAction.Close, "CloseCommand"));

            JALDETIX.Win.Common.DebugLog.PutLog("OKボタン押下", JALDETIX.Win.Common.DebugLog.Division.Debug);
        }

        private ViewModelCommand _cancelCommand;
        public ViewModelCommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new ViewModelCommand(Cancel, CanCancel)); }
        }
        public bool CanCancel()
        {
            return true;
        }
        public void Cancel()
        {
            _applied = false;
            Messenger.Raise(new WindowActionMessage(WindowAction.Close, "CloseCommand"));
            JALDETIX.Win.Common.DebugLog.PutLog("キャンセルボタン押下", JALDETIX.Win.Common.DebugLog.Division.Debug);
        }

        public SelectPeriodViewModel()
        {

        }

        public SelectPeriodViewModel(DateTime? fromDate, DateTime? toDate)
        {
            FromDate = fromDate;
            ToDate = toDate;
        }

        /// <summary>
        /// The dates are returned even when okPushed is false and reflect any edits made in the
        /// dialog; callers decide by okPushed whether to use them.
        /// </summary>
        public static (bool okPushed, DateTime? fromDate, DateTime? toDate) ShowDialog(ViewModel vm, DateTime? fromDate, DateTime? toDate)
        {
            bool okPushed;
            DateTime? retFromDate;
            DateTime? retToDate;

            // The dialog view model is disposed only after the flag and both dates have been
            // copied out.
            using (var selectPeriodViewModel = new SelectPeriodViewModel(fromDate, toDate))
            {
                vm.Messenger.Raise(new TransitionMessage(selectPeriodViewModel, "ShowDialogSelectPeriodCommand"));
                okPushed = selectPeriodViewModel._applied;
                retFromDate = selectPeriodViewModel.FromDate;
                retToDate = selectPeriodViewModel.ToDate;
            }

            return (okPushed, retFromDate, retToDate);
        }
    }
}
