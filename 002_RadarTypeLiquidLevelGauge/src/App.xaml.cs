/*
 * Starts the program: it sets up the debug log from the configured directory, keep days and level,
 * writes the configuration text to that log, stores the UI dispatcher for Livet, then shows the
 * main window bound to a new MainWindowViewModel.
 */
using System.Windows;
using JALDETIX.Win.Common;
using Livet;
using RadarTypeLiquidLevelGauge.Configurations;
using RadarTypeLiquidLevelGauge.ViewModels;
using RadarTypeLiquidLevelGauge.Views;

namespace RadarTypeLiquidLevelGauge
{
    /// <summary>
    /// アプリケーションの開始
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            DebugLog.Initialize(ApplicationConfiguration.DebugLogDirectory, "RadarTypeLiquidLevelGauge.log",
                ApplicationConfiguration.DebugLog.KeepDays, ApplicationConfiguration.DebugLog.OutputLevel);
            DebugLog.PutLog(ApplicationConfiguration.ToConfigurationString());

            DispatcherHelper.UIDispatcher = Dispatcher;

            var window = new MainWindow { DataContext = new MainWindowViewModel() };
            MainWindow = window;
            window.Show();
        }
    }
}
