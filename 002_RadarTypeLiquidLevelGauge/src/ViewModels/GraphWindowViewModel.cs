/*
 * Shows one child unit's measured remaining rate as a chart over a date range, and refreshes it
 * when the view initializes, every five minutes after that, and after the user picks a period in a
 * dialog. All three triggers go through UpdateGraphAsync. It may move the end date to now, queries
 * the measured item manager for whole days from the start date through the end date, splits the
 * items into time and percentage arrays, and replaces MeasuredPlotData. _isAutoUpdate links the
 * dialog and the refresh: it stays true until the user fixes an end date. The timer is stopped
 * while each refresh runs and is not restarted once the view model is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using JALDETIX.Win.Common;
using Livet.Commands;
using RadarTypeLiquidLevelGauge.Models.ChildUnit;

using Microsoft.Win32;
using RadarTypeLiquidLevelGauge.Models.MeasuredData;
using RadarTypeLiquidLevelGauge.Views.Controls;
using RadarTypeLiquidLevelGauge;



namespace RadarTypeLiquidLevelGauge.ViewModels
{
    /// <summary>
    /// グラフを表示するウィンドウのビューモデル
    /// </summary>
    internal class GraphWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// 測定値のデータを管理するオブジェクト
        /// </summary>
        private readonly MeasuredItemManager _measuredItemManager;

        /// <summary>
        /// データ更新タイマー
        /// </summary>
        private readonly DispatcherTimer _periodicDispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// 自動更新する。true=する
        /// </summary>
        private bool _isAutoUpdate = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="childUnit">表示する子機の情報</param>
        /// <param name="measuredItemManager">測定値のデータを管理するオブジェクト</param>
        public GraphWindowViewModel(ChildUnit childUnit, MeasuredItemManager measuredItemManager)
        {
            // 表示するデータの期間を設定する。最新データが無いかもしれないので、1年前を検索開始にしておく
            ToDateTime = DateTime.Now;
            // ToDateTime is set first because the start is derived from it, so the first query
            // covers the twelve months ending at the moment the window opens.
            FromDateTime = ToDateTime.AddYears(-1);

            ChildUnit = childUnit;
            _measuredItemManager = measuredItemManager;

            // While this is true, each refresh moves the end to the current time, so new
            // measurements appear without reopening the window.
            _isAutoUpdate = true;
        }

        public GraphWindowViewModel()
        {            
        }

        /// <summary>
        /// 子機の情報
        /// </summary>
        public ChildUnit ChildUnit
        {
            get;
            private set;
        }

        /// <summary>
        /// 測定値の検索開始日時
        /// </summary>
        private DateTime _fromDateTime;
        public DateTime FromDateTime
        {
            get => _fromDateTime;

            set
            {
                // The equality guard stops redundant change notifications when the binding or the
                // dialog writes back the same value.
                if (_fromDateTime == value)
                {
                    return;
                }
                _fromDateTime = value;
                RaisePropertyChanged("FromDateTime");
            }
        }

        /// <summary>
        /// 表示する測定値の終了日時
        /// </summary>
        private DateTime _toDateTime;
        public DateTime ToDateTime
        {
            get => _toDateTime;

            set
            {
                if (_toDateTime == value)
                {
                    return;
                }
                _toDateTime = value;
                RaisePropertyChanged("ToDateTime");
            }
        }

        /// <summary>
        /// 期間を選択ボタン押下時のコマンド
        /// </summary>
        private ViewModelCommand _selectPeriodCommand;
        public ViewModelCommand SelectPeriodCommand
        {
            get
            {
                if (_selectPeriodCommand == null)
                {
                    // The command is created once, on first access. CanSelectPeriod always returns
                    // true, so the button is always enabled.
                    _selectPeriodCommand = new ViewModelCommand(SelectPeriodAsync, CanSelectPeriod);
                }
                return _selectPeriodCommand;
            }
        }

        /// <summary>
        /// 渡されたPlotDataのビューモデル
        /// </summary>
        public PlotData MeasuredPlotData
        {
            get;
            private set;
        }

        /// <summary>
        /// 期間を選択ボタンが有効か?
        /// </summary>
        /// <returns></returns>
        public bool CanSelectPeriod()
        {
            return true;
        }

        /// <summary>
        /// 期間を選択ボタン押下
        /// </summary>
        public async void SelectPeriodAsync()
        {
            DebugLog.PutLog("生産日の選択ボタン押下");
            (bool isOk, DateTime? fromDateTime, DateTime? toDateTime) =
                SelectPeriodViewModel.ShowDialog(this, FromDateTime, ToDateTime);
            // Cancelling the dialog leaves the range, the auto-update flag and the chart
            // unchanged.
            if (!isOk)
            {
                return;
            }
            // Auto-update moves only the end, so it stays on only if the dialog left the end open;
            // a chosen end date is kept on later timer ticks.
            _isAutoUpdate = !toDateTime.HasValue;
            // A null start keeps the current FromDateTime.
            if (fromDateTime != null)
            {
                FromDateTime = fromDateTime.Value;
            }
            if (toDateTime != null)
            {
                ToDateTime = toDateTime.Value;
            }
            // The chart is refreshed immediately with the new range instead of waiting for the
            // next timer tick.
            await UpdateGraphAsync();
        }

        /// <summary>
        /// Livetによって所定の操作が行われたのち、ビューが初期化される際にビューから呼ばれる
        /// </summary>
        public override async void InitializeAsync()
        {
            // The first refresh runs before the timer is configured, so data shows as soon as the
            // view opens and the first tick comes five minutes after that refresh.
            await UpdateGraphAsync();

            _periodicDispatcherTimer.Interval = TimeSpan.FromMinutes(5);
            _periodicDispatcherTimer.Tick += PeriodicTimer;
            // The window may have closed during the first refresh.
            if (!IsDisposed)
            {
                _periodicDispatcherTimer.Start();
            }
        }

        /// <summary>
        /// ビューが閉じられたときによばれる
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Stopping here, together with the IsDisposed checks in InitializeAsync and
            // PeriodicTimer, keeps the timer from running once the window is closed.
            _periodicDispatcherTimer.Stop();
            base.Dispose(disposing);
        }

        /// <summary>
        /// 定周期処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void PeriodicTimer(object sender, EventArgs e)
        {
            var timer = (DispatcherTimer) sender;
            // The timer is stopped before the await so a slow refresh cannot overlap another tick;
            // the next five-minute interval starts only after the refresh finishes.
            timer.Stop();

            await UpdateGraphAsync();

            // Dispose stops the timer when the window closes, possibly during the refresh.
            if (!IsDisposed)
            {
                timer.Start();
            }
        }

        /// <summary>
        /// データの表示を更新する
        /// </summary>
        private async Task UpdateGraphAsync()
        {
            // 自動更新の場合は、終了日時を現在日時にする
            if (_isAutoUpdate)
            {
                ToDateTime = DateTime.Now;
            }

            // Only the dates are used. The start becomes midnight of its day, and the end becomes
            // the end day's midnight plus one day minus one second. For example, an end at 14:30
            // queries through 23:59:59 of that same day.
            MeasuredItem[] measuredItems =
                await _measuredItemManager.GetMeasuredItemsAsync(
                    ChildUnit.Setting.UnitId, FromDateTime.Date, ToDateTime.Date.AddDays(1).AddSeconds(-1));
            var (xValues, yValues) = CreateChartData(measuredItems);
            // An empty result sets MeasuredPlotData to null rather than to a plot with no points.
            if (xValues.Length > 0)
            {
                // The Y axis is fixed at 0 to 120 percent whatever the data contains.
                MeasuredPlotData = new PlotData
                {
                    XLabel = "測定日時",
                    YLabel = "残量(%)",
                    MinimumY = 0,
                    MaximumY = 120,
                    XValues = xValues,
                    YValues = yValues
                };
            }
            else
            {
                MeasuredPlotData = null;
            }
            // The auto-property's setter raises nothing, so the change is raised here once, after
            // either branch.
            RaisePropertyChanged("MeasuredPlotData");
        }

        /// <summary>
        /// 測定値のリストからグラフ表示用のデータを作成する
        /// </summary>
        /// <param name="measuredItems">測定値</param>
        /// <returns></returns>
        private (DateTime[] xValues, int[] yValues) CreateChartData(MeasuredItem[] measuredItems)
        {
            // Both lists are filled from the same item on each pass, so index i of both arrays
            // describes one measurement, in the order the manager returned them. Empty input gives
            // two empty arrays.
            var retXValues = new List<DateTime>();
            var retYValues = new List<int>();

            foreach (var measuredItem in measuredItems)
            {
                retXValues.Add(measuredItem.MeasurementDateTime);
                retYValues.Add(measuredItem.RemainingRate);
            }

            return (retXValues.ToArray(), retYValues.ToArray());
        }
    }
}
