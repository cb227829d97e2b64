/*
 * Turns the rows of a DataGridView into four tabbed charts: runs and durations per user, runs and
 * durations per list, each user's share of runs, and runs per calendar day. The constructor builds
 * the controls first. It then reads the grid once into five dictionaries keyed by user, list or
 * day, and finally builds each chart from those dictionaries. Durations are parsed from several
 * text formats into fractional minutes and shown back as "Xh Ym Zs". The export button saves the
 * chart on the selected tab as a PNG, using the tab index to pick both the file name and the
 * chart.
 */
using LiveChartsCore;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using LiveChartsCore.SkiaSharpView.WinForms;
using SkiaSharp;
using System.Globalization;
using System.Text.RegularExpressions;
using Point = System.Drawing.Point;

namespace PGConf
{
    /// <summary>
    /// Builds all its data once, in the constructor; the charts are not refreshed if the source
    /// grid changes later.
    /// </summary>
    public class FormGraficListe : Form
    {
        /// <summary>
        /// Each chart field is assigned in InitializeComponents and filled in by the matching
        /// Create*Chart method.
        /// </summary>
        private CartesianChart chartUtilizatori;
        private CartesianChart chartListe;
        private PieChart chartDistributie;
        private CartesianChart chartTrend;
        private TabControl tabControl;

        /// <summary>
        /// Number of grid rows per user name; rows with an empty or null user are counted under
        /// "(necunoscut)".
        /// </summary>
        private Dictionary<string, int> rulariPerUtilizator;
        /// <summary>
        /// Duration in minutes of every row, grouped by user; each counted row adds exactly one
        /// entry, so a list's Count equals that user's value in rulariPerUtilizator.
        /// </summary>
        private Dictionary<string, List<double>> duratePerUtilizator;
        /// <summary>
        /// For each user, how many rows named each list; summed across users, this gives each
        /// list's total runs.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> listePerUtilizator;
        /// <summary>
        /// Duration in minutes of every row, grouped by list name only, mixing all users.
        /// </summary>
        private Dictionary<string, List<double>> duratePerLista;
        /// <summary>
        /// Run count per calendar day, with the time of day dropped; it is filled only when the
        /// grid has a column whose name looks like a date or time.
        /// </summary>
        private Dictionary<DateTime, int> rulariPerZi;
        private Label lblValoare;

        /// <summary>
        /// The order matters: the chart fields must exist before CreateCharts assigns series to
        /// them, and ExtractData must fill the dictionaries before the charts read them.
        /// </summary>
        public FormGraficListe(DataGridView sourceGrid)
        {
            InitializeComponents();
            ExtractData(sourceGrid);
            CreateCharts();
        }
        /// <summary>
        /// The four tabs are added in a fixed order (users, lists, distribution, trend), and
        /// BtnExportPNG_Click maps SelectedIndex 0-3 to that same order, so the two must change
        /// together.
        /// </summary>
        private void InitializeComponents()
        {
            this.Text = "Grafice - Durata Liste";
            this.Size = new Size(1200, 700);
            this.StartPosition = FormStartPosition.CenterParent;
            this.MinimumSize = new Size(800, 500);

            tabControl = new TabControl { Dock = DockStyle.Fill };

            // Utilizatori
            var tabUtilizatori = new TabPage("Rulari per Utilizator");
            chartUtilizatori = new CartesianChart
            {
                Dock = DockStyle.Fill,
                AnimationsSpeed = TimeSpan.FromMilliseconds(800),
                EasingFunction = EasingFunctions.BounceOut
            };
            tabUtilizatori.Controls.Add(chartUtilizatori);
            tabControl.TabPages.Add(tabUtilizatori);

            // Liste
            var tabListe = new TabPage("Liste per Utilizator");
            chartListe = new CartesianChart
            {
                Dock = DockStyle.Fill,
                AnimationsSpeed = TimeSpan.FromMilliseconds(800),
                EasingFunction = EasingFunctions.BounceOut
            };
            tabListe.Controls.Add(chartListe);
            tabControl.TabPages.Add(tabListe);

            // Distributie
            var tabDistributie = new TabPage("Distribuție Rulări");
            chartDistributie = new PieChart
            {
                Dock = DockStyle.Fill,
                AnimationsSpeed = TimeSpan.FromMilliseconds(800),
                EasingFunction = EasingFunctions.BounceOut
            };
            tabDistributie.Controls.Add(chartDistributie);
            tabControl.TabPages.Add(tabDistributie);

            // Trend Temporal
            var tabTrend = new TabPage("Trend Temporal");
            chartTrend = new CartesianChart
            {
                Dock = DockStyle.Fill,
                AnimationsSpeed = TimeSpan.FromMilliseconds(800),
                EasingFunction = EasingFunctions.BounceOut
            };
            tabTrend.Controls.Add(chartTrend);
            tabControl.TabPages.Add(tabTrend);

            // Panel butoane
            var panelButtons = new Panel { Dock = DockStyle.Bottom, Height = 50 };
            var btnExport = new Button { Text = "Export PNG", Location = new Point(10, 10), Size = new Size(100, 30) };
            btnExport.Click += BtnExportPNG_Click;

            var btnClose = new Button { Text = "Inchide", Location = new Point(120, 10), Size = new Size(100, 30) };
            btnClose.Click += (s, e) => this.Close();

            lblValoare = new Label
            {
                Text = "Plasați mouse-ul pe o bară pentru detalii",
                Location = new Point(240, 15),
                AutoSize = true,
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                ForeColor = Color.DarkBlue
            };

            panelButtons.Controls.Add(btnExport);
            panelButtons.Controls.Add(btnClose);
            panelButtons.Controls.Add(lblValoare);

            // The fill-docked tab control is added before the bottom-docked panel, so WinForms
            // docks the panel first, giving it the bottom strip, and the tabs fill what is left.
            this.Controls.Add(tabControl);
            this.Controls.Add(panelButtons);
        }

