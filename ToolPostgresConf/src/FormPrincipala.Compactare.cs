/*
 * Builds a modal PostgreSQL maintenance window entirely in code: a dashboard of four gauge panels,
 * a toolbar of scan and maintenance options, four tabbed grids for table bloat, index bloat, long
 * transactions and autovacuum settings, and a progress and status strip. The schema chosen in
 * comboBoxFirme is read once, when the button is clicked. After the layout is built, the controls
 * the jobs need are handed to one FereastraCompactare, and delegates wrapping this form's helper
 * methods are stored on it. These delegates read ctx.directConn each time they run. Events are
 * wired next, then the window is shown with ShowDialog, and the finally block disposes it.
 */
namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        /// <summary>
        /// Builds the whole compaction window in code. Its state lives in one FereastraCompactare,
        /// whose handlers share one compactor, one cancellation source and one set of scan results
        /// for as long as the window is open.
        /// </summary>
        private async void btnCompactare_Click(object sender, EventArgs e)
        {
            // Created outside the try so the finally block can dispose it even if building the
            // layout throws; disposing the form also disposes every control added to it below.
            Form formCompactare = new Form();
            try
            {
                // With no selection, SelectedItem is null and the schema becomes the empty string
                // rather than null, so later checks only need to test for empty.
                string schemaSelectata = comboBoxFirme.SelectedItem?.ToString() ?? "";

                formCompactare.Text = "Compactare & Monitorizare PostgreSQL";
                formCompactare.Size = new Size(1250, 750);
                // CenterParent centers on the owner, which is this form, passed to ShowDialog at
                // the end of the method.
                formCompactare.StartPosition = FormStartPosition.CenterParent;
                formCompactare.MinimumSize = new Size(1050, 600);

                // The rows, from top to bottom, are dashboard, toolbar, tabs, progress and status;
                // only the tab row is percent-sized, so it alone grows and shrinks with the window
                // while the other four keep 75, 80, 55 and 25 pixels.
                var mainLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, Padding = new Padding(10) };
                mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 75f));
                mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 80f));
                mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 55f));
                mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 25f));

                // === DASHBOARD SUMMARY ===
                var pnlDashboard = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(245, 247, 250) };
                var flowGauges = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(5) };

                // The title is first in the flow panel, ahead of the four gauge panels, and its
                // top padding of 12 lowers it toward the middle of the 58-pixel-high panels.
                var lblDashTitle = new Label { Text = "📊 Sănătate Bază de Date:", AutoSize = true, Font = new Font(Font.FontFamily, 10, FontStyle.Bold), Padding = new Padding(5, 12, 15, 0) };

                // Each call returns a new PictureBox with its own 44 by 44 bitmap that holds only
                // the empty gray gauge track, so the four gauges never share one image.
                Func<PictureBox> createGaugePb = () => {
                    var pb = new PictureBox { Width = 44, Height = 44, Location = new Point(5, 5), BackColor = Color.Transparent };
                    var bmp = new Bitmap(44, 44);
                    using (var g = Graphics.FromImage(bmp))
                    {
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        g.Clear(Color.Transparent);
                        // The arc starts at 135 degrees and sweeps 270 clockwise, leaving a
                        // 90-degree gap at the bottom; with the 35-pixel box at offset 4 and a
                        // 6-pixel pen, the stroke spans about 1 to 42 pixels and stays inside the
                        // bitmap.
                        using (var p = new Pen(Color.LightGray, 6)) { g.DrawArc(p, 4, 4, 35, 35, 135, 270); }
                    }
                    pb.Image = bmp;
                    return pb;
                };

                // Maps 0..100 to green, then yellow, then red, clamping first. For example, 0 gives
                // (0,200,0), 50 gives (255,200,0), 75 gives (255,100,0) and 100 gives (255,0,0).
                Func<double, Color> getGradientColor = (percent) => {
                    // Out-of-range input is pinned, so -5 is treated as 0 and 140 as 100; 25 gives
                    // (127,200,0) because 255 times 0.5 is truncated by the int cast.
                    percent = Math.Max(0, Math.Min(100, percent));
                    if (percent <= 50)
                        return Color.FromArgb((int)(255 * (percent / 50.0)), 200, 0);
                    // Above 50, red stays at 255 and only green falls: at 60 green is 200 times
                    // 0.8, which is 160.
                    int green = (int)(200 * (1.0 - (percent - 50) / 50.0));
                    return Color.FromArgb(255, green, 0);
                };

                // The two bloat panels are 150 wide and the two count panels 160; all are 58 high,
                // so the 44-pixel gauge and a two-line label fit side by side.
                var pnlTableBloat = new Panel { Width = 150, Height = 58, BackColor = Color.White, Margin = new Padding(3) };
                // The lambda captures pnlTableBloat and passes it as an extra argument to
                // PnlTableBloat_Paint along with sender and event args; the other three panels
                // repeat this pattern with their own paint methods.
                pnlTableBloat.Paint += (s, e) => PnlTableBloat_Paint(s, e, pnlTableBloat);
                var pbTableBloat = createGaugePb();
                // Placed at x 52, just right of the gauge, which runs from x 5 to 49; the text
                // shows "--" until something updates it, and the label is later handed to the
                // dashboard delegate.
                var lblTableBloatText = new Label { Text = "Table Bloat\n--", Location = new Point(52, 12), AutoSize = true, Font = new Font(Font.FontFamily, 9) };
                pnlTableBloat.Controls.AddRange(new Control[] { pbTableBloat, lblTableBloatText });

                var pnlIndexBloat = new Panel { Width = 150, Height = 58, BackColor = Color.White, Margin = new Padding(3) };
                pnlIndexBloat.Paint += (s, e) => PnlIndexBloat_Paint(s, e, pnlIndexBloat);
                var pbIndexBloat = createGaugePb();
                var lblIndexBloatText = new Label { Text = "Index Bloat\n--", Location = new Point(52, 12), AutoSize = true, Font = new Font(Font.FontFamily, 9) };
                pnlIndexBloat.Controls.AddRange(new Control[] { pbIndexBloat, lblIndexBloatText });

                var pnlLongTrans = new Panel { Width = 160, Height = 58, BackColor = Color.White, Margin = new Padding(3) };
                pnlLongTrans.Paint += (s, e) => PnlLongTrans_Paint(s, e, pnlLongTrans);
                var pbLongTrans = createGaugePb();
                var lblLongTransText = new Label { Text = "Tranzactii\nLungi: --", Location = new Point(52, 12), AutoSize = true, Font = new Font(Font.FontFamily, 9) };
                pnlLongTrans.Controls.AddRange(new Control[] { pbLongTrans, lblLongTransText });

                var pnlConnections = new Panel { Width = 160, Height = 58, BackColor = Color.White, Margin = new Padding(3) };
                pnlConnections.Paint += (s, e) => PnlConnections_Paint(s, e, pnlConnections);
                var pbConnections = createGaugePb();
                var lblConnText = new Label { Text = "Conexiuni\n--", Location = new Point(52, 12), AutoSize = true, Font = new Font(Font.FontFamily, 9) };
                pnlConnections.Controls.AddRange(new Control[] { pbConnections, lblConnText });

                // The order of this array is the left-to-right order of the dashboard.
                flowGauges.Controls.AddRange(new Control[] { lblDashTitle, pnlTableBloat, pnlIndexBloat, pnlLongTrans, pnlConnections });
                pnlDashboard.Controls.Add(flowGauges);
                mainLayout.Controls.Add(pnlDashboard, 0, 0);

                // === TOP CONTROLS ===
                var topPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
                // An empty schema is shown as "(toate)", and the scan then covers every schema.
                var lblSchema = new Label { Text = $"Schema: {(string.IsNullOrEmpty(schemaSelectata) ? "(toate)" : schemaSelectata)}", AutoSize = true, Font = new Font(this.Font, FontStyle.Bold), Padding = new Padding(0, 8, 15, 0) };
                var lblMinBloat = new Label { Text = "Min Bloat %:", AutoSize = true, Padding = new Padding(0, 8, 5, 0) };
                // The same percent is the bloat threshold for tables and for indexes.
                var numMinBloat = new NumericUpDown { Value = 20, Minimum = 1, Maximum = 100, Width = 55 };
                var chkProcessIndexes = new CheckBox { Text = "Reindexare", Checked = true, Padding = new Padding(15, 5, 0, 0) };
                // Analysis-only mode is on by default, and it keeps the compact and reindex buttons
                // disabled until it is unchecked.
                var chkDryRun = new CheckBox { Text = "Doar analiză", Checked = true, Padding = new Padding(10, 5, 0, 0) };
                // Forcing is off by default; the tooltip says blocking foreign keys are dropped
                // for the job and recreated afterwards, and the checkbox is read only through ctx.
                var chkForceDeps = new CheckBox { Text = "Forțează dependințe", Checked = false, Padding = new Padding(10, 5, 0, 0) };
                var toolTipForceDeps = new ToolTip();
                toolTipForceDeps.SetToolTip(chkForceDeps, "Dezactivează temporar foreign key-urile care blochează compactarea/reindexarea,\napoi le recreează automat după finalizare.");
                var btnScan = new Button { Text = "🔍 Scanare", Width = 100, Height = 28 };
                // Only Scan starts enabled. Nothing in this method enables Compact, Reindex,
                // Cancel or the temp cleanup button, so any change to them comes from the
                // FereastraCompactare handlers wired below.
                var btnCompact = new Button { Text = "▶ Compactare", Width = 100, Height = 28, Enabled = false };
                var btnReindex = new Button { Text = "🔄 Reindex", Width = 85, Height = 28, Enabled = false };
                var btnCancel = new Button { Text = "⏹ Anulare", Width = 85, Height = 28, Enabled = false };
                var btnCleanupTemp = new Button { Text = "🧹 Curăță Temp", Width = 110, Height = 28, Enabled = false };
                // Hidden and empty at first; the label and the cleanup button are both passed to
                // DetectTempElements through ctx.detectTempElements, and MinimumSize reserves 120
                // pixels once the label is shown.
                var lblTempWarning = new Label { Text = "", AutoSize = true, ForeColor = Color.DarkRed, Padding = new Padding(5, 8, 0, 0), Visible = false, MinimumSize = new Size(120, 0) };
                // The flow order follows this array, so lblTempWarning sits at the far right,
                // after the cleanup button.
                topPanel.Controls.AddRange(new Control[] { lblSchema, lblMinBloat, numMinBloat, chkProcessIndexes, chkDryRun, chkForceDeps, btnScan, btnCompact, btnReindex, btnCancel, btnCleanupTemp, lblTempWarning });
                mainLayout.Controls.Add(topPanel, 0, 1);

                // === TAB CONTROL ===
                var tabControl = new TabControl { Dock = DockStyle.Fill };

                // TAB 1: Tables
                var tabTables = new TabPage("📋 Tabele Bloat");
                // The first argument of each Columns.Add is the key used by Columns["..."] and the
                // second is the header text; changing a header only affects display, while
                // changing a key breaks every lookup by that key.
                var dgvTables = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
                dgvTables.Columns.Add("Schema", "Schema");
                dgvTables.Columns.Add("Table", "Tabelă");
                dgvTables.Columns.Add("Size", "Dimensiune");
                dgvTables.Columns.Add("BloatPct", "Bloat %");
                dgvTables.Columns.Add("Reclaim", "Recuperabil");
                dgvTables.Columns.Add("Rows", "Rânduri");
                dgvTables.Columns.Add("DeadTuples", "Dead Tuples");
                // AllCells sizes every column to its content, and this one column is switched to
                // Fill so the table name takes the leftover width.
                dgvTables.Columns["Table"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                tabTables.Controls.Add(dgvTables);
                tabControl.TabPages.Add(tabTables);

                // TAB 2: Indexes
                var tabIndexes = new TabPage("📑 Index Bloat");
                // A fixed 35-pixel row holds the info label and button, and the grid takes the
                // rest; the transactions tab below uses the same two-row layout.
                var layoutIdx = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
                layoutIdx.RowStyles.Add(new RowStyle(SizeType.Absolute, 35f));
                layoutIdx.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                var panelIdxTop = new FlowLayoutPanel { Dock = DockStyle.Fill };
                var lblIdxInfo = new Label { Text = "💡 Index bloat reprezintă 60-70% din problema de performanță!", AutoSize = true, ForeColor = Color.DarkBlue, Padding = new Padding(5, 8, 0, 0) };
                // Starts disabled; ctx receives this button and also handles
                // dgvIndexes.SelectionChanged.
                var btnReindexSelected = new Button { Text = "🔄 Reindex Selectat", Width = 130, Height = 26, Enabled = false };
                panelIdxTop.Controls.AddRange(new Control[] { lblIdxInfo, btnReindexSelected });
                layoutIdx.Controls.Add(panelIdxTop, 0, 0);
                // Full-row selection with MultiSelect off means at most one index row is selected
                // at a time.
                var dgvIndexes = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
                dgvIndexes.Columns.Add("Schema", "Schema");
                dgvIndexes.Columns.Add("IndexName", "Index");
                dgvIndexes.Columns.Add("TableName", "Tabelă");
                dgvIndexes.Columns.Add("IndexSize", "Dimensiune");
                dgvIndexes.Columns.Add("BloatPct", "Bloat %");
                dgvIndexes.Columns.Add("IndexType", "Tip");
                // Fill weights are relative, not percentages: these six sum to 94, so IndexName
                // gets 25/94, about 27% of the width.
                dgvIndexes.Columns["Schema"].FillWeight = 12;
                dgvIndexes.Columns["IndexName"].FillWeight = 25;
                dgvIndexes.Columns["TableName"].FillWeight = 20;
                dgvIndexes.Columns["IndexSize"].FillWeight = 13;
                dgvIndexes.Columns["BloatPct"].FillWeight = 12;
                dgvIndexes.Columns["IndexType"].FillWeight = 12;
                layoutIdx.Controls.Add(dgvIndexes, 0, 1);
                tabIndexes.Controls.Add(layoutIdx);
                tabControl.TabPages.Add(tabIndexes);

                // TAB 3: Long Transactions
                var tabTrans = new TabPage("⏱️ Tranzacții Blocante");
                var layoutTrans = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
                layoutTrans.RowStyles.Add(new RowStyle(SizeType.Absolute, 35f));
                layoutTrans.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                var panelTransTop = new FlowLayoutPanel { Dock = DockStyle.Fill };
                var lblTransInfo = new Label { Text = "⚠️ Tranzacțiile lungi blochează VACUUM și cauzează bloat!", AutoSize = true, ForeColor = Color.DarkRed, Padding = new Padding(5, 8, 0, 0) };
                // Refresh is the only enabled button in this tab at start; it is routed to
                // ctx.OnRefreshTransactionsClick.
                var btnRefreshTrans = new Button { Text = "🔄 Refresh", Width = 80, Height = 26 };
                var btnDetailsTrans = new Button { Text = "🔍 Detalii", Width = 80, Height = 26, Enabled = false };
                // Kill starts disabled and is tinted MistyRose to stand apart; together with
                // Details, it is passed both to LoadTransactions and to ctx.
                var btnKillTrans = new Button { Text = "💀 Termină Tranzacție", Width = 140, Height = 26, Enabled = false, BackColor = Color.MistyRose };
                panelTransTop.Controls.AddRange(new Control[] { lblTransInfo, btnRefreshTrans, btnDetailsTrans, btnKillTrans });
                layoutTrans.Controls.Add(panelTransTop, 0, 0);
                var dgvTransactions = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
                dgvTransactions.Columns.Add("PID", "PID");
                dgvTransactions.Columns.Add("User", "Utilizator");
                dgvTransactions.Columns.Add("Database", "Bază Date");
                dgvTransactions.Columns.Add("AppName", "Aplicație");
                dgvTransactions.Columns.Add("ClientAddr", "Client IP");
                dgvTransactions.Columns.Add("State", "Stare");
                dgvTransactions.Columns.Add("WaitEvent", "Wait Event");
                dgvTransactions.Columns.Add("Duration", "Durată");
                dgvTransactions.Columns.Add("Query", "Query");
                // These nine weights sum to 100, so each equals that column's percent of the grid
                // width, for example 24% for Query.
                dgvTransactions.Columns["PID"].FillWeight = 6;
                dgvTransactions.Columns["User"].FillWeight = 10;
                dgvTransactions.Columns["Database"].FillWeight = 10;
                dgvTransactions.Columns["AppName"].FillWeight = 12;
                dgvTransactions.Columns["ClientAddr"].FillWeight = 10;
                dgvTransactions.Columns["State"].FillWeight = 10;
                dgvTransactions.Columns["WaitEvent"].FillWeight = 10;
                dgvTransactions.Columns["Duration"].FillWeight = 8;
                dgvTransactions.Columns["Query"].FillWeight = 24;
                layoutTrans.Controls.Add(dgvTransactions, 0, 1);
                tabTrans.Controls.Add(layoutTrans);
                tabControl.TabPages.Add(tabTrans);

                // TAB 4: Autovacuum Settings
                var tabAuto = new TabPage("⚙️ Config Autovacuum");
                var layoutAuto = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 3, ColumnCount = 1 };
                // The rows hold the 140-pixel settings group, the 42-pixel stats warning and
                // ANALYZE buttons, and the grid in the remaining space; the Controls.Add calls
                // further down place them in that order.
                layoutAuto.RowStyles.Add(new RowStyle(SizeType.Absolute, 140f));
                layoutAuto.RowStyles.Add(new RowStyle(SizeType.Absolute, 42f));
                layoutAuto.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));

                // Control panel for a selected table
                var grpTableSettings = new GroupBox { Text = "Configurare Autovacuum pentru Tabela Selectată", Dock = DockStyle.Fill, Padding = new Padding(10) };
                // Despite its name this is a 4-column, 3-row grid: label and value pairs fill
                // columns 0-1 and 2-3 on the first two rows, then the apply button spans columns
                // 0-1 and the status label spans 2-3.
                var lblASettings = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 3 };

                var lblThreshold = new Label { Text = "Vacuum Threshold:", AutoSize = true, Padding = new Padding(0, 5, 0, 0) };
                // The threshold is a whole number from 0 to 100000 and starts at 50.
                var numAvThreshold = new NumericUpDown { Minimum = 0, Maximum = 100000, Value = 50, Width = 80 };
                var lblScale = new Label { Text = "Scale Factor:", AutoSize = true, Padding = new Padding(15, 5, 0, 0) };
                // The scale factor is a decimal from 0 to 1, shown to three places, stepping by
                // 0.01 and starting at 0.01.
                var numAvScaleFactor = new NumericUpDown { Minimum = 0, Maximum = 1, DecimalPlaces = 3, Increment = 0.01M, Value = 0.01M, Width = 80 };

                var lblDelay = new Label { Text = "Cost Delay (ms):", AutoSize = true, Padding = new Padding(0, 5, 0, 0) };
                // The cost delay runs from 0 to 100 and starts at 2; the cost limit below runs
                // from 1 to 10000 and starts at 1000.
                var numAvCostDelay = new NumericUpDown { Minimum = 0, Maximum = 100, Value = 2, Width = 80 };
                var lblCostLimit = new Label { Text = "Cost Limit:", AutoSize = true, Padding = new Padding(15, 5, 0, 0) };
                var numAvCostLimit = new NumericUpDown { Minimum = 1, Maximum = 10000, Value = 1000, Width = 80 };

                // Starts disabled, and the gray status text asks for a row in the Tabele Bloat
                // tab; both controls are handed to ctx, which also handles
                // dgvTables.SelectionChanged.
                var btnApplyAutovacuum = new Button { Text = "✅ Aplică pe Tabela Selectată", Width = 200, Height = 28, Enabled = false };
                var lblAvStatus = new Label { Text = "Selectați o tabelă din tab-ul 'Tabele Bloat' pentru a configura.", AutoSize = true, ForeColor = Color.Gray, Padding = new Padding(10, 8, 0, 0) };

                lblASettings.Controls.Add(lblThreshold, 0, 0);
                lblASettings.Controls.Add(numAvThreshold, 1, 0);
                lblASettings.Controls.Add(lblScale, 2, 0);
                lblASettings.Controls.Add(numAvScaleFactor, 3, 0);
                lblASettings.Controls.Add(lblDelay, 0, 1);
                lblASettings.Controls.Add(numAvCostDelay, 1, 1);
                lblASettings.Controls.Add(lblCostLimit, 2, 1);
                lblASettings.Controls.Add(numAvCostLimit, 3, 1);
                lblASettings.Controls.Add(btnApplyAutovacuum, 0, 2);
                lblASettings.SetColumnSpan(btnApplyAutovacuum, 2);
                lblASettings.Controls.Add(lblAvStatus, 2, 2);
                lblASettings.SetColumnSpan(lblAvStatus, 2);

                grpTableSettings.Controls.Add(lblASettings);
                layoutAuto.Controls.Add(grpTableSettings, 0, 0);

                // Warning and action panel
                var dgvAutovacuum = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
                dgvAutovacuum.Columns.Add("Schema", "Schema");
                dgvAutovacuum.Columns.Add("Table", "Tabelă");
                dgvAutovacuum.Columns.Add("Stare", "Stare Stats");
                dgvAutovacuum.Columns.Add("Rows", "Rânduri (live)");
                dgvAutovacuum.Columns.Add("Threshold", "Threshold");
                dgvAutovacuum.Columns.Add("ScaleFactor", "Scale Factor");
                dgvAutovacuum.Columns.Add("LastVacuum", "Ultimul Vacuum");
                dgvAutovacuum.Columns.Add("LastAnalyze", "Ultimul Analyze");

                // WrapContents false keeps the warning and both buttons on one line; if they are
                // wider than the row, they are clipped instead of wrapped.
                var panelAvBottom = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight, Padding = new Padding(4, 6, 0, 0), WrapContents = false };
                // The placeholder text stays until something replaces it; the label is passed to
                // LoadAutovacuumSettings through ctx.loadAutovacuumSettings.
                var lblStatsWarning = new Label { Text = "Scanare statistici...", AutoSize = true, Padding = new Padding(0, 6, 12, 0), Font = new Font(this.Font, FontStyle.Bold) };
                var btnAnalyzeSelected = new Button { Text = "📊 ANALYZE tabela selectată", Width = 200, Height = 28, Enabled = false };
                var btnAnalyzeCritical = new Button { Text = "⛔ ANALYZE toate criticele", Width = 200, Height = 28, Enabled = false, BackColor = Color.MistyRose };
                panelAvBottom.Controls.Add(lblStatsWarning);
                panelAvBottom.Controls.Add(btnAnalyzeSelected);
                panelAvBottom.Controls.Add(btnAnalyzeCritical);

                // One list instance is shared through the closures: LoadAutovacuumSettings and
                // BtnAnalyzeCritical_Click both receive it, so the click handler sees the list as
                // it stands when it runs.
                var criticalTables = new List<(string schema, string table)>();

                // The grid was created before the bottom panel but goes into row 2, below it.
                layoutAuto.Controls.Add(panelAvBottom, 0, 1);
                layoutAuto.Controls.Add(dgvAutovacuum, 0, 2);

                tabAuto.Controls.Add(layoutAuto);
                tabControl.TabPages.Add(tabAuto);

                mainLayout.Controls.Add(tabControl, 0, 2);

                // === PROGRESS ===
                var progressPanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
                var lblCurrentTable = new Label { Text = "-", Dock = DockStyle.Fill };
                var lblProgressPct = new Label { Text = "0%", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight };
                var progressBar = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Continuous };
                progressPanel.Controls.Add(lblCurrentTable, 0, 0);
                progressPanel.Controls.Add(lblProgressPct, 1, 0);
                progressPanel.Controls.Add(progressBar, 0, 1);
                progressPanel.SetColumnSpan(progressBar, 2);
                progressPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70));
                progressPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30));
                mainLayout.Controls.Add(progressPanel, 0, 3);

                // === STATUS ===
                var lblStatus = new Label { Text = "Apăsați '🔍 Scanare' pentru a analiza baza de date.", Dock = DockStyle.Fill };
                mainLayout.Controls.Add(lblStatus, 0, 4);

                formCompactare.Controls.Add(mainLayout);

                // === HANDLERS: one FereastraCompactare holds the window's state; its handlers do every job ===
                var ctx = new FereastraCompactare
                {
                    formPrincipala = this, formCompactare = formCompactare, schemaSelectata = schemaSelectata,
                    numMinBloat = numMinBloat, chkProcessIndexes = chkProcessIndexes, chkDryRun = chkDryRun, chkForceDeps = chkForceDeps,
                    btnScan = btnScan, btnCompact = btnCompact, btnReindex = btnReindex, btnReindexSelected = btnReindexSelected,
                    btnCancel = btnCancel, btnCleanupTemp = btnCleanupTemp, lblTempWarning = lblTempWarning,
                    dgvTables = dgvTables, dgvIndexes = dgvIndexes, dgvTransactions = dgvTransactions,
                    btnDetailsTrans = btnDetailsTrans, btnKillTrans = btnKillTrans,
                    numAvThreshold = numAvThreshold, numAvScaleFactor = numAvScaleFactor, numAvCostDelay = numAvCostDelay, numAvCostLimit = numAvCostLimit,
                    btnApplyAutovacuum = btnApplyAutovacuum, lblAvStatus = lblAvStatus,
                    lblCurrentTable = lblCurrentTable, lblProgressPct = lblProgressPct, progressBar = progressBar, lblStatus = lblStatus
                };
                // Each of these delegates reads ctx.directConn, the totals and the bloated lists
                // through ctx when it is called rather than now, so values that ctx sets after
                // this point are the ones used. The gauge callback pairs UpdateGaugeImage with
                // getGradientColor for whichever PictureBox it is given.
                ctx.updateDashboard = () => UpdateDashboardGraficar(ctx.directConn, ctx.totalTablesInSchema, ctx.bloatedTables, lblTableBloatText,
                    (pb, percent) => UpdateGaugeImage(pb, percent, getGradientColor), pbTableBloat, ctx.totalIndexesInSchema, ctx.bloatedIndexes,
                    lblIndexBloatText, pbIndexBloat, lblLongTransText, pbLongTrans, lblConnText, pbConnections);
                // The same late binding applies here: ctx.directConn is read on every call, so a
                // connection set later is used, and a null field is passed on as null.
                ctx.loadTransactions = () => LoadTransactions(dgvTransactions, btnKillTrans, btnDetailsTrans, lblStatus, ctx.directConn);
                ctx.loadAutovacuumSettings = () => LoadAutovacuumSettings(dgvAutovacuum, criticalTables, lblStatsWarning, btnAnalyzeCritical, ctx.directConn, lblStatus);
                ctx.detectTempElements = () => DetectTempElements(ctx.tempElements, btnCleanupTemp, lblTempWarning, ctx.directConn);
                // Wraps RuleazaAnalyze with ctx.directConn and ctx.loadAutovacuumSettings, both
                // read when an ANALYZE runs; it goes only to the two ANALYZE button handlers, not
                // to ctx.
                Func<List<(string Schema, string TableName)>, Task> ruleazaAnalyze = tinte => RuleazaAnalyze(tinte, ctx.directConn, ctx.loadAutovacuumSettings);

                // The lambda adapts the parameterless ScanDatabaseAsync to the Click signature.
                btnScan.Click += (s, ev) => ctx.ScanDatabaseAsync();
                btnCompact.Click += ctx.BtnCompactTable_Click;
                btnReindex.Click += ctx.BtnReindex_Click;
                btnReindexSelected.Click += ctx.btnReindexSelected_Click;
                btnCancel.Click += ctx.OnCancelClick;
                btnCleanupTemp.Click += ctx.btnCurataTemp_Click;
                chkDryRun.CheckedChanged += ctx.OnDryRunCheckedChanged;
                dgvTables.SelectionChanged += ctx.OnTableSelectionChanged;
                dgvIndexes.SelectionChanged += ctx.OnIndexSelectionChanged;
                btnRefreshTrans.Click += ctx.OnRefreshTransactionsClick;
                btnDetailsTrans.Click += ctx.OnTransactionDetailsClick;
                btnKillTrans.Click += ctx.BtnKillTrans_Click;
                dgvTransactions.SelectionChanged += ctx.OnTransactionSelectionChanged;
                // The transactions grid handles both SelectionChanged and CurrentCellChanged, so
                // moving to another row can raise both handlers.
                dgvTransactions.CurrentCellChanged += ctx.OnTransactionRowChanged;
                dgvTransactions.CellDoubleClick += ctx.OnTransactionCellDoubleClick;
                btnApplyAutovacuum.Click += ctx.btnAplicaAutovacuum_Click;
                // The autovacuum grid and its two buttons are wired by lambdas to methods of this
                // form, not to ctx, and receive the controls they need as arguments.
                dgvAutovacuum.SelectionChanged += (s, ev) => DgvAutovacuum_SelectionChanged(s, ev, btnAnalyzeSelected, dgvAutovacuum, ctx.directConn);
                btnAnalyzeSelected.Click += (s, ev) => BtnAnalyzeSelected_Click(s, ev, dgvAutovacuum, btnAnalyzeSelected, btnAnalyzeCritical, formCompactare, ruleazaAnalyze);
                btnAnalyzeCritical.Click += (s, ev) => BtnAnalyzeCritical_Click(s, ev, criticalTables, btnAnalyzeSelected, btnAnalyzeCritical, formCompactare, ruleazaAnalyze);
                // FormClosing and Load are wired before ShowDialog, and Load fires only once the
                // dialog is shown, so every delegate on ctx is already assigned when
                // ctx.OnFormLoad runs.
                formCompactare.FormClosing += ctx.OnFormClosing;
                formCompactare.Load += ctx.OnFormLoad;
                // ShowDialog blocks until the window closes, so the finally block runs only after
                // the user is done with it.
                formCompactare.ShowDialog(this);
            }
            finally
            {
                // A form shown with ShowDialog is hidden, not disposed, when it closes, so this
                // call releases it and all of its child controls.
                formCompactare?.Dispose();
            }
        }
    }
}
