// Stand-in for Microcharts (not served): the chart data classes the dashboard fills. Nothing is
// rendered; the host prints each chart's entries.
using System.Collections.Generic;
using SkiaSharp;

namespace Microcharts
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; }
        public SKColor TextColor { get; set; }
    }

    /// <summary>
    /// Holds settings only and draws nothing, unlike Microcharts, whose charts render onto a
    /// SkiaSharp canvas.
    /// </summary>
    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; } = new ChartEntry[0];
        public float? MaxValue { get; set; }
        public float? MinValue { get; set; }
        public bool IsAnimated { get; set; }
        public float LabelTextSize { get; set; }
    }

    public class BarChart : Chart
    {
        public Orientation LabelOrientation { get; set; }
        public Orientation ValueLabelOrientation { get; set; }
        public byte BarAreaAlpha { get; set; }
    }

    public class DonutChart : Chart
    {
        public float HoleRadius { get; set; }
    }
}
