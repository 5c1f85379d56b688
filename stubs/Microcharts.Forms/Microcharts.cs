// Stand-in for Microcharts and Microcharts.Forms: charts keep their entries; the stand-in phone's screen prints them.
using Microcharts;
using SkiaSharp;
using Telefone;
using Xamarin.Forms;

namespace Microcharts
{
    public class Entry
    {
        public Entry(float value) { Value = value; }

        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; }
    }

    public enum LineMode { None, Spline, Straight }

    public enum PointMode { None, Circle, Square }

    public abstract class Chart
    {
        public IEnumerable<Entry> Entries { get; set; }
        public float LabelTextSize { get; set; }
    }

    public class DonutChart : Chart { }

    public class LineChart : Chart
    {
        public LineMode LineMode { get; set; }
        public PointMode PointMode { get; set; }
    }
}

namespace Microcharts.Forms
{
    /// <summary>
    /// Unlike Microcharts.Forms, which paints the chart on a SkiaSharp canvas, this view draws
    /// nothing, and the screen prints its entries as label=value text instead.
    /// </summary>
    public class ChartView : View, IDescricaoTela
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }

        public string DescricaoTela() => Chart == null ? "grafico: vazio"
            : "grafico " + Chart.GetType().Name + ": " + string.Join(", ", (Chart.Entries ?? []).Select(e => e.Label + "=" + (e.ValueLabel ?? e.Value.ToString())));
    }
}
