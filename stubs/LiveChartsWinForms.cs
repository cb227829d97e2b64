// Stand-in for the WinForms chart controls of LiveChartsCore.SkiaSharpView.WinForms, which no
// registry here serves. Each control keeps the served in-memory chart (SKCartesianChart,
// SKPieChart) and paints its image at the control's size, so the chart shows on screen and in
// DrawToBitmap. Only the members that PGConf/FormGraficListe.cs uses are here.
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace LiveChartsCore.SkiaSharpView.WinForms
{
    public abstract class SkiaChartControl : Control
    {
        protected SkiaChartControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        internal abstract InMemorySkiaSharpChart Chart { get; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Width <= 0 || Height <= 0) return;
            Chart.Width = Width;
            Chart.Height = Height;
            using var stream = new MemoryStream();
            Chart.SaveImage(stream, SKEncodedImageFormat.Png, 100);
            stream.Position = 0;
            using var image = new Bitmap(stream);
            e.Graphics.DrawImage(image, 0, 0, Width, Height);
        }

        /// <summary>Repaints after a property of the chart changed.</summary>
        protected T Changed<T>(T value)
        {
            Invalidate();
            return value;
        }
    }

    public class CartesianChart : SkiaChartControl
    {
        private readonly SKCartesianChart chart = new();
        internal override InMemorySkiaSharpChart Chart => chart;

        public IEnumerable<ISeries> Series { get => chart.Series; set => chart.Series = Changed(value); }
        public IEnumerable<ICartesianAxis> XAxes { get => chart.XAxes; set => chart.XAxes = Changed(value); }
        public IEnumerable<ICartesianAxis> YAxes { get => chart.YAxes; set => chart.YAxes = Changed(value); }
        public LiveChartsCore.VisualElements.VisualElement? Title { get => chart.Title; set => chart.Title = Changed(value); }
        /// <summary>
        /// These setters don't repaint. The control paints a still image, so it shows no hover
        /// tooltips or animations, unlike the real one.
        /// </summary>
        public TooltipPosition TooltipPosition { get => chart.TooltipPosition; set => chart.TooltipPosition = value; }
        public TimeSpan AnimationsSpeed { get => chart.AnimationsSpeed; set => chart.AnimationsSpeed = value; }
        public Func<float, float>? EasingFunction { get => chart.EasingFunction; set => chart.EasingFunction = value; }
    }

    public class PieChart : SkiaChartControl
    {
        private readonly SKPieChart chart = new();
        internal override InMemorySkiaSharpChart Chart => chart;

        public IEnumerable<ISeries> Series { get => chart.Series; set => chart.Series = Changed(value); }
        public LiveChartsCore.VisualElements.VisualElement? Title { get => chart.Title; set => chart.Title = Changed(value); }
        public TimeSpan AnimationsSpeed { get => chart.AnimationsSpeed; set => chart.AnimationsSpeed = value; }
        public Func<float, float>? EasingFunction { get => chart.EasingFunction; set => chart.EasingFunction = value; }
    }
}
