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
    public static class Flags
    {
        /// <summary>
        /// Starts false when the process starts; this code never sets it to true.
        /// </summary>
        public static bool EsteConectat = false;
    }
}
