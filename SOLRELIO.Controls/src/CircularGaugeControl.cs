using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A round dial: a scale of 270 degrees from MinValue to MaxValue, a needle at CurrentValue
    /// and the value as text. The needle takes OptimalRangeColor inside the scale and
    /// BelowOptimalRangeColor / AboveOptimalRangeColor outside it. A new MinValue and MaxValue
    /// are drawn once SetGuageScale is called with _CanApplyScale set.
    /// </summary>
    public class CircularGaugeControl : FrameworkElement
    {
        private const double StartAngle = 135;
        private const double SweepAngle = 270;
        private const int MajorTicks = 10;
        private const int DefaultPrecision = 1;

        /// <summary>Set before SetGuageScale to have the scale rebuilt from MinValue and MaxValue.</summary>
        public bool _CanApplyScale;

        /// <summary>When set, the scale labels have _ScalePrecision decimals.</summary>
        public bool _IsDynamicPrecision;

        public int _ScalePrecision;

        private double _CurrentValue = double.NaN;
        private double _ScaleMin;
        private double _ScaleMax = 100;
        private Color _OptimalRangeColor = Colors.Black;
        private Color _BelowOptimalRangeColor = Colors.Black;
        private Color _AboveOptimalRangeColor = Colors.Black;
        private Color _DialTextColor = Colors.Black;
        private bool _IsWaitingForCallback;

        public CircularGaugeControl()
        {
            MaxValue = 100;
        }

        /// <summary>The value the needle shows; NaN shows no needle.</summary>
        public double CurrentValue
        {
            get { return _CurrentValue; }
            set
            {
                _CurrentValue = value;
                InvalidateVisual();
            }
        }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        /// <summary>True when the limits are fixed by the definition rather than read from the device.</summary>
        public bool IsFixedLimit { get; set; }

        /// <summary>While true a read is pending and no needle is drawn.</summary>
        public bool IsWaitingForCallback
        {
            get { return _IsWaitingForCallback; }
            set
            {
                _IsWaitingForCallback = value;
                InvalidateVisual();
            }
        }

        public Color OptimalRangeColor
        {
            get { return _OptimalRangeColor; }
            set { _OptimalRangeColor = value; InvalidateVisual(); }
        }

        public Color BelowOptimalRangeColor
        {
            get { return _BelowOptimalRangeColor; }
            set { _BelowOptimalRangeColor = value; InvalidateVisual(); }
        }

        public Color AboveOptimalRangeColor
        {
            get { return _AboveOptimalRangeColor; }
            set { _AboveOptimalRangeColor = value; InvalidateVisual(); }
        }

        public Color DialTextColor
        {
            get { return _DialTextColor; }
            set { _DialTextColor = value; InvalidateVisual(); }
        }

        /// <summary>The lower end of the drawn scale.</summary>
        protected double ScaleMin
        {
            get { return _ScaleMin; }
        }

        /// <summary>The upper end of the drawn scale.</summary>
        protected double ScaleMax
        {
            get { return _ScaleMax; }
        }

        /// <summary>Rebuilds the scale from MinValue and MaxValue when _CanApplyScale is set, then clears it.</summary>
        public void SetGuageScale()
        {
            if (!_CanApplyScale)
                return;
            _CanApplyScale = false;
            if (MaxValue > MinValue)
            {
                _ScaleMin = MinValue;
                _ScaleMax = MaxValue;
            }
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double size = Math.Min(double.IsInfinity(availableSize.Width) ? 200 : availableSize.Width,
                                   double.IsInfinity(availableSize.Height) ? 200 : availableSize.Height);
            return new Size(size, size);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double radius = Math.Min(ActualWidth, ActualHeight) / 2 - 4;
            if (radius <= 10)
                return;
            Point center = new Point(ActualWidth / 2, ActualHeight / 2);

            drawingContext.DrawEllipse(Brushes.WhiteSmoke, new Pen(Brushes.Gray, 2), center, radius, radius);
            DrawBands(drawingContext, center, radius * 0.9);
            DrawScale(drawingContext, center, radius * 0.9);

            string text = "---";
            Color needleColor = DialTextColor;
            if (!IsWaitingForCallback && !double.IsNaN(CurrentValue))
            {
                needleColor = CurrentValue < _ScaleMin ? BelowOptimalRangeColor : CurrentValue > _ScaleMax ? AboveOptimalRangeColor : OptimalRangeColor;
                Point tip = PointAt(center, radius * 0.8, AngleOf(CurrentValue));
                drawingContext.DrawLine(new Pen(new SolidColorBrush(needleColor), 3), center, tip);
                text = FormatValue(CurrentValue);
            }
            drawingContext.DrawEllipse(Brushes.DimGray, null, center, 5, 5);

            // The value sits on a plate of the needle's colour, in the dial text colour.
            FormattedText valueText = CreateText(text, radius / 6, DialTextColor);
            Rect plate = new Rect(center.X - valueText.Width / 2 - 4, center.Y + radius * 0.45, valueText.Width + 8, valueText.Height);
            if (needleColor != DialTextColor)
                drawingContext.DrawRectangle(new SolidColorBrush(needleColor), null, plate);
            drawingContext.DrawText(valueText, new Point(plate.X + 4, plate.Y));
        }

        /// <summary>Draws the coloured bands of the scale; the plain dial has one band over the whole scale.</summary>
        protected virtual void DrawBands(DrawingContext drawingContext, Point center, double radius)
        {
            DrawBand(drawingContext, center, radius, _ScaleMin, _ScaleMax, OptimalRangeColor);
        }

        /// <summary>Draws the arc of the scale between two values.</summary>
        protected void DrawBand(DrawingContext drawingContext, Point center, double radius, double from, double to, Color color)
        {
            double start = AngleOf(from);
            double end = AngleOf(to);
            if (end <= start)
                return;
            StreamGeometry arc = new StreamGeometry();
            using (StreamGeometryContext context = arc.Open())
            {
                context.BeginFigure(PointAt(center, radius, start), false, false);
                context.ArcTo(PointAt(center, radius, end), new Size(radius, radius), 0, end - start > 180, SweepDirection.Clockwise, true, false);
            }
            drawingContext.DrawGeometry(null, new Pen(new SolidColorBrush(color), 6), arc);
        }

        /// <summary>The text of the needle's value.</summary>
        protected virtual string FormatValue(double value)
        {
            return value.ToString("F" + (_IsDynamicPrecision ? _ScalePrecision : DefaultPrecision), CultureInfo.CurrentCulture);
        }

        private void DrawScale(DrawingContext drawingContext, Point center, double radius)
        {
            Pen tickPen = new Pen(Brushes.Black, 1);
            string format = "F" + (_IsDynamicPrecision ? _ScalePrecision : DefaultPrecision);
            for (int tick = 0; tick <= MajorTicks; tick++)
            {
                double value = _ScaleMin + (_ScaleMax - _ScaleMin) * tick / MajorTicks;
                double angle = AngleOf(value);
                drawingContext.DrawLine(tickPen, PointAt(center, radius - 8, angle), PointAt(center, radius, angle));
                FormattedText label = CreateText(value.ToString(format, CultureInfo.CurrentCulture), radius / 10, Colors.Black);
                Point position = PointAt(center, radius - 20, angle);
                drawingContext.DrawText(label, new Point(position.X - label.Width / 2, position.Y - label.Height / 2));
            }
        }

        /// <summary>The angle of a value on the scale, clamped to its ends.</summary>
        protected double AngleOf(double value)
        {
            double range = _ScaleMax - _ScaleMin;
            double fraction = range <= 0 ? 0 : (value - _ScaleMin) / range;
            return StartAngle + SweepAngle * Math.Max(0, Math.Min(1, fraction));
        }

        private static Point PointAt(Point center, double radius, double angle)
        {
            double radians = angle * Math.PI / 180;
            return new Point(center.X + radius * Math.Cos(radians), center.Y + radius * Math.Sin(radians));
        }

        private FormattedText CreateText(string text, double size, Color color)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"),
                Math.Max(8, size), new SolidColorBrush(color), VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
