/*
 * Runs index rebuilds and transaction termination from the compaction window over the open Npgsql
 * connection in directConn. Reindexing one selected index reads its size with pg_relation_size
 * before and after REINDEX INDEX CONCURRENTLY and reports the difference. Reindexing every entry
 * of bloatedIndexes works through them one at a time under a CancellationTokenSource and tallies
 * successes and failures. Terminating a transaction calls pg_terminate_backend on the selected PID
 * and then reloads the transaction list and dashboard. Each handler asks for confirmation first,
 * and both reindex paths end by clicking Scan so the grids show fresh figures.
 */
using Npgsql;
using DialogResult = System.Windows.Forms.DialogResult;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        private sealed partial class FereastraCompactare
        {
        /// <summary>
        /// Works only on the grid's current row and returns silently when there is no connection,
        /// no row, or an empty schema or index name.
        /// </summary>
        internal async void btnReindexSelected_Click(object? sender, EventArgs e)
        {
            if (directConn == null || dgvIndexes.CurrentRow == null)
                return;

            var schema = dgvIndexes.CurrentRow.Cells["Schema"].Value?.ToString();
            var indexName = dgvIndexes.CurrentRow.Cells["IndexName"].Value?.ToString();
            var tableName = dgvIndexes.CurrentRow.Cells["TableName"].Value?.ToString();

            if (string.IsNullOrEmpty(schema) || string.IsNullOrEmpty(indexName))
                return;

            // Obține dimensiunea curentă
            long currentSize = 0;
            // A failed size lookup is ignored and leaves currentSize at 0, so the confirmation
            // still appears and just shows a zero size.
            try
            {
                using var sizeCmd = new NpgsqlCommand(
                    "SELECT pg_relation_size(@rel::regclass)", directConn);
                // The qualified name goes in as a text parameter and the ::regclass cast resolves
                // it on the server, so it must be written the way PostgreSQL parses a
                // schema-qualified identifier.
                sizeCmd.Parameters.AddWithValue("rel", $"{QuoteSqlIdentifier(schema)}.{QuoteSqlIdentifier(indexName)}");
                var result = await sizeCmd.ExecuteScalarAsync();
                currentSize = Convert.ToInt64(result ?? 0);
            }
            catch { }

            var confirm = MessageBox.Show(
                $"Reindexare index: {schema}.{indexName}?\n\n" +
                $"Dimensiune actuală: {FormatBytesCompact(currentSize)}\n\n" +
                $"Acest proces poate dura câteva secunde până la minute.",
                "Confirmare Reindex",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (confirm != DialogResult.Yes)
                return;

            try
            {
                formCompactare.Cursor = Cursors.WaitCursor;
                lblStatus.Text = $"Reindexare {schema}.{indexName}...";
                formCompactare.Refresh();

                // REINDEX cannot take identifier parameters, so the names are spliced into the SQL
                // text after QuoteSqlIdentifier. CONCURRENTLY rebuilds without blocking writes to
                // the table, and PostgreSQL rejects it inside a transaction block.
                using var cmd = new NpgsqlCommand(
                    $"REINDEX INDEX CONCURRENTLY {QuoteSqlIdentifier(schema)}.{QuoteSqlIdentifier(indexName)}", directConn);
                // One hour in seconds, replacing Npgsql's 30-second default so a long rebuild is
                // not cut off.
                cmd.CommandTimeout = 3600;
                await cmd.ExecuteNonQueryAsync();

                // Obține dimensiunea nouă
                long newSize = 0;
                // The after-size uses the same lookup as before, and its failure is likewise
                // swallowed, leaving newSize at 0.
                try
                {
                    using var sizeCmd = new NpgsqlCommand(
                        "SELECT pg_relation_size(@rel::regclass)", directConn);
                    sizeCmd.Parameters.AddWithValue("rel", $"{QuoteSqlIdentifier(schema)}.{QuoteSqlIdentifier(indexName)}");
                    var result = await sizeCmd.ExecuteScalarAsync();
                    newSize = Convert.ToInt64(result ?? 0);
                }
                catch { }

                // For example, 80 MB before and 20 MB after gives 60 MB recovered. A zero or
                // negative difference, when the index kept its size or grew, shows the
                // unchanged-size text instead.
                long spaceRecovered = currentSize - newSize;
                string recoveredText = spaceRecovered > 0 ?
                    $"Spațiu recuperat: {FormatBytesCompact(spaceRecovered)}" :
                    "Dimensiunea nu s-a schimbat semnificativ";

                MessageBox.Show(
                    $"Index {schema}.{indexName} reindexat cu succes!\n\n" +
                    $"Dimensiune înainte: {FormatBytesCompact(currentSize)}\n" +
                    $"Dimensiune după: {FormatBytesCompact(newSize)}\n{recoveredText}",
                    "Succes",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                lblStatus.Text = $"Reindexare completă: {schema}.{indexName}. Se rescanează...";
                // The journal line records both sizes so the before-and-after change is kept after
                // the dialog closes.
                formPrincipala.AdaugaInJurnal($"Reindex completat: {schema}.{indexName} ({FormatBytesCompact(currentSize)} → {FormatBytesCompact(newSize)})");

                // Rescanează pentru a actualiza datele
                btnScan.PerformClick();
            }
            catch (Exception ex)
            {
                // Reached when the REINDEX itself fails, because the size lookups have their own
                // catches. The status label is left showing the error.
                MessageBox.Show($"Eroare la reindexare:\n{ex.Message}",
                    "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = "Eroare la reindexare.";
            }
            finally
            {
                // Runs on every path so the wait cursor never stays on after success or error.
                formCompactare.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Forcibly ends the server backend whose PID sits in the selected transactions row, after
        /// a warning that its uncommitted work is lost.
        /// </summary>
        internal async void BtnKillTrans_Click(object? sender, EventArgs e)
        {
            if (directConn == null || dgvTransactions.CurrentRow == null)
                return;

            var pid = dgvTransactions.CurrentRow.Cells["PID"].Value?.ToString();
            if (string.IsNullOrEmpty(pid))
                return;

            // Confirmă acțiunea
            DialogResult confirm = MessageBox.Show(
                $"Terminați forțat tranzacția cu PID {pid}?\n\n" +
                "⚠️ ATENȚIE: Aceasta va anula toate modificările nesalvate ale tranzacției!",
                "Confirmare Kill",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (confirm != DialogResult.Yes)
                return;

            try
            {
                using var cmd = new NpgsqlCommand(
                    "SELECT pg_terminate_backend(@pid)", directConn);
                // int.Parse throws on a non-numeric PID cell, and that exception reaches the catch
                // below the same way a database error would.
                cmd.Parameters.AddWithValue("pid", int.Parse(pid));
                var result = await cmd.ExecuteScalarAsync();

                // pg_terminate_backend returns false when it cannot signal the backend, for
                // example when that PID no longer exists. Only a true result counts as success.
                if (result is bool success && success)
                {
                    MessageBox.Show($"Tranzacția {pid} a fost terminată.", "Succes",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    formPrincipala.AdaugaInJurnal($"Tranzacție terminată forțat: PID {pid}");
                    // The transaction list and then the dashboard are awaited one after the other
                    // so both show the state after the kill.
                    await loadTransactions();
                    await updateDashboard();
                }
                else
                {
                    MessageBox.Show($"Nu s-a putut termina tranzacția {pid}.", "Atenție",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Eroare:\n{ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rebuilds every index in bloatedIndexes in list order and keeps going past individual
        /// failures.
        /// </summary>
        internal async void BtnReindex_Click(object? sender, EventArgs e)
        {
            if (directConn == null || bloatedIndexes.Count == 0)
                return;

            var confirm = MessageBox.Show(
                $"Reindexare toți cei {bloatedIndexes.Count} indexi cu bloat?\n\n" +
                "⚠️ ATENȚIE: Acest proces poate dura mult timp și va folosi resurse semnificative!",
                "Confirmare Reindex Toate",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (confirm != DialogResult.Yes)
                return;

            // The loop check and each command observe this source. It is disposed and cleared in
            // finally, so every run gets a new one.
            cts = new CancellationTokenSource();

            try
            {
                // Scan, compact and both reindex buttons stay disabled for the whole run so no
                // other operation starts meanwhile. Only Cancel is enabled.
                formCompactare.Cursor = Cursors.WaitCursor;
                btnScan.Enabled = false;
                btnCompact.Enabled = false;
                btnReindex.Enabled = false;
                btnReindexSelected.Enabled = false;
                btnCancel.Enabled = true;

                progressBar.Value = 0;
                progressBar.Maximum = bloatedIndexes.Count;
                var successCount = 0;
                var errorCount = 0;
                var errors = new List<string>();

                for (var i = 0; i < bloatedIndexes.Count; i++)
                {
                    if (cts.Token.IsCancellationRequested)
                        break;

                    var idx = bloatedIndexes[i];
                    lblCurrentTable.Text = $"[{i + 1}/{bloatedIndexes.Count}] {idx.Schema}.{idx.IndexName}";
                    // Integer division after counting the current item: with 7 indexes, the third
                    // gives 3 * 100 / 7 = 42%.
                    var percent = (i + 1) * 100 / bloatedIndexes.Count;
                    lblProgressPct.Text = $"{percent}%";
                    progressBar.Value = i + 1;
                    lblStatus.Text = $"Reindexare {idx.Schema}.{idx.IndexName}...";
                    formCompactare.Refresh();

                    try
                    {
                        using var cmd = new NpgsqlCommand(
                            $"REINDEX INDEX CONCURRENTLY {QuoteSqlIdentifier(idx.Schema)}.{QuoteSqlIdentifier(idx.IndexName)}", directConn);
                        cmd.CommandTimeout = 3600;
                        // Passing the token lets cancellation interrupt a running rebuild, which
                        // surfaces as OperationCanceledException.
                        await cmd.ExecuteNonQueryAsync(cts.Token);
                        successCount++;
                        formPrincipala.AdaugaInJurnal($"Reindex completat: {idx.Schema}.{idx.IndexName}");
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation only leaves the loop. The summary and rescan below still
                        // run and count just the indexes finished so far.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // A failure is recorded with its index name and the loop moves on to the
                        // next index.
                        errorCount++;
                        errors.Add($"{idx.Schema}.{idx.IndexName}: {ex.Message}");
                    }
                }

                // The bar is forced to full even when the loop stopped early.
                progressBar.Value = progressBar.Maximum;
                lblProgressPct.Text = "100%";

                var resultMsg = $"Reindexare completă!\n\nReușite: {successCount}\nEșuate: {errorCount}";
                if (errors.Count > 0)
                {
                    // Only the first five messages are listed. With 8 errors, the text ends with a
                    // note that 3 more were left out.
                    resultMsg += $"\n\nErori:\n{string.Join("\n", errors.Take(5))}";
                    if (errors.Count > 5)
                        resultMsg += $"\n... și încă {errors.Count - 5} erori";
                }

                MessageBox.Show(resultMsg, "Rezultat", MessageBoxButtons.OK,
                    errorCount > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);

                lblStatus.Text = $"Reindexare completă: {successCount} reușite, {errorCount} eșuate. Se rescanează...";

                // Rescanează pentru a actualiza valorile de bloat (a disabled button ignores
                // PerformClick, so Scan is enabled first)
                btnScan.Enabled = true;
                btnScan.PerformClick();
            }
            catch (OperationCanceledException)
            {
                // Reached only when cancellation is raised outside the per-index try, since the
                // loop handles its own cancellations.
                lblStatus.Text = "Reindexare anulată.";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Eroare:\n{ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                formCompactare.Cursor = Cursors.Default;
                btnScan.Enabled = true;
                // Buttons return according to the current data: compaction and reindexing stay off
                // when their list is empty or dry run is checked.
                btnCompact.Enabled = bloatedTables.Count > 0 && !chkDryRun.Checked;
                btnReindex.Enabled = bloatedIndexes.Count > 0 && !chkDryRun.Checked;
                btnReindexSelected.Enabled = bloatedIndexes.Count > 0 && !chkDryRun.Checked;
                btnCancel.Enabled = false;
                // Dispose before clearing so the next run starts with a fresh, uncancelled source.
                cts?.Dispose();
                cts = null;
            }
        }
        }
    }
}
