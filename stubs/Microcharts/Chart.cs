// Stand-in for Microcharts (the fork the app uses): the chart objects the view model fills, summarised as text for the phone's screen.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SkiaSharp;

namespace Microcharts
{
    public enum PointMode { None, Circle, Square }

    public enum LineMode { None, Spline, Straight }

    public class Entry
    {
        public Entry(float value) { Value = value; }

        public float Value { get; }
        public string Label { get; set; }
        public SKColor Color { get; set; }
    }

    public abstract class Chart
    {
        public List<IEnumerable<Entry>> EntriesCollection { get; set; } = new List<IEnumerable<Entry>>();
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public SKTypeface Typeface { get; set; }

        protected virtual string Unit => "";

        // One line for the axis, then one per series: colour, points, first and last labels, first, last, lowest and highest value.
        public override string ToString()
        {
            string F(float v) => v.ToString("0.#", CultureInfo.InvariantCulture);
            var text = new StringBuilder($"{GetType().Name}: {EntriesCollection.Count} series, axis {F(MinValue)}..{F(MaxValue)}{Unit}");
            int n = 0;
            foreach (var series in EntriesCollection)
            {
                var entries = series.ToList();
                text.Append($"\n  #{++n} ");
                if (entries.Count == 0) { text.Append("no points"); continue; }
                var c = entries[0].Color;
                var labels = entries.Where(e => e.Label != null).Select(e => e.Label).ToList();
                text.Append($"#{c.Red:X2}{c.Green:X2}{c.Blue:X2} {entries.Count} points");
                if (labels.Count > 0) text.Append($" {labels[0]}..{labels[labels.Count - 1]}");
                text.Append($": {F(entries[0].Value)} -> {F(entries[entries.Count - 1].Value)}, min {F(entries.Min(e => e.Value))}, max {F(entries.Max(e => e.Value))}{Unit}");
            }
            return text.ToString();
        }
    }

    public class LineChart : Chart
    {
        public PointMode PointMode { get; set; }
        public LineMode LineMode { get; set; }
        public float LineSize { get; set; }
        public byte LineAreaAlpha { get; set; }
        public bool ShowYLabelOnAllRows { get; set; }
        public string YUnitMeasure { get; set; }
        public float YLinesOffset { get; set; }

        protected override string Unit => YUnitMeasure == null ? "" : " " + YUnitMeasure;
    }
}