        /// <summary>
        /// The dictionaries are recreated first, so even when the required columns are missing and
        /// the method returns early, they are empty rather than null; each chart method then finds
        /// nothing to draw and returns.
        /// </summary>
        private void ExtractData(DataGridView sourceGrid)
        {
            rulariPerUtilizator = new Dictionary<string, int>();
            duratePerUtilizator = new Dictionary<string, List<double>>();
            listePerUtilizator = new Dictionary<string, Dictionary<string, int>>();
            duratePerLista = new Dictionary<string, List<double>>();
            rulariPerZi = new Dictionary<DateTime, int>();

            int colUtilizator = -1, colListaName = -1, colDurata = -1, colDataInceput = -1;

            // Columns are matched by the lowercased Name property, not by header text, and each
            // column takes only the first role whose test it passes. If several columns match one
            // role, the last one wins; "durata" columns that also contain "medie" are skipped so
            // an average column is not read as a single run's duration.
            for (int i = 0; i < sourceGrid.Columns.Count; i++)
            {
                string colName = sourceGrid.Columns[i].Name.ToLower();
                if (colName.Contains("utilizator")) colUtilizator = i;
                else if (colName.Contains("nume") && colName.Contains("list")) colListaName = i;
                else if (colName.Contains("durata") && !colName.Contains("medie")) colDurata = i;
                else if (colName.Contains("data") || colName.Contains("date") || colName.Contains("timp") || colName.Contains("time"))
                    colDataInceput = i;
            }

            // The user and list columns are required; the duration and date columns are optional,
            // and without them durations count as 0 and the trend stays empty.
            if (colUtilizator == -1 || colListaName == -1)
            {
                MessageBox.Show("Nu s-au gasit coloanele 'Utilizator' si 'Nume Lista' in grid.", "Eroare",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            foreach (DataGridViewRow row in sourceGrid.Rows)
            {
                // The grid's blank new-row placeholder is not real data and would otherwise add
                // one phantom "(necunoscut)" run.
                if (row.IsNewRow) continue;

                string utilizator = row.Cells[colUtilizator].Value?.ToString() ?? "(necunoscut)";
                string listaName = row.Cells[colListaName].Value?.ToString() ?? "(necunoscut)";

                if (string.IsNullOrWhiteSpace(utilizator)) utilizator = "(necunoscut)";
                if (string.IsNullOrWhiteSpace(listaName)) listaName = "(necunoscut)";

                // Data pentru trend temporal
                if (colDataInceput != -1)
                {
                    // A typed DateTime cell is used directly; otherwise its text is parsed with
                    // the current culture. If both fail, including for a null cell, the row is
                    // counted under today's date.
                    object dataValue = row.Cells[colDataInceput].Value;
                    DateTime data = DateTime.Today;

                    if (dataValue is DateTime dt)
                        data = dt.Date;
                    else if (DateTime.TryParse(dataValue?.ToString(), out DateTime parsedDate))
                        data = parsedDate.Date;

                    if (!rulariPerZi.ContainsKey(data))
                        rulariPerZi[data] = 0;
                    rulariPerZi[data]++;
                }

                // A row with no duration column, or with text ParseDurata cannot read, contributes
                // 0 minutes, which lowers averages and can become the minimum.
                double durataMinute = 0;
                if (colDurata != -1)
                {
                    string durataStr = row.Cells[colDurata].Value?.ToString() ?? "0";
                    durataMinute = ParseDurata(durataStr);
                }

                // A missing key is set to 0 or to an empty collection before being updated; the
                // same pattern repeats for the other dictionaries below.
                if (!rulariPerUtilizator.ContainsKey(utilizator))
                    rulariPerUtilizator[utilizator] = 0;
                rulariPerUtilizator[utilizator]++;

                if (!duratePerUtilizator.ContainsKey(utilizator))
                    duratePerUtilizator[utilizator] = new List<double>();
                duratePerUtilizator[utilizator].Add(durataMinute);

                if (!listePerUtilizator.ContainsKey(utilizator))
                    listePerUtilizator[utilizator] = new Dictionary<string, int>();

                if (!listePerUtilizator[utilizator].ContainsKey(listaName))
                    listePerUtilizator[utilizator][listaName] = 0;
                listePerUtilizator[utilizator][listaName]++;

                if (!duratePerLista.ContainsKey(listaName))
                    duratePerLista[listaName] = new List<double>();
                duratePerLista[listaName].Add(durataMinute);
            }
        }

        /// <summary>
        /// Converts a duration string to fractional minutes by trying three formats in turn. First
        /// it looks for "h", "m" and "s" tokens, then colon forms, then a plain number taken as
        /// minutes. Anything unreadable gives 0.
        /// </summary>
        private double ParseDurata(string durataStr)
        {
            if (string.IsNullOrWhiteSpace(durataStr) || durataStr == "0s")
                return 0;

            double totalMinutes = 0;

            // Each unit is matched on its own and anywhere in the string, so order and spacing
            // don't matter: "1h 30m 15s" gives 60 + 30 + 15/60 = 90.25 minutes.
            var hMatch = Regex.Match(durataStr, @"(\d+)h");
            if (hMatch.Success && int.TryParse(hMatch.Groups[1].Value, out int hours))
                totalMinutes += hours * 60;

            var mMatch = Regex.Match(durataStr, @"(\d+)m");
            if (mMatch.Success && int.TryParse(mMatch.Groups[1].Value, out int minutes))
                totalMinutes += minutes;

            var sMatch = Regex.Match(durataStr, @"(\d+)s");
            if (sMatch.Success && int.TryParse(sMatch.Groups[1].Value, out int seconds))
                totalMinutes += seconds / 60.0;

            // A unit string whose parts are all zero, such as "0h 0m", gets past this check but
            // then fails the later parses and still returns 0.
            if (totalMinutes > 0)
                return totalMinutes;

            if (durataStr.Contains(":"))
            {
                string[] parts = durataStr.Split(':');
                // Three parts are read as hours:minutes:seconds, so "01:30:00" gives 1*60 + 30 + 0
                // = 90 minutes.
                if (parts.Length == 3 &&
                    int.TryParse(parts[0], out int hh) &&
                    int.TryParse(parts[1], out int mm) &&
                    int.TryParse(parts[2], out int ss))
                {
                    return hh * 60 + mm + ss / 60.0;
                }
                else if (parts.Length == 2 &&
                    int.TryParse(parts[0], out int h) &&
                    int.TryParse(parts[1], out int m))
                {
                    return h + m / 60.0;
                }
            }

            // Commas are turned into dots before parsing with the invariant culture, so both
            // "12,5" and "12.5" give 12.5 minutes.
            if (double.TryParse(durataStr.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double minutesOnly))
                return minutesOnly;

            return 0;
        }

        /// <summary>
        /// Formats fractional minutes as whole hours, minutes and seconds; it is used for data
        /// labels and as the duration-axis labeler, so zero and negative axis values both show as
        /// "0h 0m 0s".
        /// </summary>
        private string FormatDurataMinute(double minute)
        {
            if (minute <= 0) return "0h 0m 0s";

            // Rounds to whole seconds before splitting: 90.25 minutes is 5415 s, which gives
            // 5415/3600 = 1 h, (5415 % 3600)/60 = 30 m and 5415 % 60 = 15 s, so the result is "1h
            // 30m 15s".
            int total = (int)Math.Round(minute * 60); // minute -> secunde
            int hours = total / 3600;
            int mins = (total % 3600) / 60;
            int secs = total % 60;

            return $"{hours}h {mins}m {secs}s";
        }

        /// <summary>
        /// Each chart method works only from the dictionaries and returns without drawing when its
        /// source is empty.
        /// </summary>
        private void CreateCharts()
        {
            CreateUtilizatoriChart();
            CreateListeChart();
            CreateDistributieChart();
            CreateTrendChart();
        }

        private void CreateUtilizatoriChart()
        {
            // With no data the chart keeps no series and no axes, so the tab stays blank.
            if (rulariPerUtilizator == null || rulariPerUtilizator.Count == 0) return;

            // Keeps at most the 20 users with the most runs; users with equal counts keep the
            // order in which the dictionary enumerates them.
            var sorted = rulariPerUtilizator.OrderByDescending(x => x.Value).ToList();
            int count = Math.Min(20, sorted.Count);
            var topUsers = sorted.Take(count).ToList();

            // The count, label and min/average/max arrays are all built from topUsers in the same
            // order, so index i in every series refers to the same user on the X axis.
            var values = topUsers.Select(x => (double)x.Value).ToArray();
            var labels = topUsers.Select(x => x.Key).ToArray();
            // The empty-list guard keeps Average, Min and Max from throwing, since these LINQ
            // methods throw on an empty sequence.
            var avgDurations = topUsers.Select(x => duratePerUtilizator.ContainsKey(x.Key) && duratePerUtilizator[x.Key].Count > 0
                ? duratePerUtilizator[x.Key].Average() : 0).ToArray();
            var minDurations = topUsers.Select(x => duratePerUtilizator.ContainsKey(x.Key) && duratePerUtilizator[x.Key].Count > 0
                ? duratePerUtilizator[x.Key].Min() : 0).ToArray();
            var maxDurations = topUsers.Select(x => duratePerUtilizator.ContainsKey(x.Key) && duratePerUtilizator[x.Key].Count > 0
                ? duratePerUtilizator[x.Key].Max() : 0).ToArray();

            // ScalesYAt = 0 ties the run counts to the first (left) Y axis, while the three
            // duration lines use ScalesYAt = 1 on the right axis, so counts and minutes keep
            // separate scales.
            var columnSeries = new ColumnSeries<double>
            {
                Values = values,
                Name = "Rulări",
                MaxBarWidth = 50,
                Padding = 5,
                Rx = 3,
                Ry = 3,
                Fill = new LinearGradientPaint(new[] {
                    new SKColor(30, 144, 255),
                    new SKColor(0, 100, 200)
                }, new SKPoint(0.5f, 0f), new SKPoint(0.5f, 1f)),
                Stroke = new SolidColorPaint(SKColors.DarkBlue) { StrokeThickness = 1 },
                DataLabelsSize = 11,
                DataLabelsPaint = new SolidColorPaint(SKColors.Black),
                DataLabelsPosition = DataLabelsPosition.Top,
                ScalesYAt = 0
            };

            // Data labels show the minutes value formatted as "Xh Ym Zs" rather than as a raw
            // decimal.
            var lineSeriesAvg = new LineSeries<double>
            {
                Values = avgDurations,
                Name = "Durată medie",
                GeometrySize = 10,
                Stroke = new SolidColorPaint(SKColors.OrangeRed) { StrokeThickness = 3 },
                GeometryStroke = new SolidColorPaint(SKColors.OrangeRed) { StrokeThickness = 2 },
                GeometryFill = new SolidColorPaint(SKColors.White),
                Fill = null,
                DataLabelsSize = 10,
                DataLabelsPaint = new SolidColorPaint(SKColors.DarkRed),
                DataLabelsPosition = DataLabelsPosition.Top,
                DataLabelsFormatter = (point) => FormatDurataMinute(point.Model),
                ScalesYAt = 1
            };

            var lineSeriesMin = new LineSeries<double>
            {
                Values = minDurations,
                Name = "Durată minimă",
                GeometrySize = 8,
                Stroke = new SolidColorPaint(SKColors.Green) { StrokeThickness = 2 },
                GeometryStroke = new SolidColorPaint(SKColors.Green) { StrokeThickness = 2 },
                GeometryFill = new SolidColorPaint(SKColors.White),
                Fill = null,
                DataLabelsSize = 9,
                DataLabelsPaint = new SolidColorPaint(SKColors.DarkGreen),
                DataLabelsPosition = DataLabelsPosition.Bottom,
                DataLabelsFormatter = (point) => FormatDurataMinute(point.Model),
                ScalesYAt = 1
            };

            var lineSeriesMax = new LineSeries<double>
            {
                Values = maxDurations,
                Name = "Durată maximă",
                GeometrySize = 8,
                Stroke = new SolidColorPaint(SKColors.Red) { StrokeThickness = 2 },
                GeometryStroke = new SolidColorPaint(SKColors.Red) { StrokeThickness = 2 },
                GeometryFill = new SolidColorPaint(SKColors.White),
                Fill = null,
                DataLabelsSize = 9,
                DataLabelsPaint = new SolidColorPaint(SKColors.DarkRed),
                DataLabelsPosition = DataLabelsPosition.Top,
                DataLabelsFormatter = (point) => FormatDurataMinute(point.Model),
                ScalesYAt = 1
            };

            // Series order sets the legend order; the bars come first and are drawn behind the
            // lines.
            chartUtilizatori.Series = new ISeries[] { columnSeries, lineSeriesAvg, lineSeriesMin, lineSeriesMax };

            chartUtilizatori.XAxes = new[] {
                new Axis {
                    Labels = labels,
                    LabelsRotation = 45,
                    TextSize = 11,
                    Name = "Utilizator",
                    NameTextSize = 14
                }
            };

            // Index 0 is the left count axis and index 1 is the right duration axis; the ScalesYAt
            // values above refer to these positions.
            chartUtilizatori.YAxes = new[] {
                new Axis {
                    Name = "Număr Rulări",
                    NameTextSize = 12,
                    TextSize = 11,
                    Position = LiveChartsCore.Measure.AxisPosition.Start,
                    NamePaint = new SolidColorPaint(SKColors.DodgerBlue),
                    LabelsPaint = new SolidColorPaint(SKColors.DodgerBlue)
                },
                new Axis {
                    Name = "Durată (min/medie/max)",
                    NameTextSize = 12,
                    TextSize = 9,
                    Position = LiveChartsCore.Measure.AxisPosition.End,
                    NamePaint = new SolidColorPaint(SKColors.OrangeRed),
                    LabelsPaint = new SolidColorPaint(SKColors.OrangeRed),
                    ShowSeparatorLines = false,
                    Labeler = (value) => FormatDurataMinute(value)
                }
            };

            chartUtilizatori.Title = new LabelVisual
            {
                Text = "Rulări și Durate (Min/Medie/Max) per Utilizator",
                TextSize = 18,
                Paint = new SolidColorPaint(SKColors.DarkSlateGray)
            };

            chartUtilizatori.TooltipPosition = TooltipPosition.Top;
        }

        private void CreateListeChart()
        {
            // Empty only when ExtractData stopped early or the grid had no data rows.
            if (listePerUtilizator == null || listePerUtilizator.Count == 0) return;

            // Adds up each user's per-list counts to get total runs per list across all users.
            var toateListele = new Dictionary<string, int>();
            foreach (var userList in listePerUtilizator.Values)
            {
                foreach (var liste in userList)
                {
                    if (!toateListele.ContainsKey(liste.Key))
                        toateListele[liste.Key] = 0;
                    toateListele[liste.Key] += liste.Value;
                }
            }

            // As with users, at most the 20 most-run lists are kept, and the title below reports
            // the number actually shown.
            var sortedListe = toateListele.OrderByDescending(x => x.Value).ToList();
            int count = Math.Min(20, sortedListe.Count);
            var topListe = sortedListe.Take(count).ToList();

            var values = topListe.Select(x => (double)x.Value).ToArray();
            // Axis labels are shortened for display, but the durations are looked up by full name,
            // because a shortened label no longer matches a dictionary key.
            var labels = topListe.Select(x => TruncateString(x.Key, 25)).ToArray();
            var fullNames = topListe.Select(x => x.Key).ToArray();
            var avgDurations = fullNames.Select(listaName => duratePerLista.ContainsKey(listaName) && duratePerLista[listaName].Count > 0
                ? duratePerLista[listaName].Average() : 0).ToArray();
            var minDurations = fullNames.Select(listaName => duratePerLista.ContainsKey(listaName) && duratePerLista[listaName].Count > 0
                ? duratePerLista[listaName].Min() : 0).ToArray();
            var maxDurations = fullNames.Select(listaName => duratePerLista.ContainsKey(listaName) && duratePerLista[listaName].Count > 0
                ? duratePerLista[listaName].Max() : 0).ToArray();

            // Same two-axis layout as the users chart: the bars are on axis 0 and the duration
            // lines on axis 1.
            var columnSeries = new ColumnSeries<double>
            {
                Values = values,
                Name = "Rulări",
                MaxBarWidth = 50,
                Padding = 5,
                Rx = 3,
                Ry = 3,
                Fill = new LinearGradientPaint(new[] {
                    new SKColor(60, 179, 113),
                    new SKColor(34, 139, 34)
                }, new SKPoint(0.5f, 0f), new SKPoint(0.5f, 1f)),
                Stroke = new SolidColorPaint(SKColors.DarkGreen) { StrokeThickness = 1 },
                DataLabelsSize = 11,
                DataLabelsPaint = new SolidColorPaint(SKColors.Black),
                DataLabelsPosition = DataLabelsPosition.Top,
                ScalesYAt = 0
            };

            var lineSeriesAvg = new LineSeries<double>
            {
                Values = avgDurations,
                Name = "Durată medie",
                GeometrySize = 10,
                Stroke = new SolidColorPaint(SKColors.Purple) { StrokeThickness = 3 },
                GeometryStroke = new SolidColorPaint(SKColors.Purple) { StrokeThickness = 2 },
                GeometryFill = new SolidColorPaint(SKColors.White),
                Fill = null,
                DataLabelsSize = 10,
                DataLabelsPaint = new SolidColorPaint(SKColors.DarkMagenta),
                DataLabelsPosition = DataLabelsPosition.Top,
                DataLabelsFormatter = (point) => FormatDurataMinute(point.Model),
                ScalesYAt = 1
            };

            var lineSeriesMin = new LineSeries<double>
            {
                Values = minDurations,
                Name = "Durată minimă",
                GeometrySize = 8,
                Stroke = new SolidColorPaint(SKColors.Green) { StrokeThickness = 2 },
                GeometryStroke = new SolidColorPaint(SKColors.Green) { StrokeThickness = 2 },
                GeometryFill = new SolidColorPaint(SKColors.White),
                Fill = null,
                DataLabelsSize = 9,
                DataLabelsPaint = new SolidColorPaint(SKColors.DarkGreen),
                DataLabelsPosition = DataLabelsPosition.Bottom,
                DataLabelsFormatter = (point) => FormatDurataMinute(point.Model),
                ScalesYAt = 1
            };

            var lineSeriesMax = new LineSeries<double>
            {
                Values = maxDurations,
                Name = "Durată maximă",
                GeometrySize = 8,
                Stroke = new SolidColorPaint(SKColors.Red) { StrokeThickness = 2 },
                GeometryStroke = new SolidColorPaint(SKColors.Red) { StrokeThickness = 2 },
                GeometryFill = new SolidColorPaint(SKColors.White),
                Fill = null,
                DataLabelsSize = 9,
                DataLabelsPaint = new SolidColorPaint(SKColors.DarkRed),
                DataLabelsPosition = DataLabelsPosition.Top,
                DataLabelsFormatter = (point) => FormatDurataMinute(point.Model),
                ScalesYAt = 1
            };

            // The four series share the index order of topListe, so each column lines up with its
            // own list's durations.
            chartListe.Series = new ISeries[] { columnSeries, lineSeriesAvg, lineSeriesMin, lineSeriesMax };

            chartListe.XAxes = new[] {
                new Axis {
                    Labels = labels,
                    LabelsRotation = 45,
                    TextSize = 10,
                    Name = "Lista",
                    NameTextSize = 14
                }
            };

            // The right axis's labeler formats minute values the same way as the line labels.
            chartListe.YAxes = new[] {
                new Axis {
                    Name = "Număr Rulări",
                    NameTextSize = 12,
                    TextSize = 11,
                    Position = LiveChartsCore.Measure.AxisPosition.Start,
                    NamePaint = new SolidColorPaint(SKColors.ForestGreen),
                    LabelsPaint = new SolidColorPaint(SKColors.ForestGreen)
                },
                new Axis {
                    Name = "Durată (min/medie/max)",
                    NameTextSize = 12,
                    TextSize = 9,
                    Position = LiveChartsCore.Measure.AxisPosition.End,
                    NamePaint = new SolidColorPaint(SKColors.Purple),
                    LabelsPaint = new SolidColorPaint(SKColors.Purple),
                    ShowSeparatorLines = false,
                    Labeler = (value) => FormatDurataMinute(value)
                }
            };

            chartListe.Title = new LabelVisual
            {
                Text = $"Top {count} Liste - Rulări și Durate (Min/Medie/Max)",
                TextSize = 18,
                Paint = new SolidColorPaint(SKColors.DarkSlateGray)
            };

            chartListe.TooltipPosition = TooltipPosition.Top;
        }

        /// <summary>
        /// Strings longer than maxLength are cut to maxLength - 3 characters plus "...", so the
        /// result is exactly maxLength long: with 25, a 30-character name becomes its first 22
        /// characters plus "...". Null or empty input is returned as is.
        /// </summary>
        private string TruncateString(string str, int maxLength)
        {
            if (string.IsNullOrEmpty(str)) return str;
            if (str.Length > maxLength)
                return str.Substring(0, maxLength - 3) + "...";
            return str;
        }

        /// <summary>
        /// Draws one pie slice per top user, and one combined slice for all the others, each
        /// labelled with its count and its share of all runs.
        /// </summary>
        private void CreateDistributieChart()
        {
            if (rulariPerUtilizator == null || rulariPerUtilizator.Count == 0) return;

            // Keeps at most the 10 users with the most runs as their own slices.
            var topUsers = rulariPerUtilizator
                .OrderByDescending(x => x.Value)
                .Take(10)
                .ToList();

            int altiiTotal = 0;
            // Only when there are more than 10 users is there a remainder; it is summed from
            // position 10 onward into "Alții".
            if (rulariPerUtilizator.Count > 10)
            {
                altiiTotal = rulariPerUtilizator
                    .OrderByDescending(x => x.Value)
                    .Skip(10)
                    .Sum(x => x.Value);
            }

            // There are 11 colors for at most 10 user slices, so the modulo never wraps and Gray
            // (index 10) is left for the "Alții" slice, which sets it explicitly.
            var colors = new[] {
                SKColors.DeepSkyBlue, SKColors.OrangeRed, SKColors.MediumSeaGreen,
                SKColors.Gold, SKColors.MediumPurple, SKColors.Coral,
                SKColors.Teal, SKColors.HotPink, SKColors.SlateBlue,
                SKColors.LimeGreen, SKColors.Gray
            };

            var series = new List<ISeries>();
            // The total covers every user, not just the top 10, so the percentages, "Alții"
            // included, add up to 100.
            int total = rulariPerUtilizator.Values.Sum();

            for (int i = 0; i < topUsers.Count; i++)
            {
                var user = topUsers[i];
                // Example: with 200 runs in total, a user with 50 runs gets 50 / 200 * 100 =
                // 25.0%.
                double procent = total > 0 ? (double)user.Value / total * 100.0 : 0;

                // Each user is a separate PieSeries with a single value, so the legend and
                // tooltips show each user's name; user and procent are declared inside the loop,
                // so each label's lambda captures its own values.
                series.Add(new PieSeries<double>
                {
                    Values = new[] { (double)user.Value },
                    Name = user.Key,
                    Fill = new SolidColorPaint(colors[i % colors.Length]),
                    DataLabelsSize = 11,
                    DataLabelsPaint = new SolidColorPaint(SKColors.Black),
                    DataLabelsPosition = PolarLabelsPosition.Outer,
                    DataLabelsFormatter = (point) => $"{user.Key}: {user.Value} ({procent:N1}%)"
                });
            }

            if (altiiTotal > 0)
            {
                double procentAltii = total > 0 ? (double)altiiTotal / total * 100.0 : 0;
                series.Add(new PieSeries<double>
                {
                    Values = new[] { (double)altiiTotal },
                    Name = "Alții",
                    Fill = new SolidColorPaint(SKColors.Gray),
                    DataLabelsSize = 11,
                    DataLabelsPaint = new SolidColorPaint(SKColors.Black),
                    DataLabelsPosition = PolarLabelsPosition.Outer,
                    DataLabelsFormatter = (point) => $"Alții: {altiiTotal} ({procentAltii:N1}%)"
                });
            }

            chartDistributie.Series = series;
            chartDistributie.Title = new LabelVisual
            {
                Text = $"Distribuție Rulări per Utilizator (Total: {total})",
                TextSize = 18,
                Paint = new SolidColorPaint(SKColors.DarkSlateGray)
            };
        }

        /// <summary>
        /// Plots runs per day in date order, together with a trailing three-entry moving average.
        /// </summary>
        private void CreateTrendChart()
        {
            // No date column, or no rows, gives an empty series list and a title saying there is
            // no time data; the axes keep their defaults.
            if (rulariPerZi == null || rulariPerZi.Count == 0)
            {
                chartTrend.Series = Array.Empty<ISeries>();
                chartTrend.Title = new LabelVisual
                {
                    Text = "Trend Temporal - Nu sunt disponibile date de timp în grid",
                    TextSize = 16,
                    Paint = new SolidColorPaint(SKColors.Gray)
                };
                return;
            }

            // Only days with at least one run exist in the dictionary, so the X axis is a sequence
            // of categories with no gaps filled, and adjacent points may be days apart.
            var sortedTrend = rulariPerZi.OrderBy(x => x.Key).ToList();
            // In the custom format, "/" is the current culture's date separator; the labels omit
            // the year, which the title supplies through the first and last dates.
            var datesAxis = sortedTrend.Select(x => x.Key.ToString("dd/MM")).ToArray();
            var values = sortedTrend.Select(x => (double)x.Value).ToArray();

            // Each point averages itself and up to two points before it, counted by position
            // rather than by calendar day: values 4, 2, 6, 8 give 4, 3, 4 and 5.33.
            var movingAverage = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                int startIdx = Math.Max(0, i - 2);
                int length = i - startIdx + 1;
                movingAverage[i] = values.Skip(startIdx).Take(length).Average();
            }

            // The area under the daily line is filled with a gradient that fades toward the
            // bottom.
            var lineSeries = new LineSeries<double>
            {
                Values = values,
                Name = "Rulări/Zi",
                GeometrySize = 10,
                Stroke = new SolidColorPaint(SKColors.DeepSkyBlue) { StrokeThickness = 3 },
                GeometryStroke = new SolidColorPaint(SKColors.DeepSkyBlue) { StrokeThickness = 2 },
                GeometryFill = new SolidColorPaint(SKColors.White),
                Fill = new LinearGradientPaint(new[] {
                    SKColors.DeepSkyBlue.WithAlpha(80),
                    SKColors.DeepSkyBlue.WithAlpha(10)
                }, new SKPoint(0.5f, 0f), new SKPoint(0.5f, 1f)),
                DataLabelsSize = 10,
                DataLabelsPaint = new SolidColorPaint(SKColors.DarkBlue),
                DataLabelsPosition = DataLabelsPosition.Top,
                DataLabelsFormatter = (p) => p.Model.ToString("0")
            };

            // GeometrySize = 0 hides the point markers, so the moving average shows as a plain
            // line.
            var avgSeries = new LineSeries<double>
            {
                Values = movingAverage,
                Name = "Medie mobilă (3 zile)",
                GeometrySize = 0,
                Stroke = new SolidColorPaint(SKColors.OrangeRed) { StrokeThickness = 2 },
                Fill = null,
                LineSmoothness = 0.5
            };

            chartTrend.Series = new ISeries[] { lineSeries, avgSeries };

            chartTrend.XAxes = new[] {
                new Axis {
                    Labels = datesAxis,
                    LabelsRotation = 45,
                    TextSize = 10,
                    Name = "Data",
                    NameTextSize = 12
                }
            };

            // MinLimit = 0 keeps the count axis from starting below zero.
            chartTrend.YAxes = new[] {
                new Axis {
                    Name = "Număr Rulări",
                    NameTextSize = 12,
                    TextSize = 11,
                    MinLimit = 0
                }
            };

            // sortedTrend is sorted ascending, so First and Last are the earliest and latest days
            // with data.
            var firstDate = sortedTrend.First().Key;
            var lastDate = sortedTrend.Last().Key;
            chartTrend.Title = new LabelVisual
            {
                Text = $"Trend Rulări în Timp ({firstDate:dd/MM/yyyy} - {lastDate:dd/MM/yyyy})",
                TextSize = 18,
                Paint = new SolidColorPaint(SKColors.DarkSlateGray)
            };

            chartTrend.TooltipPosition = TooltipPosition.Top;
        }

        /// <summary>
        /// The file name and the chart to capture both come from tabControl.SelectedIndex, using
        /// the tab order set in InitializeComponents.
        /// </summary>
        private void BtnExportPNG_Click(object sender, EventArgs e)
        {
            string[] chartNames = new[] { "Utilizatori", "Liste", "Distributie", "Trend" };
            using SaveFileDialog sfd = new();
            sfd.Filter = "PNG Image (*.png)|*.png";
            // Adding a timestamp to the name keeps repeated exports from suggesting the same file
            // name.
            sfd.FileName = $"Grafic_{chartNames[tabControl.SelectedIndex]}_{DateTime.Now:yyyyMMdd_HHmmss}.png";

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Indices outside 0-3 fall back to the users chart.
                    Control selectedChart = tabControl.SelectedIndex switch
                    {
                        0 => chartUtilizatori,
                        1 => chartListe,
                        2 => chartDistributie,
                        3 => chartTrend,
                        _ => chartUtilizatori
                    };

                    // The bitmap is the chart control's current on-screen size, so resizing the
                    // window changes the resolution of the exported image.
                    using (var bitmap = new Bitmap(selectedChart.Width, selectedChart.Height))
                    {
                        // DrawToBitmap renders the control as it is laid out now into the bitmap,
                        // which is then written as PNG and disposed at the end of the using block.
                        selectedChart.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, selectedChart.Width, selectedChart.Height));
                        bitmap.Save(sfd.FileName, System.Drawing.Imaging.ImageFormat.Png);
                    }

                    MessageBox.Show($"Graficul a fost salvat în:\n{sfd.FileName}", "Export PNG",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Eroare la export: {ex.Message}", "Eroare",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
