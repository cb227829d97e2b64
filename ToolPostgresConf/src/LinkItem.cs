using System.Management;
using System.Net.Http;
using System.Windows.Forms;
using LiveChartsCore;
using LiveChartsCore.Geo;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using LiveChartsCore.SkiaSharpView.WinForms;
using SkiaSharp;
using ToolPostgresConf;


namespace ToolPostgresConf
{
    internal class LinkItem
    {
        /// <summary>
        /// Title is what a list or combo box shows, through ToString.
        /// </summary>
        public string Title { get; set; }
        public string Url { get; set; }
        public override string ToString() => Title;
    }
}
