using Npgsql;
using PgCompactTable;

// ==========================================
// GUI WINDOWS FORMS APPLICATION
// ==========================================
namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        private sealed partial class FereastraCompactare
        {
            // The state and controls of one compaction window, handed over by btnCompactare_Click.
            internal FormPrincipala formPrincipala = null!;
            internal Form formCompactare = null!;
            internal string schemaSelectata = "";
            internal PgTableCompactor? compactor;
            internal CancellationTokenSource? cts;
            internal NpgsqlConnection? directConn;
            internal List<TableBloatInfo> bloatedTables = new();
            internal List<IndexBloatInfo> bloatedIndexes = new();
            internal int totalTablesInSchema, totalIndexesInSchema;
            internal List<string> compactWarnings = new(), compactErrors = new();
            internal List<(string Schema, string Name, bool IsIndex, string? TableName)> tempElements = new();
            internal Func<Task> updateDashboard = null!, loadTransactions = null!, loadAutovacuumSettings = null!, detectTempElements = null!;
            internal NumericUpDown numMinBloat = null!, numAvThreshold = null!, numAvScaleFactor = null!, numAvCostDelay = null!, numAvCostLimit = null!;
            internal CheckBox chkProcessIndexes = null!, chkDryRun = null!, chkForceDeps = null!;
            internal Button btnScan = null!, btnCompact = null!, btnReindex = null!, btnReindexSelected = null!, btnCancel = null!, btnCleanupTemp = null!;
            internal Button btnDetailsTrans = null!, btnKillTrans = null!, btnApplyAutovacuum = null!;
            internal DataGridView dgvTables = null!, dgvIndexes = null!, dgvTransactions = null!;
            internal Label lblTempWarning = null!, lblAvStatus = null!, lblCurrentTable = null!, lblProgressPct = null!, lblStatus = null!;
            internal ProgressBar progressBar = null!;

            internal bool IsBloatedIndex(IndexBloatInfo i)
            {
                // An index is bloated at or above the threshold, e.g. 30% when the box shows 30;
                // names starting with "_compact_temp_" are excluded so the tool's own temporary
                // indexes are never offered for reindexing.
                return i.BloatPercent >= (double)numMinBloat.Value && !i.IndexName.StartsWith("_compact_temp_");
            }

            internal async void OnRefreshTransactionsClick(object s, EventArgs ev)
            {
                // Transactions load before the dashboard refresh, so the dashboard is computed
                // after the grid has been reloaded.
                await loadTransactions();
                await updateDashboard();
            }

            internal async void OnTransactionDetailsClick(object s, EventArgs ev)
            {
                // The detail holder is created before the guard checks; on an early return it is
                // simply dropped.
                var details = new FormPrincipala.DetaliiTranzactie();
                details.fereastra = this;
                // Without a direct connection or a selected row there is nothing to query, so the
                // click does nothing.
                if (directConn == null || dgvTransactions.CurrentRow == null)
                {
                    return;
                }

                // A missing or empty PID cell ends the handler silently.
                details.pid = dgvTransactions.CurrentRow.Cells["PID"].Value?.ToString();
                if (string.IsNullOrEmpty(details.pid))
                {
                    return;
                }

                try
                {
                    // Every nullable text column except state, usename, datname, backend_type and
                    // query is coalesced in SQL, so ordinals 3, 4, 5, 7 and 8 can be read with
                    // GetString without a null check.
                    using var cmd = new NpgsqlCommand(@"
                            SELECT
                                pid,
                                usename,
                                datname,
                                COALESCE(application_name, '') as app_name,
                                COALESCE(client_addr::text, 'local') as client_addr,
                                COALESCE(client_port::text, '-') as client_port,
                                state,
                                COALESCE(wait_event_type, '-') as wait_event_type,
                                COALESCE(wait_event, '-') as wait_event,
                                backend_start,
                                xact_start,
                                query_start,
                                state_change,
                                COALESCE(now() - backend_start, interval '0') as session_duration,
                                COALESCE(now() - xact_start, interval '0') as xact_duration,
                                COALESCE(now() - query_start, interval '0') as query_duration,
                                backend_type,
                                query
                            FROM pg_stat_activity
                            WHERE pid = @pid", directConn);
                    // int.Parse throws on a non-numeric PID; the exception reaches the catch below
                    // and is shown as an error message.
                    cmd.Parameters.AddWithValue("pid", int.Parse(details.pid));

                    // The reader lives in this block only: its scope ends before ShowDialog blocks,
                    // because the dialog's Terminate runs on the same connection, and Npgsql hands
                    // this very reader object to the connection's next command.
                    {
                        await using var reader = await cmd.ExecuteReaderAsync();
                        // The session may have ended between the grid refresh and this click, so no
                        // row is reported as information, not as an error.
                        if (!await reader.ReadAsync())
                        {
                            MessageBox.Show("Nu s-au găsit informații pentru PID " + details.pid + ".\nTranzacția s-ar putea să fi fost terminată.",
                                "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }

                        details.detailsForm = new Form
                        {
                            Text = "Detalii Tranzacție - PID " + details.pid,
                            Size = new Size(800, 650),
                            StartPosition = FormStartPosition.CenterParent,
                            FormBorderStyle = FormBorderStyle.Sizable,
                            MaximizeBox = true,
                            MinimizeBox = false
                        };

                        var mainLayout = new TableLayoutPanel
                        {
                            Dock = DockStyle.Fill,
                            ColumnCount = 1,
                            RowCount = 3,
                            Padding = new Padding(10)
                        };
                        // Connection info has a fixed 280 px row, the button bar 45 px, and the query
                        // box takes all remaining height.
                        mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 280f));
                        mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                        mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 45f));

                        var infoGroup = new GroupBox { Text = "Informații Conexiune", Dock = DockStyle.Fill };
                        var infoLayout = new TableLayoutPanel
                        {
                            Dock = DockStyle.Fill,
                            ColumnCount = 4,
                            RowCount = 7,
                            Padding = new Padding(5)
                        };

                        // Ordinals 13 to 15 are the three now() minus start intervals in the SELECT
                        // order; a null interval becomes zero.
                        TimeSpan sessionDuration = reader.IsDBNull(13) ? TimeSpan.Zero : reader.GetTimeSpan(13);
                        TimeSpan xactDuration = reader.IsDBNull(14) ? TimeSpan.Zero : reader.GetTimeSpan(14);
                        TimeSpan queryDuration = reader.IsDBNull(15) ? TimeSpan.Zero : reader.GetTimeSpan(15);

                        Label Caption(string text) => new Label { Text = text, Font = new Font(formPrincipala.Font, FontStyle.Bold), AutoSize = true };
                        Label Value(string text) => new Label { Text = text, AutoSize = true };
                        // These helpers read from the open reader, so they are only valid while it is
                        // still on the current row.
                        string TextOrDash(int ordinal) => reader.IsDBNull(ordinal) ? "-" : reader.GetString(ordinal);
                        string DateOrDash(int ordinal) => reader.IsDBNull(ordinal) ? "-" : reader.GetDateTime(ordinal).ToString("yyyy-MM-dd HH:mm:ss");

                        infoLayout.Controls.Add(Caption("PID:"), 0, 0);
                        infoLayout.Controls.Add(Value(details.pid), 1, 0);
                        infoLayout.Controls.Add(Caption("Backend Type:"), 2, 0);
                        infoLayout.Controls.Add(Value(TextOrDash(16)), 3, 0);

                        infoLayout.Controls.Add(Caption("Utilizator:"), 0, 1);
                        infoLayout.Controls.Add(Value(TextOrDash(1)), 1, 1);
                        infoLayout.Controls.Add(Caption("Bază Date:"), 2, 1);
                        infoLayout.Controls.Add(Value(TextOrDash(2)), 3, 1);

                        infoLayout.Controls.Add(Caption("Aplicație:"), 0, 2);
                        infoLayout.Controls.Add(Value(reader.GetString(3)), 1, 2);
                        infoLayout.Controls.Add(Caption("Client:"), 2, 2);
                        infoLayout.Controls.Add(Value(reader.GetString(4) + ":" + reader.GetString(5)), 3, 2);

                        infoLayout.Controls.Add(Caption("Stare:"), 0, 3);
                        var stateLabel = Value(TextOrDash(6));
                        // State is compared as an empty string when null, so neither colour branch
                        // applies.
                        string state = reader.IsDBNull(6) ? "" : reader.GetString(6);
                        // Idle in transaction is highlighted because such a session holds its
                        // transaction open without running anything.
                        if (state == "idle in transaction")
                        {
                            stateLabel.ForeColor = Color.OrangeRed;
                        }
                        else if (state == "active")
                        {
                            stateLabel.ForeColor = Color.Green;
                        }
                        infoLayout.Controls.Add(stateLabel, 1, 3);
                        infoLayout.Controls.Add(Caption("Wait Event:"), 2, 3);
                        infoLayout.Controls.Add(Value(reader.GetString(7) + ":" + reader.GetString(8)), 3, 3);

                        infoLayout.Controls.Add(Caption("Durată Sesiune:"), 0, 4);
                        infoLayout.Controls.Add(Value(FormPrincipala.FormatDurata(sessionDuration)), 1, 4);
                        infoLayout.Controls.Add(Caption("Durată Tranzacție:"), 2, 4);
                        // A zero transaction duration is shown as a dash, since a missing xact_start
                        // was coalesced to interval 0.
                        var xactLabel = Value(xactDuration == TimeSpan.Zero ? "-" : FormPrincipala.FormatDurata(xactDuration));
                        // Red above 30 minutes, orange above 5; for example 12 minutes is orange and
                        // exactly 30 minutes is still orange.
                        if (xactDuration.TotalMinutes > 30)
                        {
                            xactLabel.ForeColor = Color.Red;
                        }
                        else if (xactDuration.TotalMinutes > 5)
                        {
                            xactLabel.ForeColor = Color.Orange;
                        }
                        infoLayout.Controls.Add(xactLabel, 3, 4);

                        infoLayout.Controls.Add(Caption("Backend Start:"), 0, 5);
                        infoLayout.Controls.Add(Value(DateOrDash(9)), 1, 5);
                        infoLayout.Controls.Add(Caption("Xact Start:"), 2, 5);
                        infoLayout.Controls.Add(Value(DateOrDash(10)), 3, 5);

                        infoLayout.Controls.Add(Caption("Query Start:"), 0, 6);
                        infoLayout.Controls.Add(Value(DateOrDash(11)), 1, 6);
                        infoLayout.Controls.Add(Caption("State Change:"), 2, 6);
                        infoLayout.Controls.Add(Value(DateOrDash(12)), 3, 6);

                        infoGroup.Controls.Add(infoLayout);
                        mainLayout.Controls.Add(infoGroup, 0, 0);

                        var queryGroup = new GroupBox { Text = "Query Complet", Dock = DockStyle.Fill };
                        details.queryText = new TextBox
                        {
                            Multiline = true,
                            ReadOnly = true,
                            ScrollBars = ScrollBars.Both,
                            Dock = DockStyle.Fill,
                            Font = new Font("Consolas", 9f),
                            Text = TextOrDash(17),
                            WordWrap = false
                        };
                        queryGroup.Controls.Add(details.queryText);
                        mainLayout.Controls.Add(queryGroup, 0, 1);

                        var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
                        var btnClose = new Button { Text = "Închide", Width = 100, Height = 30 };
                        var btnCopy = new Button { Text = "📋 Copiază Query", Width = 120, Height = 30 };
                        var btnTerminate = new Button { Text = "💀 Termină", Width = 100, Height = 30, BackColor = Color.MistyRose };
                        btnClose.Click += details.OnCloseClick;
                        btnCopy.Click += details.OnCopyQueryClick;
                        btnTerminate.Click += details.OnTerminateClick;
                        // With right-to-left flow the first control added sits at the right edge, so
                        // Close is rightmost, then Terminate, then Copy.
                        buttonPanel.Controls.Add(btnClose);
                        buttonPanel.Controls.Add(btnTerminate);
                        buttonPanel.Controls.Add(btnCopy);
                        mainLayout.Controls.Add(buttonPanel, 0, 2);

                        details.detailsForm.Controls.Add(mainLayout);
                    }
                    details.detailsForm.ShowDialog();
                    details.detailsForm.Dispose();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Eroare la obținere detalii:\n" + ex.Message, "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            internal void OnTransactionSelectionChanged(object s, EventArgs ev)
            {
                // Both the kill and detail buttons need a current row; this handler and the
                // row-changed one both set the kill button.
                bool hasSelection = dgvTransactions.CurrentRow != null;
                btnKillTrans.Enabled = hasSelection;
                btnDetailsTrans.Enabled = hasSelection;
            }

            internal void OnTransactionCellDoubleClick(object s, DataGridViewCellEventArgs ev)
            {
                // A negative row index means the header was double-clicked, which should not open
                // details.
                if (ev.RowIndex >= 0)
                {
                    // PerformClick routes through the details button, so the same handler and
                    // checks run as for a normal click.
                    btnDetailsTrans.PerformClick();
                }
            }

            internal void OnTableSelectionChanged(object s, EventArgs ev)
            {
                // When the selection is cleared, the status text and button keep their previous
                // state.
                if (dgvTables.CurrentRow != null)
                {
                    string schema = dgvTables.CurrentRow.Cells["Schema"].Value?.ToString();
                    string table = dgvTables.CurrentRow.Cells["Table"].Value?.ToString();
                    lblAvStatus.Text = "Tabela selectată: " + schema + "." + table;
                    btnApplyAutovacuum.Enabled = true;
                }
            }

            internal void OnCancelClick(object s, EventArgs ev)
            {
                // Cancellation only signals the token; the running operation must observe it, so
                // the label says cancellation is in progress rather than done.
                cts?.Cancel();
                lblStatus.Text = "Se anulează...";
            }

            internal void OnDryRunCheckedChanged(object s, EventArgs ev)
            {
                // In dry-run mode all modifying buttons are disabled regardless of findings;
                // otherwise each needs at least one bloated item.
                btnCompact.Enabled = bloatedTables.Count > 0 && !chkDryRun.Checked;
                btnReindex.Enabled = bloatedIndexes.Count > 0 && !chkDryRun.Checked;
                btnReindexSelected.Enabled = bloatedIndexes.Count > 0 && !chkDryRun.Checked;
                if (chkDryRun.Checked)
                {
                    lblStatus.Text = "Mod analiză: nu se vor face modificări.";
                }
            }

            internal void OnTransactionRowChanged(object s, EventArgs ev)
            {
                btnKillTrans.Enabled = dgvTransactions.CurrentRow != null;
            }

            internal void OnIndexSelectionChanged(object s, EventArgs ev)
            {
                // Reindexing the selected index requires a selection and is blocked in dry-run
                // mode.
                btnReindexSelected.Enabled = dgvIndexes.CurrentRow != null && !chkDryRun.Checked;
            }

            internal void OnFormClosing(object s, FormClosingEventArgs ev)
            {
                // The token is cancelled before the compactor and connection are disposed, so
                // running work is signalled to stop before its resources go away.
                cts?.Cancel();
                compactor?.Dispose();
                directConn?.Dispose();
            }
        }
    }
}
