/*
 * Code-behind of the message box dialog; it only loads its XAML.
 */
using System.Windows;

namespace RadarTypeLiquidLevelGauge.Views
{
    public partial class MessageBoxWindow : Window
    {
        public MessageBoxWindow()
        {
            InitializeComponent();
        }
    }
}
