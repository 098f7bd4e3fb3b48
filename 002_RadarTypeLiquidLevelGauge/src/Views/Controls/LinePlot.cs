/*
 * Draws a line chart of integer values against times inside fixed margins: seven Y ticks from
 * MinimumY, five dated X ticks from the earliest to the latest time, both axis labels and a blue
 * polyline clipped to the area. A new PlotData object or a resize redraws; editing the arrays of
 * the same object does not.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace RadarTypeLiquidLevelGauge.Views.Controls
{
    /// <summary>
    /// PlotDataのYValuesをXValues（日時）に対して折れ線で描くグラフ。PlotDataがnullなら軸だけを描く。
    /// </summary>
    public class LinePlot : FrameworkElement
    {
        private const double LeftMargin = 60;
        private const double RightMargin = 20;
        private const double TopMargin = 10;
        private const double BottomMargin = 50;
        /// <summary>
        /// The loops run from 0 through these counts, so Y gets 7 ticks and X gets 5.
        /// </summary>
        private const int YDivisions = 6;
        private const int XDivisions = 4;

        public static readonly DependencyProperty PlotDataProperty = DependencyProperty.Register(
            nameof(PlotData), typeof(PlotData), typeof(LinePlot), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public PlotData PlotData
        {
            get => (PlotData)GetValue(PlotDataProperty);
            set => SetValue(PlotDataProperty, value);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Margins are taken off the actual size and clamped at 0, so a control under 80 by 60
            // gets an empty area, not a negative size that Rect would reject.
            var area = new Rect(LeftMargin, TopMargin,
                Math.Max(0, ActualWidth - LeftMargin - RightMargin), Math.Max(0, ActualHeight - TopMargin - BottomMargin));
            var axisPen = new Pen(Brushes.Gray, 1);
            dc.DrawRectangle(Brushes.White, axisPen, area);

            var data = PlotData;
            if (data?.XValues == null || data.YValues == null || data.XValues.Length == 0)
            {
                return;
            }

            // Y軸：MinimumYからMaximumYまで
            double yRange = Math.Max(1, data.MaximumY - data.MinimumY);
            // yRange is at least 1 so equal limits cannot divide by zero. Example: limits 0 to
            // 100, height 300, bottom 310: value 25 maps to 310 - 0.25 * 300 = 235.
            Func<double, double> toY = value => area.Bottom - (value - data.MinimumY) / yRange * area.Height;
            for (int i = 0; i <= YDivisions; i++)
            {
                // With limits 0 to 100 the labels round to 0, 17, 33, 50, 67, 83, 100.
                double value = data.MinimumY + yRange * i / YDivisions;
                double y = toY(value);
                dc.DrawLine(axisPen, new Point(area.Left - 4, y), new Point(area.Left, y));
                DrawText(dc, value.ToString("0"), new Point(area.Left - 6, y), 1, 0.5);
            }

            // X軸：最初から最後の日時まで
            DateTime first = data.XValues.Min();
            // At least 1 second so a single time cannot divide by zero. Example: 00:00 to 12:00 is
            // 43200 s, so 03:00 on a 400-wide area lands 100 right of Left.
            double xRange = Math.Max(1, (data.XValues.Max() - first).TotalSeconds);
            Func<DateTime, double> toX = time => area.Left + (time - first).TotalSeconds / xRange * area.Width;
            for (int i = 0; i <= XDivisions; i++)
            {
                // The '/' in the format prints the current culture's date separator.
                var time = first.AddSeconds(xRange * i / XDivisions);
                double x = toX(time);
                dc.DrawLine(axisPen, new Point(x, area.Bottom), new Point(x, area.Bottom + 4));
                DrawText(dc, time.ToString("MM/dd HH:mm"), new Point(x, area.Bottom + 6), 0.5, 0);
            }

            DrawText(dc, data.XLabel, new Point(area.Left + area.Width / 2, area.Bottom + 28), 0.5, 0);
            // Rotates around the label's anchor so the Y label reads bottom to top; Pop ends the
            // rotation before the line is drawn.
            dc.PushTransform(new RotateTransform(-90, 14, area.Top + area.Height / 2));
            DrawText(dc, data.YLabel, new Point(14, area.Top + area.Height / 2), 0.5, 0.5);
            dc.Pop();

            var count = Math.Min(data.XValues.Length, data.YValues.Length);
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                // An open polyline in array order over the pairs present in both arrays, so
                // unsorted times make the line run back to the left.
                context.BeginFigure(new Point(toX(data.XValues[0]), toY(data.YValues[0])), false, false);
                for (int i = 1; i < count; i++)
                {
                    context.LineTo(new Point(toX(data.XValues[i]), toY(data.YValues[i])), true, false);
                }
            }
            dc.PushClip(new RectangleGeometry(area));
            dc.DrawGeometry(null, new Pen(Brushes.RoyalBlue, 2), geometry);
            dc.Pop();
        }

        /// <summary>
        /// 文字列を描く。alignX、alignYは位置に合わせる文字列の幅・高さの割合（0=左・上、1=右・下）
        /// </summary>
        private void DrawText(DrawingContext dc, string text, Point point, double alignX, double alignY)
        {
            var formatted = new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 12, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // Example: a 30-wide label at x 54 with alignX 1 starts at 24.
            dc.DrawText(formatted, new Point(point.X - formatted.Width * alignX, point.Y - formatted.Height * alignY));
        }
    }
}
