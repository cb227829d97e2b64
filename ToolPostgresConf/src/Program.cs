using System;
using System.Management;
using System.Net.Http;
using System.Windows.Forms;
using LiveChartsCore;
using LiveChartsCore.Geo;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using LiveChartsCore.SkiaSharpView.WinForms;
using Npgsql;
using NpgsqlTypes;
using PgCompactTable;
using SkiaSharp;
using ToolPostgresConf;


namespace ToolPostgresConf
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            // Visual styles must be set before any form is created, so this comes first.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main form closes, which ends the application.
            Application.Run(new FormPrincipala());
        }
    }
}
