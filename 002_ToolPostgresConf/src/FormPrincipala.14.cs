using System.Data;
using System.Text;
using System.Runtime.InteropServices;
using System.Management;
using Npgsql;
namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        /// <summary>
        /// Builds the whole compaction window in code. Every piece of state lives in locals
        /// captured by the lambdas below, so the handlers share one compactor, one cancellation
        /// source and one set of scan results for as long as the window is open.
        /// </summary>
        private async void btnCompactare_Click(object sender, EventArgs e)
        {
            // The form is created before the try so that the finally block can always dispose it,
            // even if building the layout throws.
            Form formCompactare = new Form();
            try
            {
            string schemaSelectata = comboBoxFirme.SelectedItem?.ToString() ?? "";
            // The handlers replace or clear compactor: Scan, Compact, Reindex All and temp cleanup
            // each create a new one, and Cancel sets it to null. While it is null, the loaders and
            // most buttons return without doing anything.
            var compactor = (PgCompactTable.CompactTable?)null;
            // A new cts is created at the start of each long operation and disposed and nulled in
            // its finally, so Cancel has an effect only while an operation is running.
            var cts = (CancellationTokenSource?)null;
            List<PgCompactTable.TableBloatInfo> bloatedTables = new();
            List<PgCompactTable.IndexBloatInfo> bloatedIndexes = new();
            // These totals are the denominators of the dashboard gauges. They stay 0 until the
            // first scan.
            int totalTablesInSchema = 0, totalIndexesInSchema = 0;
            List<string> compactWarnings = new(), compactErrors = new();
            NpgsqlConnection? directConn = null;

            formCompactare.Text = "Compactare & Monitorizare PostgreSQL";
            formCompactare.Size = new Size(1250, 750);
            formCompactare.StartPosition = FormStartPosition.CenterParent;
            formCompactare.MinimumSize = new Size(1050, 600);

            var mainLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, Padding = new Padding(10) };
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 75f));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 80f));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 55f));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 25f));

            // === DASHBOARD SUMMARY ===
            var pnlDashboard = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(245, 247, 250) };
            var flowGauges = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(5) };

            var lblDashTitle = new Label { Text = "📊 Sănătate Bază de Date:", AutoSize = true, Font = new Font(Font.FontFamily, 10, FontStyle.Bold), Padding = new Padding(5, 12, 15, 0) };

            // Draws an empty gauge, a light gray arc that starts at 135 degrees and sweeps 270,
            // which leaves a gap at the bottom of the 44x44 image.
            Func<PictureBox> createGaugePb = () => {
                var pb = new PictureBox { Width = 44, Height = 44, Location = new Point(5, 5), BackColor = Color.Transparent };
                var bmp = new Bitmap(44, 44);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    using (var p = new Pen(Color.LightGray, 6)) { g.DrawArc(p, 4, 4, 35, 35, 135, 270); }
                }
                pb.Image = bmp;
                return pb;
            };

            // Maps 0..100 to green, then yellow, then red, clamping first. For example, 0 gives
            // (0,200,0), 50 gives (255,200,0), 75 gives (255,100,0) and 100 gives (255,0,0). The
            // value named blue goes into the second (green) component.
            Func<double, Color> getGradientColor = (percent) => {
                percent = Math.Max(0, Math.Min(100, percent));
                if (percent <= 50)
                    return Color.FromArgb((int)(255 * (percent / 50.0)), 200, 0);
                int blue = (int)(200 * (1.0 - (percent - 50) / 50.0));
                return Color.FromArgb(255, blue, 0);
            };

            // Redraws the whole bitmap on every update. The colored sweep is proportional to the
            // value over the 270 degree track, so 40% gives 108 degrees.
            Action<PictureBox, double> updateGauge = (pb, percent) => {
                var bmp = new Bitmap(44, 44);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    using (var p = new Pen(Color.LightGray, 6)) { g.DrawArc(p, 4, 4, 35, 35, 135, 270); }
                    using (var p2 = new Pen(getGradientColor(percent), 6)) { g.DrawArc(p2, 4, 4, 35, 35, 135, (float)(270 * percent / 100.0)); }
                    string pctText = percent.ToString("F0") + "%";
                    var font = new Font(Font.FontFamily, 7, FontStyle.Bold);
                    var sz = g.MeasureString(pctText, font);
                    // The +6 offset moves the text below center, toward the open gap of the arc.
                    g.DrawString(pctText, font, Brushes.Black, (44 - sz.Width) / 2, (44 - sz.Height) / 2 + 6);
                }
                // The previous bitmap is disposed before it is replaced, so repeated updates do
                // not pile up images.
                pb.Image?.Dispose();
                pb.Image = bmp;
            };

            var pnlTableBloat = new Panel { Width = 150, Height = 58, BackColor = Color.White, Margin = new Padding(3) };
            // The border is drawn at Width-1 and Height-1 so the right and bottom edges fall
            // inside the panel and are not clipped.
            pnlTableBloat.Paint += (s, e) => { using var p = new Pen(Color.FromArgb(200, 200, 200)); e.Graphics.DrawRectangle(p, 0, 0, pnlTableBloat.Width - 1, pnlTableBloat.Height - 1); };
            var pbTableBloat = createGaugePb();
            var lblTableBloatText = new Label { Text = "Table Bloat\n--", Location = new Point(52, 12), AutoSize = true, Font = new Font(Font.FontFamily, 9) };
            pnlTableBloat.Controls.AddRange(new Control[] { pbTableBloat, lblTableBloatText });

            var pnlIndexBloat = new Panel { Width = 150, Height = 58, BackColor = Color.White, Margin = new Padding(3) };
            pnlIndexBloat.Paint += (s, e) => { using var p = new Pen(Color.FromArgb(200, 200, 200)); e.Graphics.DrawRectangle(p, 0, 0, pnlIndexBloat.Width - 1, pnlIndexBloat.Height - 1); };
            var pbIndexBloat = createGaugePb();
            var lblIndexBloatText = new Label { Text = "Index Bloat\n--", Location = new Point(52, 12), AutoSize = true, Font = new Font(Font.FontFamily, 9) };
            pnlIndexBloat.Controls.AddRange(new Control[] { pbIndexBloat, lblIndexBloatText });

            var pnlLongTrans = new Panel { Width = 160, Height = 58, BackColor = Color.White, Margin = new Padding(3) };
            pnlLongTrans.Paint += (s, e) => { using var p = new Pen(Color.FromArgb(200, 200, 200)); e.Graphics.DrawRectangle(p, 0, 0, pnlLongTrans.Width - 1, pnlLongTrans.Height - 1); };
            var pbLongTrans = createGaugePb();
            var lblLongTransText = new Label { Text = "Tranzactii\nLungi: --", Location = new Point(52, 12), AutoSize = true, Font = new Font(Font.FontFamily, 9) };
            pnlLongTrans.Controls.AddRange(new Control[] { pbLongTrans, lblLongTransText });

            var pnlConnections = new Panel { Width = 160, Height = 58, BackColor = Color.White, Margin = new Padding(3) };
            pnlConnections.Paint += (s, e) => { using var p = new Pen(Color.FromArgb(200, 200, 200)); e.Graphics.DrawRectangle(p, 0, 0, pnlConnections.Width - 1, pnlConnections.Height - 1); };
            var pbConnections = createGaugePb();
            var lblConnText = new Label { Text = "Conexiuni\n--", Location = new Point(52, 12), AutoSize = true, Font = new Font(Font.FontFamily, 9) };
            pnlConnections.Controls.AddRange(new Control[] { pbConnections, lblConnText });

            flowGauges.Controls.AddRange(new Control[] { lblDashTitle, pnlTableBloat, pnlIndexBloat, pnlLongTrans, pnlConnections });
            pnlDashboard.Controls.Add(flowGauges);
            mainLayout.Controls.Add(pnlDashboard, 0, 0);

            // === TOP CONTROLS ===
            var topPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
            // An empty schema is shown as "(toate)". The same empty string is passed to every scan
            // and load below.
            var lblSchema = new Label { Text = $"Schema: {(string.IsNullOrEmpty(schemaSelectata) ? "(toate)" : schemaSelectata)}", AutoSize = true, Font = new Font(this.Font, FontStyle.Bold), Padding = new Padding(0, 8, 15, 0) };
            var lblMinBloat = new Label { Text = "Min Bloat %:", AutoSize = true, Padding = new Padding(0, 8, 5, 0) };
            // This value is used in two forms: divided by 100 as a decimal fraction (20 becomes
            // 0.20) and also as an integer percent (20).
            var numMinBloat = new NumericUpDown { Value = 20, Minimum = 1, Maximum = 100, Width = 55 };
            var chkProcessIndexes = new CheckBox { Text = "Reindexare", Checked = true, Padding = new Padding(15, 5, 0, 0) };
            // Analysis-only mode is on by default, so the first press of the compact button makes
            // no changes.
            var chkDryRun = new CheckBox { Text = "Doar analiză", Checked = true, Padding = new Padding(10, 5, 0, 0) };
            var chkForceDeps = new CheckBox { Text = "Forțează dependințe", Checked = false, Padding = new Padding(10, 5, 0, 0) };
            var toolTipForceDeps = new ToolTip();
            toolTipForceDeps.SetToolTip(chkForceDeps, "Dezactivează temporar foreign key-urile care blochează compactarea/reindexarea,\napoi le recreează automat după finalizare.");
            var btnScan = new Button { Text = "🔍 Scanare", Width = 100, Height = 28 };
            var btnCompact = new Button { Text = "▶ Compactare", Width = 100, Height = 28, Enabled = false };
            var btnReindex = new Button { Text = "🔄 Reindex", Width = 85, Height = 28, Enabled = false };
            var btnCancel = new Button { Text = "⏹ Anulare", Width = 85, Height = 28, Enabled = false };
            var btnCleanupTemp = new Button { Text = "🧹 Curăță Temp", Width = 110, Height = 28, Enabled = false };
            var lblTempWarning = new Label { Text = "", AutoSize = true, ForeColor = Color.DarkRed, Padding = new Padding(5, 8, 0, 0), Visible = false, MinimumSize = new Size(120, 0) };
            var tempElements = new List<(string type, string name, bool isCandidate, string reason)>();
            topPanel.Controls.AddRange(new Control[] { lblSchema, lblMinBloat, numMinBloat, chkProcessIndexes, chkDryRun, chkForceDeps, btnScan, btnCompact, btnReindex, btnCancel, btnCleanupTemp, lblTempWarning });
            mainLayout.Controls.Add(topPanel, 0, 1);

            // === TAB CONTROL ===
            var tabControl = new TabControl { Dock = DockStyle.Fill };

            // TAB 1: Tables
            var tabTables = new TabPage("📋 Tabele Bloat");
            var dgvTables = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
            dgvTables.Columns.Add("Schema", "Schema");
            dgvTables.Columns.Add("Table", "Tabelă");
            dgvTables.Columns.Add("Size", "Dimensiune");
            dgvTables.Columns.Add("BloatPct", "Bloat %");
            dgvTables.Columns.Add("Reclaim", "Recuperabil");
            dgvTables.Columns.Add("Rows", "Rânduri");
            dgvTables.Columns.Add("DeadTuples", "Dead Tuples");
            dgvTables.Columns["Table"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            tabTables.Controls.Add(dgvTables);
            tabControl.TabPages.Add(tabTables);

            // TAB 2: Indexes
            var tabIndexes = new TabPage("📑 Index Bloat");
            var layoutIdx = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, ColumnCount = 1 };
            layoutIdx.RowStyles.Add(new RowStyle(SizeType.Absolute, 35f));
            layoutIdx.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            var panelIdxTop = new FlowLayoutPanel { Dock = DockStyle.Fill };
            var lblIdxInfo = new Label { Text = "💡 Index bloat reprezintă 60-70% din problema de performanță!", AutoSize = true, ForeColor = Color.DarkBlue, Padding = new Padding(5, 8, 0, 0) };
            var btnReindexSelected = new Button { Text = "🔄 Reindex Selectat", Width = 130, Height = 26, Enabled = false };
            panelIdxTop.Controls.AddRange(new Control[] { lblIdxInfo, btnReindexSelected });
            layoutIdx.Controls.Add(panelIdxTop, 0, 0);
            var dgvIndexes = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            dgvIndexes.Columns.Add("Schema", "Schema");
            dgvIndexes.Columns.Add("IndexName", "Index");
            dgvIndexes.Columns.Add("TableName", "Tabelă");
            dgvIndexes.Columns.Add("IndexSize", "Dimensiune");
            dgvIndexes.Columns.Add("BloatPct", "Bloat %");
            dgvIndexes.Columns.Add("IndexType", "Tip");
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
            var btnRefreshTrans = new Button { Text = "🔄 Refresh", Width = 80, Height = 26 };
            var btnDetailsTrans = new Button { Text = "🔍 Detalii", Width = 80, Height = 26, Enabled = false };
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
            layoutAuto.RowStyles.Add(new RowStyle(SizeType.Absolute, 140f));
            layoutAuto.RowStyles.Add(new RowStyle(SizeType.Absolute, 42f));
            layoutAuto.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));

            // Control panel for a selected table
            var grpTableSettings = new GroupBox { Text = "Configurare Autovacuum pentru Tabela Selectată", Dock = DockStyle.Fill, Padding = new Padding(10) };
            // A 4x3 grid: two label and input pairs on each of the first two rows, then the apply
            // button and the status label, each spanning two columns.
            var lblASettings = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 3 };

            var lblThreshold = new Label { Text = "Vacuum Threshold:", AutoSize = true, Padding = new Padding(0, 5, 0, 0) };
            var numAvThreshold = new NumericUpDown { Minimum = 0, Maximum = 100000, Value = 50, Width = 80 };
            var lblScale = new Label { Text = "Scale Factor:", AutoSize = true, Padding = new Padding(15, 5, 0, 0) };
            var numAvScaleFactor = new NumericUpDown { Minimum = 0, Maximum = 1, DecimalPlaces = 3, Increment = 0.01M, Value = 0.01M, Width = 80 };

            var lblDelay = new Label { Text = "Cost Delay (ms):", AutoSize = true, Padding = new Padding(0, 5, 0, 0) };
            var numAvCostDelay = new NumericUpDown { Minimum = 0, Maximum = 100, Value = 2, Width = 80 };
            var lblCostLimit = new Label { Text = "Cost Limit:", AutoSize = true, Padding = new Padding(15, 5, 0, 0) };
            var numAvCostLimit = new NumericUpDown { Minimum = 1, Maximum = 10000, Value = 1000, Width = 80 };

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

            var panelAvBottom = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight, Padding = new Padding(4, 6, 0, 0), WrapContents = false };
            var lblStatsWarning = new Label { Text = "Scanare statistici...", AutoSize = true, Padding = new Padding(0, 6, 12, 0), Font = new Font(this.Font, FontStyle.Bold) };
            var btnAnalyzeSelected = new Button { Text = "📊 ANALYZE tabela selectată", Width = 200, Height = 28, Enabled = false };
            var btnAnalyzeCritical = new Button { Text = "⛔ ANALYZE toate criticele", Width = 200, Height = 28, Enabled = false, BackColor = Color.MistyRose };
            panelAvBottom.Controls.Add(lblStatsWarning);
            panelAvBottom.Controls.Add(btnAnalyzeSelected);
            panelAvBottom.Controls.Add(btnAnalyzeCritical);

            var criticalTables = new List<(string schema, string table)>();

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

            // === DASHBOARD & DATA LOADING ===
            Func<Task> updateDashboard = async () =>
            {
                // Gauge percent is the share of objects over the threshold. For example, 5 bloated
                // out of 40 tables gives 12.5%. A total of 0 gives 0 instead of dividing by zero.
                double pctTabele = totalTablesInSchema > 0 ? bloatedTables.Count * 100.0 / totalTablesInSchema : 0;
                double pctIndexuri = totalIndexesInSchema > 0 ? bloatedIndexes.Count * 100.0 / totalIndexesInSchema : 0;
                updateGauge(pbTableBloat, pctTabele);
                lblTableBloatText.Text = $"Table Bloat\n{bloatedTables.Count}/{totalTablesInSchema}";
                updateGauge(pbIndexBloat, pctIndexuri);
                lblIndexBloatText.Text = $"Index Bloat\n{bloatedIndexes.Count}/{totalIndexesInSchema}";
                // The bloat gauges update even before a scan. The connection gauge needs a
                // compactor, and any failure there resets it to "--".
                if (compactor == null) return;
                try
                {
                    var (active, max) = await compactor.GetConnectionStats();
                    updateGauge(pbConnections, max > 0 ? active * 100.0 / max : 0);
                    lblConnText.Text = $"Conexiuni\n{active}/{max}";
                }
                catch { lblConnText.Text = "Conexiuni\n--"; }
            };

            // On success the shared list is replaced, and the cleanup handler later reads it. The
            // cleanup button is enabled only when at least one element was found.
            Func<Task> detectTempElements = async () =>
            {
                if (compactor == null) return;
                try
                {
                    var elemente = await compactor.DetectTempElements();
                    tempElements.Clear();
                    tempElements.AddRange(elemente);
                    lblTempWarning.Text = tempElements.Count > 0 ? $"⚠ {tempElements.Count} elemente temporare" : "";
                    lblTempWarning.Visible = tempElements.Count > 0;
                    btnCleanupTemp.Enabled = tempElements.Count > 0;
                }
                catch (Exception ex) { lblTempWarning.Text = $"✗ {ex.Message}"; lblTempWarning.Visible = true; }
            };

            Func<Task> loadTransactions = async () =>
            {
                if (compactor == null) return;
                try
                {
                    var tranzactii = await compactor.GetLongTransactions();
                    dgvTransactions.Rows.Clear();
                    foreach (var t in tranzactii) dgvTransactions.Rows.Add(t.pid, t.usename, t.datname, t.application_name, t.client_addr, t.state, t.wait_event, t.duration, t.query);
                    // Each long transaction adds 10% to the gauge, capped at 100. For example, 3
                    // transactions give 30%, and 12 give 100%.
                    updateGauge(pbLongTrans, Math.Min(100, tranzactii.Count * 10.0));
                    lblLongTransText.Text = $"Tranzactii\nLungi: {tranzactii.Count}";
                }
                catch (Exception ex) { lblStatus.Text = $"✗ Eroare: {ex.Message}"; }
            };

            Func<Task> loadAutovacuumSettings = async () =>
            {
                if (compactor == null) return;
                try
                {
                    var setari = await compactor.GetAutovacuumStats(schemaSelectata);
                    dgvAutovacuum.Rows.Clear();
                    // The critical list is rebuilt on every load. Because the "all critical"
                    // button passes this same list object, a reload during an ANALYZE changes what
                    // that run sees.
                    criticalTables.Clear();
                    foreach (var a in setari)
                    {
                        dgvAutovacuum.Rows.Add(a.schemaname, a.relname, a.stare, a.n_live_tup, a.threshold, a.scale_factor, a.last_vacuum, a.last_analyze);
                        if (a.critica) criticalTables.Add((a.schemaname, a.relname));
                    }
                    lblStatsWarning.Text = criticalTables.Count > 0 ? $"⛔ {criticalTables.Count} tabele cu statistici critice" : "✅ Statistici OK";
                    lblStatsWarning.ForeColor = criticalTables.Count > 0 ? Color.DarkRed : Color.DarkGreen;
                    btnAnalyzeCritical.Enabled = criticalTables.Count > 0;
                }
                catch (Exception ex) { lblStatsWarning.Text = $"✗ Eroare: {ex.Message}"; }
            };

            // === RULE ANALYZE ===
            Func<List<(string schema, string table)>, Task> ruleazaAnalyze = async (tabele) =>
            {
                // An empty list or a missing compactor returns with no UI change.
                if (compactor == null || tabele.Count == 0) return;
                dgvAutovacuum.Invoke(() => { progressBar.Value = 0; lblCurrentTable.Text = "Analyze-uri în curs..."; lblProgressPct.Text = "0%"; });
                // The ANALYZE calls run on the thread pool. Each progress message is marshaled
                // back to the UI thread through Invoke.
                long exa = await Task.Run(async () => await compactor.RuleazaAnalyzeManual(tabele, msg =>
                {
                    dgvAutovacuum.Invoke(() => lblCurrentTable.Text = msg);
                }));
                dgvAutovacuum.Invoke(() => { progressBar.Value = progressBar.Maximum; lblProgressPct.Text = "100%"; lblStatus.Text = $"✅ ANALYZE terminat pentru {tabele.Count} tabele!"; MessageBox.Show($"ANALYZE terminat pentru {tabele.Count} tabele.", "Succes", MessageBoxButtons.OK, MessageBoxIcon.Information); });
                // Refresh automat după ANALYZE
                _ = loadAutovacuumSettings();
            };

            dgvAutovacuum.SelectionChanged += (s, ev) =>
            {
                bool has = dgvAutovacuum.SelectedRows.Count > 0;
                // Both buttons need a selected row and an existing compactor.
                btnAnalyzeSelected.Enabled = btnApplyAutovacuum.Enabled = has && compactor != null;
                if (has) lblAvStatus.Text = $"Tabela selectată: {dgvAutovacuum.SelectedRows[0].Cells["Schema"].Value}.{dgvAutovacuum.SelectedRows[0].Cells["Table"].Value}";
            };

            btnAnalyzeSelected.Click += async (s, ev) =>
            {
                if (compactor == null || dgvAutovacuum.SelectedRows.Count == 0) return;
                // Schema and Table cells are assumed non-null for every row the loader adds.
                string sch = dgvAutovacuum.SelectedRows[0].Cells["Schema"].Value.ToString()!;
                string tbl = dgvAutovacuum.SelectedRows[0].Cells["Table"].Value.ToString()!;
                await ruleazaAnalyze([(sch, tbl)]);
            };

            btnAnalyzeCritical.Click += async (s, ev) =>
            {
                if (compactor == null || criticalTables.Count == 0) return;
                await ruleazaAnalyze(criticalTables);
            };

            // === SCAN ===
            btnScan.Click += async (s, ev) =>
            {
                btnScan.Enabled = false; btnScan.Text = "Se scanează...";
                cts = new CancellationTokenSource();
                // Each scan creates a new compactor from the selected company item. The !
                // operators assume an item is selected.
                compactor = new PgCompactTable.CompactTable(comboBoxFirme.SelectedItem!.ToString()!);
                dgvTables.Rows.Clear(); dgvIndexes.Rows.Clear();
                _ = updateDashboard?.Invoke();
                try
                {
                    // The threshold goes in as both a fraction and a percent. The third tuple
                    // element is ignored.
                    var (bt, bi, _, tt, ti) = await compactor.ScanBloat(Convert.ToDecimal(numMinBloat.Value)/100, Convert.ToInt32(numMinBloat.Value), schemaSelectata, cts.Token);
                    bloatedTables = bt; bloatedIndexes = bi; totalTablesInSchema = tt; totalIndexesInSchema = ti;
                    dgvTables.Invoke(() => {
                        foreach (var t in bloatedTables) dgvTables.Rows.Add(t.schemaname, t.relname, t.size_pretty, t.bloat_pct.ToString("F1"), t.reclaimable_mb.ToString("F1") + " MB", t.live_rows, t.dead_rows);
                        // An index is labeled UNIQUE when its definition contains that text, and
                        // BTREE in every other case.
                        foreach (var i in bloatedIndexes) dgvIndexes.Rows.Add(i.schemaname, i.indexname, i.table_name, i.index_size, i.bloat_pct.ToString("F1"), i.indexdef.Contains("UNIQUE") ? "UNIQUE" : "BTREE");
                        lblStatus.Text = $"✓ {bloatedTables.Count} tabele bloat | {bloatedIndexes.Count} indexuri bloat";
                        btnScan.Enabled = true; btnScan.Text = "🔍 Scanare";
                        // Compact and Reindex Selected are both enabled if either grid has rows.
                        btnCompact.Enabled = btnReindexSelected.Enabled = dgvTables.Rows.Count > 0 || dgvIndexes.Rows.Count > 0;
                        _ = updateDashboard?.Invoke();
                        _ = detectTempElements?.Invoke();
                        _ = loadTransactions?.Invoke();
                        _ = loadAutovacuumSettings?.Invoke();
                    });
                }
                catch (Exception ex) { dgvTables.Invoke(() => { lblStatus.Text = $"✗ Eroare: {ex.Message}"; btnScan.Enabled = true; btnScan.Text = "🔍 Scanare"; }); }
                finally { cts?.Dispose(); cts = null; }
            };
            
            // === COMPACT ===
            btnCompact.Click += async (s, ev) =>
            {
                compactWarnings.Clear(); compactErrors.Clear();
                btnCompact.Enabled = btnReindexSelected.Enabled = btnReindex.Enabled = false;
                btnCancel.Enabled = true; progressBar.Value = 0; lblProgressPct.Text = "0%";
                cts = new CancellationTokenSource();
                // The compactor is recreated here, so a compact run does not depend on a prior
                // scan having created one.
                compactor = new PgCompactTable.CompactTable(comboBoxFirme.SelectedItem!.ToString()!);
                var ropts = new PgCompactTable.ReindexOptions {
                    Method = PgCompactTable.ReindexMethod.ReindexConcurrently,
                    ForceDisableForeignKeys = chkForceDeps.Checked
                };
                try
                {
                    // Maximum is set before Value so the new value is never above the old maximum.
                    // Counts are cast to int. For example, 3 of 8 shows 37.5%, and a total of 0
                    // shows 0%.
                    void UpdP(long c, long t, string cur) => progressBar.Invoke(() => { progressBar.Maximum = (int)t; progressBar.Value = (int)c; lblCurrentTable.Text = cur ?? "-"; lblProgressPct.Text = $"{(t>0?(c*100.0/t):0):F1}%"; });
                    // In analysis mode only estimates are computed and shown. Nothing is changed
                    // in the database.
                    if (chkDryRun.Checked)
                    {
                        var r = await compactor.ExplainOnly(Convert.ToDecimal(numMinBloat.Value)/100, Convert.ToInt32(numMinBloat.Value), schemaSelectata, cts.Token);
                        progressBar.Invoke(() => { lblCurrentTable.Text = $"Analiză: {r.tablesWithBloat} tabele, {r.indexesWithBloat} indexuri, {r.totalReclaimableMB:F1} MB"; progressBar.Value = progressBar.Maximum; lblProgressPct.Text = "100%"; lblStatus.Text = "✓ Doar analiză - nu s-au făcut modificări"; MessageBox.Show($"Mod ANALYZĂ.\nTabele: {r.tablesWithBloat} ({r.estimatedLockTime.TotalMinutes:F1} min)\nIndexuri: {r.indexesWithBloat} ({r.estimatedReindexTime.TotalMinutes:F1} min)", "Analiză", MessageBoxButtons.OK, MessageBoxIcon.Information); });
                    }
                    else
                    {
                        var result = await compactor.RunCompact(Convert.ToDecimal(numMinBloat.Value)/100, Convert.ToInt32(numMinBloat.Value), false, chkProcessIndexes.Checked, false, UpdP, schemaSelectata, ropts, cts.Token);
                        // The lists from this run replace the shared warning and error lists.
                        compactWarnings = result.warnings; compactErrors = result.errors;
                        progressBar.Invoke(() => { progressBar.Value = progressBar.Maximum; lblProgressPct.Text = "100%"; lblStatus.Text = $"✓ Finalizat!"; });
                        string msg = $"Compactare terminată!\n✓ {result.tablesCompacted}/{result.tablesProcessed} tabele\n✓ {result.indexesReindexed} indexuri\n✓ {result.totalReclaimableMB:F1} MB";
                        if (result.warnings.Count>0) msg += $"\n\n⚠️ Avertismente: {result.warnings.Count}\n"+string.Join("\n",result.warnings.Take(3));
                        if (result.errors.Count>0) msg += $"\n\n❌ Erori: {result.errors.Count}\n"+string.Join("\n",result.errors.Take(3));
                        MessageBox.Show(msg, result.errors.Count>0?"Erori":result.warnings.Count>0?"Avertisment":"Succes", MessageBoxButtons.OK, result.errors.Count>0?MessageBoxIcon.Error:result.warnings.Count>0?MessageBoxIcon.Warning:MessageBoxIcon.Information);
                    }
                }
                catch (Exception ex) { progressBar.Invoke(() => { lblStatus.Text = $"✗ Eroare: {ex.Message}"; MessageBox.Show($"Eroare: {ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error); }); }
                finally
                {
                    cts?.Dispose(); cts = null;
                    // After a run, buttons are re-enabled based on whether either grid still has
                    // rows. Then the temp, transaction and autovacuum views are refreshed in the
                    // background.
                    btnCompact.Invoke(() => btnCompact.Enabled = btnReindexSelected.Enabled = dgvTables.Rows.Count > 0 || dgvIndexes.Rows.Count > 0);
                    btnReindex.Invoke(() => btnReindex.Enabled = true);
                    btnCancel.Invoke(() => btnCancel.Enabled = false);
                    _ = detectTempElements?.Invoke();
                    _ = loadTransactions?.Invoke();
                    _ = loadAutovacuumSettings?.Invoke();
                }
            };

            // === REINDEX SELECTED ===
            btnReindexSelected.Click += async (s, ev) =>
            {
                // Unlike compact, this handler reuses the existing compactor, so a scan must have
                // run first.
                if (compactor == null) { MessageBox.Show("Rulați Scanare.", "Informație", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                btnReindexSelected.Enabled = btnReindex.Enabled = false; btnCancel.Enabled = true; cts = new CancellationTokenSource();
                // A selected index takes priority over a selected table.
                if (dgvIndexes.SelectedRows.Count > 0)
                {
                    string sch = dgvIndexes.SelectedRows[0].Cells["Schema"].Value.ToString()!;
                    string idx = dgvIndexes.SelectedRows[0].Cells["IndexName"].Value.ToString()!;
                    // A single target, so the bar runs from 0 to 1 unless the callback sets a
                    // different maximum.
                    progressBar.Value = 0; progressBar.Minimum = 0; progressBar.Maximum = 1;
                    lblCurrentTable.Text = $"Reindex: {sch}.{idx}";
                    try
                    {
                        var targets = new List<(string, string)> { (sch, idx) };
                        var ropts = new PgCompactTable.ReindexOptions { Method = PgCompactTable.ReindexMethod.ReindexConcurrently, ForceDisableForeignKeys = chkForceDeps.Checked };
                        var result = await compactor.RunReindexTargets(sch, targets, ropts, (c,t,cur) => progressBar.Invoke(()=>{ progressBar.Maximum=(int)t; progressBar.Value=(int)c; lblCurrentTable.Text=cur; lblProgressPct.Text=$"{(t>0?(c*100.0/t):0):F1}%"; }), cts.Token);
                        progressBar.Invoke(() => { progressBar.Value = progressBar.Maximum; lblProgressPct.Text = "100%"; lblStatus.Text = $"✓ Finalizat!"; });
                        var sbW = new System.Text.StringBuilder(); if (result.warnings.Count>0){sbW.Append($"\n\n⚠️ Avertismente ({result.warnings.Count}):\n");foreach(var w in result.warnings.Take(3))sbW.Append($"  • {w}\n");} var sbE = new System.Text.StringBuilder(); if (result.errors.Count>0){sbE.Append($"\n\n❌ Erori ({result.errors.Count}):\n");foreach(var e in result.errors.Take(3))sbE.Append($"  • {e}\n");} string msg2 = $"Reindex terminat!\n✓ {result.indexesReindexed}/{result.indexesProcessed} indexuri\n✓ {result.totalReclaimableMB:F1} MB"+sbW+sbE; MessageBox.Show(msg2, result.errors.Count>0?"Erori":result.warnings.Count>0?"Avertisment":"Succes", MessageBoxButtons.OK, result.errors.Count>0?MessageBoxIcon.Error:result.warnings.Count>0?MessageBoxIcon.Warning:MessageBoxIcon.Information);
                    }
                    catch (Exception ex) { progressBar.Invoke(() => { lblStatus.Text = $"✗ Eroare: {ex.Message}"; MessageBox.Show($"Eroare: {ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error); }); }
                    finally { cts?.Dispose(); cts = null; btnReindexSelected.Invoke(() => btnReindexSelected.Enabled = true); btnReindex.Invoke(() => btnReindex.Enabled = true); btnCancel.Invoke(() => btnCancel.Enabled = false); _ = detectTempElements?.Invoke(); _ = loadTransactions?.Invoke(); _ = loadAutovacuumSettings?.Invoke(); }
                }
                else if (dgvTables.SelectedRows.Count > 0)
                {
                    // The tables grid has MultiSelect off, so this count is at most 1.
                    int rc = dgvTables.SelectedRows.Count;
                    // On "No", the buttons disabled above are restored before returning.
                    if (MessageBox.Show($"Reindex {rc} tabele?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) { btnReindexSelected.Enabled = btnReindex.Enabled = true; btnCancel.Enabled = false; return; }
                    compactWarnings.Clear(); compactErrors.Clear(); progressBar.Value = 0;
                    try
                    {
                        foreach (DataGridViewRow row in dgvTables.SelectedRows)
                        {
                            string sch = row.Cells["Schema"].Value.ToString()!;
                            var indexes = await compactor.GetIndexesForTable(sch, row.Cells["Table"].Value.ToString()!, cts.Token);
                            if (indexes.Count > 0)
                            {
                                // The maximum is reassigned only when it changes, so each table's
                                // indexes restart the bar at their own total.
                                var r = await compactor.RunReindexTargets(sch, indexes, new PgCompactTable.ReindexOptions { Method = PgCompactTable.ReindexMethod.ReindexConcurrently, ForceDisableForeignKeys = chkForceDeps.Checked },
                                    (c,t,cur)=>progressBar.Invoke(()=>{ if(progressBar.Maximum!=t)progressBar.Maximum=(int)t; progressBar.Value=(int)c; lblCurrentTable.Text=cur; lblProgressPct.Text=$"{(t>0?(c*100.0/t):0):F1}%"; }), cts.Token);
                                foreach (var w in r.warnings) compactWarnings.Add($"[{row.Cells["Table"].Value}] {w}");
                                foreach (var e in r.errors) compactErrors.Add($"[{row.Cells["Table"].Value}] {e}");
                            }
                        }
                        progressBar.Invoke(() => { progressBar.Value = progressBar.Maximum; lblProgressPct.Text = "100%"; lblStatus.Text = $"✓ Finalizat!"; });
                        // The MB figure is the sum over all bloated tables from the last scan, not
                        // only the selected one.
                        var sbW = new System.Text.StringBuilder(); if (compactWarnings.Count>0){sbW.Append($"\n\n⚠️ Avertismente ({compactWarnings.Count}):\n");foreach(var w in compactWarnings.Take(3))sbW.Append($"  • {w}\n");} var sbE = new System.Text.StringBuilder(); if (compactErrors.Count>0){sbE.Append($"\n\n❌ Erori ({compactErrors.Count}):\n");foreach(var e in compactErrors.Take(3))sbE.Append($"  • {e}\n");} string msg2 = $"Reindex terminat!\n✓ {rc} tabele procesate\n✓ {bloatedTables.Sum(t => t.reclaimable_mb):F1} MB"+sbW+sbE; MessageBox.Show(msg2, compactErrors.Count>0?"Erori":compactWarnings.Count>0?"Avertisment":"Succes", MessageBoxButtons.OK, compactErrors.Count>0?MessageBoxIcon.Error:compactWarnings.Count>0?MessageBoxIcon.Warning:MessageBoxIcon.Information);
                    }
                    catch (Exception ex) { progressBar.Invoke(() => { lblStatus.Text = $"✗ Eroare: {ex.Message}"; MessageBox.Show($"Eroare: {ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error); }); }
                    finally { cts?.Dispose(); cts = null; btnReindexSelected.Invoke(() => btnReindexSelected.Enabled = true); btnReindex.Invoke(() => btnReindex.Enabled = true); btnCancel.Invoke(() => btnCancel.Enabled = false); _ = detectTempElements?.Invoke(); _ = loadTransactions?.Invoke(); _ = loadAutovacuumSettings?.Invoke(); }
                }
                else { MessageBox.Show("Selectați un element.", "Informație", MessageBoxButtons.OK, MessageBoxIcon.Information); }
            };

            // === REINDEX ALL ===
            btnReindex.Click += async (s, ev) =>
            {
                // Reindex All runs only when "Reindexare" is checked.
                if (!chkProcessIndexes.Checked) { MessageBox.Show("Activați 'Reindexare'.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
                btnReindex.Enabled = btnReindexSelected.Enabled = false; btnCancel.Enabled = true; progressBar.Value = 0; lblProgressPct.Text = "0%"; cts = new CancellationTokenSource();
                // The compactor and the shared warning and error lists are reset for this run.
                compactor = new PgCompactTable.CompactTable(comboBoxFirme.SelectedItem!.ToString()!); compactWarnings.Clear(); compactErrors.Clear();
                var ropts = new PgCompactTable.ReindexOptions { Method = PgCompactTable.ReindexMethod.ReindexConcurrently, ForceDisableForeignKeys = chkForceDeps.Checked };
                try
                {
                    var result = await compactor.RunReindexSchema(schemaSelectata, ropts, (c,t,cur)=>progressBar.Invoke(()=>{ progressBar.Maximum=(int)t; progressBar.Value=(int)c; lblCurrentTable.Text=cur; lblProgressPct.Text=$"{(t>0?(c*100.0/t):0):F1}%"; }), cts.Token);
                    progressBar.Invoke(() => { progressBar.Value = progressBar.Maximum; lblProgressPct.Text = "100%"; lblStatus.Text = $"✓ Finalizat!"; });
                    var sbW = new System.Text.StringBuilder(); if (result.warnings.Count>0){sbW.Append($"\n\n⚠️ Avertismente ({result.warnings.Count}):\n");foreach(var w in result.warnings.Take(3))sbW.Append($"  • {w}\n");} var sbE = new System.Text.StringBuilder(); if (result.errors.Count>0){sbE.Append($"\n\n❌ Erori ({result.errors.Count}):\n");foreach(var e in result.errors.Take(3))sbE.Append($"  • {e}\n");} string msgR = $"Reindex terminat!\n✓ {result.indexesReindexed}/{result.indexesProcessed} indexuri\n✓ {bloatedIndexes.Sum(i=>i.reclaimable_mb):F1} MB"+sbW+sbE; MessageBox.Show(msgR, result.errors.Count>0?"Erori":result.warnings.Count>0?"Avertisment":"Succes", MessageBoxButtons.OK, result.errors.Count>0?MessageBoxIcon.Error:result.warnings.Count>0?MessageBoxIcon.Warning:MessageBoxIcon.Information);
                }
                catch (Exception ex) { progressBar.Invoke(() => { lblStatus.Text = $"✗ Eroare: {ex.Message}"; MessageBox.Show($"Eroare: {ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error); }); }
                finally { cts?.Dispose(); cts = null; btnReindex.Invoke(() => btnReindex.Enabled = true); btnReindexSelected.Invoke(() => btnReindexSelected.Enabled = true); btnCancel.Invoke(() => btnCancel.Enabled = false); _ = detectTempElements?.Invoke(); _ = loadTransactions?.Invoke(); _ = loadAutovacuumSettings?.Invoke(); }
            };

            // === KILL TRANSACTION ===
            btnKillTrans.Click += async (s, ev) =>
            {
                // Needs a compactor and a selected row. The PID comes from the grid as loaded at
                // the last refresh.
                if (compactor == null || dgvTransactions.SelectedRows.Count == 0) return;
                int pid = Convert.ToInt32(dgvTransactions.SelectedRows[0].Cells["PID"].Value);
                if (MessageBox.Show($"Terminați tranzacția PID {pid}?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
                try { var (ok, msg) = await compactor.KillTransaction(pid); MessageBox.Show(msg, ok?"Succes":"Eroare", MessageBoxButtons.OK, ok?MessageBoxIcon.Information:MessageBoxIcon.Error); _ = loadTransactions(); }
                catch (Exception ex) { MessageBox.Show($"Eroare: {ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            };

            btnRefreshTrans.Click += async (s, ev) => await loadTransactions();
            btnDetailsTrans.Click += (s, ev) =>
            {
                if (dgvTransactions.SelectedRows.Count == 0) return;
                var row = dgvTransactions.SelectedRows[0];
                MessageBox.Show($"PID: {row.Cells["PID"].Value}\nQuery: {row.Cells["Query"].Value}", "Detalii Tranzacție");
            };

            dgvTransactions.SelectionChanged += (s, ev) =>
            {
                bool has = dgvTransactions.SelectedRows.Count > 0;
                btnDetailsTrans.Enabled = btnKillTrans.Enabled = has;
                if (has)
                {
                    string state = dgvTransactions.SelectedRows[0].Cells["State"].Value.ToString() ?? "";
                    // This overrides the line above: ending a transaction is offered only for
                    // "active" and "idle in transaction" rows.
                    btnKillTrans.Enabled = state == "active" || state == "idle in transaction";
                }
            };

            dgvTransactions.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0) MessageBox.Show(dgvTransactions.Rows[e.RowIndex].Cells["Query"].Value?.ToString(), "Query Complet");
            };

            // === AUTOVACUUM SETTINGS ===
            btnApplyAutovacuum.Click += async (s, ev) =>
            {
                if (compactor == null || dgvAutovacuum.SelectedRows.Count == 0) return;
                _ = await compactor.ApplyAutovacuumSettings(
                    dgvAutovacuum.SelectedRows[0].Cells["Schema"].Value.ToString()!,
                    dgvAutovacuum.SelectedRows[0].Cells["Table"].Value.ToString()!,
                    Convert.ToInt32(numAvThreshold.Value),
                    Convert.ToDecimal(numAvScaleFactor.Value),
                    Convert.ToInt32(numAvCostDelay.Value),
                    Convert.ToInt32(numAvCostLimit.Value));
                _ = loadAutovacuumSettings();
            };

            // Any table selection with a compactor present reloads the whole autovacuum grid.
            dgvTables.SelectionChanged += (s, ev) => { if (dgvTables.SelectedRows.Count > 0 && compactor != null) _ = loadAutovacuumSettings(); };

            // === TEMP CLEANUP & ACTIONS ===
            btnCleanupTemp.Click += async (s, ev) =>
            {
                btnCleanupTemp.Enabled = false; btnCleanupTemp.Text = "Se curăță...";
                // The compactor is recreated for cleanup.
                cts = new CancellationTokenSource(); compactor = new PgCompactTable.CompactTable(comboBoxFirme.SelectedItem!.ToString()!);
                // If the error flag is set, the handler stops before asking for confirmation. The
                // counts shown are from this call, but the items dropped come from the list built
                // at the last detection. Each drop that fails is skipped, and c counts only
                // successes.
                try { var (td,ti,err) = await compactor.CleanupTempTables(cts.Token); if (err) { MessageBox.Show("Eroare.", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error); btnCleanupTemp.Enabled = true; return; }
                    if (td + ti == 0) { MessageBox.Show("Nicio tabelă temporară.", "Curățare", MessageBoxButtons.OK, MessageBoxIcon.Information); } else { if (MessageBox.Show($"{td+ti} elemente temporare.\n{td} tabele + {ti} indexuri.", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question)==DialogResult.Yes) { int c=0; foreach(var tbl in compactor.CollectTempTables(tempElements.Where(e=>e.type=="TABLE"))){try{await compactor.DropTempTable(tbl,cts.Token);c++;}catch{}} foreach(var idx in compactor.CollectTempIndexes(tempElements.Where(e=>e.type=="INDEX"))){try{await compactor.DropTempIndex(idx.schema,idx.name,cts.Token);c++;}catch{}} MessageBox.Show($"{c} șterse.","Succes",MessageBoxButtons.OK,MessageBoxIcon.Information); lblTempWarning.Text=""; lblTempWarning.Visible=false; tempElements.Clear(); } }
                } finally { cts?.Dispose(); cts = null; btnCleanupTemp.Enabled = true; btnCleanupTemp.Text = "🧹 Curăță Temp"; _ = detectTempElements(); _ = loadTransactions(); _ = loadAutovacuumSettings(); }
            };

            // Cancel signals the token and drops the compactor, so handlers that check for null
            // stop until a new compactor is created. The buttons are re-enabled at once, without
            // waiting for the running task to finish.
            btnCancel.Click += (s, ev) => { cts?.Cancel(); compactor = null; btnCancel.Enabled = false; btnCompact.Enabled = btnReindexSelected.Enabled = btnReindex.Enabled = true; progressBar.Value = 0; lblProgressPct.Text = "0%"; lblStatus.Text = "Anulat."; };
            chkDryRun.CheckedChanged += (s, ev) => btnCompact.Text = chkDryRun.Checked ? "▶ Analiză" : "▶ Compactare";

            dgvTransactions.SelectionChanged += (s, ev) => { };
            dgvIndexes.SelectionChanged += (s, ev) =>
            {
                if (compactor == null) return;
                bool has = dgvIndexes.SelectedRows.Count > 0;
                // Enabled only when there is a selection, no scan is running, and compact is
                // disabled.
                btnReindexSelected.Enabled = (has || dgvTables.SelectedRows.Count > 0) && btnScan.Enabled && !btnCompact.Enabled;
            };

            // Closing the window cancels any running operation and disposes the compactor if one
            // exists.
            formCompactare.FormClosing += (s, e2) => { cts?.Cancel(); compactor?.Dispose(); };
            formCompactare.Load += async (s, e2) =>
            {
                formCompactare.BringToFront();
                formCompactare.Activate();
                // No handler has run yet at load, so compactor is null and this call returns
                // immediately.
                _ = loadAutovacuumSettings();
            };
            // Modal: execution stays here until the window closes, and then the finally block
            // disposes it.
            formCompactare.ShowDialog(this);
            }
            finally
            {
                formCompactare?.Dispose();
            }
        }
    }
}
