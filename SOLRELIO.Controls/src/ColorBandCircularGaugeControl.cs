using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// A round dial whose scale shows colour bands: outside the limits (external colours), the low
    /// band, the optimal band and the high band. The value text follows Formatter (a .NET format
    /// string) when one is set.
    /// </summary>
    public class ColorBandCircularGaugeControl : CircularGaugeControl
    {
        public double LowOptimalRangeStartValue { get; set; }
        public double LowOptimalRangeEndValue { get; set; }
        public double OptimalRangeStartValue { get; set; }
        public double OptimalRangeEndValue { get; set; }
        public double HighOptimalRangeStartValue { get; set; }
        public double HighOptimalRangeEndValue { get; set; }

        public Color BelowExternalOptimalRangeColor { get; set; }
        public Color LowOptimalRangeColor { get; set; }
        public Color OptimalExternalRangeColor { get; set; }
        public Color HighOptimalRangeColor { get; set; }
        public Color AboveExternalOptimalRangeColor { get; set; }
        public Color HighLimitRangeColor { get; set; }

        /// <summary>The format string of the value text.</summary>
        public string Formatter { get; set; }

        /// <summary>
        /// From the scale's start: up to the low band (BelowExternal), the low band (LowOptimal),
        /// up to the optimal band (OptimalExternal), the optimal band, up to the high band
        /// (HighOptimal), the high band (AboveExternal), above it (HighLimit).
        /// </summary>
        protected override void DrawBands(DrawingContext drawingContext, Point center, double radius)
        {
            DrawBand(drawingContext, center, radius, ScaleMin, LowOptimalRangeStartValue, BelowExternalOptimalRangeColor);
            DrawBand(drawingContext, center, radius, LowOptimalRangeStartValue, LowOptimalRangeEndValue, LowOptimalRangeColor);
            DrawBand(drawingContext, center, radius, LowOptimalRangeEndValue, OptimalRangeStartValue, OptimalExternalRangeColor);
            DrawBand(drawingContext, center, radius, OptimalRangeStartValue, OptimalRangeEndValue, OptimalRangeColor);
            DrawBand(drawingContext, center, radius, OptimalRangeEndValue, HighOptimalRangeStartValue, HighOptimalRangeColor);
            DrawBand(drawingContext, center, radius, HighOptimalRangeStartValue, HighOptimalRangeEndValue, AboveExternalOptimalRangeColor);
            DrawBand(drawingContext, center, radius, HighOptimalRangeEndValue, ScaleMax, HighLimitRangeColor);
        }

        protected override string FormatValue(double value)
        {
            if (string.IsNullOrEmpty(Formatter))
                return base.FormatValue(value);
            try
            {
                return value.ToString(Formatter, CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                return base.FormatValue(value);
            }
        }
    }
}
