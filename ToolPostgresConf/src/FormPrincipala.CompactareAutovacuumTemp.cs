/*
 * Event handlers for the compaction window, all working over one PostgreSQL connection held in
 * directConn and a list of leftover temporary objects in tempElements. OnFormLoad builds the
 * connection from the main form's host, port and credentials against the "postgres" database,
 * opens it, fills the dashboard and transaction views, and then detects temporary elements. The
 * autovacuum handler writes per-table storage parameters for the grid's selected row. The cleanup
 * handler drops each detected index, constraint or table separately, tallies successes and
 * failures, then detects the temporary elements again so the list matches the database.
 */
using Npgsql;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
    private sealed partial class FereastraCompactare
    {
        /// <summary>
        /// La deschiderea ferestrei de compactare: conectează și încarcă dashboard-ul PostgreSQL.
        /// </summary>
        internal async void OnFormLoad(object? sender, EventArgs e)
        {
            try
            {
                lblStatus.Text = "Se verifică starea bazei de date...";
                formCompactare.Refresh();
                // If the port box does not parse as an integer, 5432 is used; for example "54x2"
                // gives port 5432, while "6543" gives 6543.
                string connectionString = new NpgsqlConnectionStringBuilder { Host = formPrincipala.ExtrageHost(formPrincipala.comboBoxHost.Text), Port = int.TryParse(formPrincipala.tBPort.Text, out int port) ? port : 5432, Database = "postgres", Username = formPrincipala.tBUtilizator.Text.Trim(), Password = formPrincipala.tBParola.Text }.ConnectionString;
                // The connection stays open after loading and is reused by the other handlers,
                // which return early while directConn is null.
                directConn = new NpgsqlConnection(connectionString); // păstrează deschisă
                await directConn.OpenAsync();
                // Dashboard, transactions and temp detection run one after another on the same
                // connection, so each awaits the previous one before it starts.
                await updateDashboard();
                await loadTransactions();
                // Detectează automat elementele temporare la pornire
                await detectTempElements();
                // The status text depends on tempElements having just been filled by
                // detectTempElements.
                lblStatus.Text = tempElements.Count > 0
                    ? $"⚠️ Găsite {tempElements.Count} elemente temporare! Apăsați 'Curăță Temp' pentru a le șterge."
                    : "Gata. Apăsați 'Scanare' pentru a analiza bloat-ul tabelelor și indexilor.";
            }
            catch (Exception ex)
            {
                // A failure at any step, including after the connection opened, only shows on the
                // status label; nothing is rethrown.
                lblStatus.Text = "Eroare la conectare: " + ex.Message;
            }
        }

        /// <summary>
        /// Aplică setările de autovacuum pe tabela selectată.
        /// </summary>
        internal async void btnAplicaAutovacuum_Click(object sender, EventArgs e)
        {
            // Nothing happens without an open connection reference or a selected grid row.
            if (directConn == null || dgvTables.CurrentRow == null) return;
            string? schema = dgvTables.CurrentRow.Cells["Schema"].Value?.ToString();
            string? table = dgvTables.CurrentRow.Cells["Table"].Value?.ToString();
            // The row must have both Schema and Table values, since they form the qualified name
            // in the ALTER TABLE.
            if (string.IsNullOrEmpty(schema) || string.IsNullOrEmpty(table)) return;
            // The dialog shows the same control values that go into the SQL, and any answer other
            // than Yes cancels.
            if (MessageBox.Show($"Aplică setări autovacuum pe {schema}.{table}?\n\n" +
                                $"• Threshold: {numAvThreshold.Value}\n" +
                                $"• Scale Factor: {numAvScaleFactor.Value}\n" +
                                $"• Cost Delay: {numAvCostDelay.Value}ms\n" +
                                $"• Cost Limit: {numAvCostLimit.Value}",
                    "Confirmare", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            try
            {
                // Identifiers cannot be bound as parameters, so schema and table are quoted by
                // QuoteSqlIdentifier; the numeric values are inserted as text and the scale factor
                // is formatted with the invariant culture so a comma decimal separator cannot end
                // up in the SQL.
                string sql = $"ALTER TABLE {QuoteSqlIdentifier(schema)}.{QuoteSqlIdentifier(table)} SET (\r\n" +
                             $"                            autovacuum_vacuum_threshold = {numAvThreshold.Value},\r\n" +
                             $"                            autovacuum_vacuum_scale_factor = {numAvScaleFactor.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)},\r\n" +
                             $"                            autovacuum_vacuum_cost_delay = {numAvCostDelay.Value},\r\n" +
                             $"                            autovacuum_vacuum_cost_limit = {numAvCostLimit.Value}\r\n" +
                             $"                        )";
                // The command runs on the shared connection, so it reaches the database chosen in
                // OnFormLoad.
                using var cmd = new NpgsqlCommand(sql, directConn);
                await cmd.ExecuteNonQueryAsync();
                MessageBox.Show($"Setări autovacuum aplicate pe {schema}.{table}!", "Succes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                lblAvStatus.Text = $"✅ Aplicat pe {schema}.{table}";
                formPrincipala.AdaugaInJurnal($"Autovacuum configurat pentru {schema}.{table}");
                // Settings are reloaded only after the ALTER succeeded; an exception skips the
                // success message, journal entry and reload.
                await loadAutovacuumSettings();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Eroare:\n{ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Drops every element in tempElements after confirmation, one at a time, so one failed
        /// drop does not stop the rest.
        /// </summary>
        internal async void btnCurataTemp_Click(object sender, EventArgs e)
        {
            // With no connection or nothing detected the click is ignored.
            if (directConn == null || tempElements.Count == 0) return;
            // At most ten elements are listed in the confirmation; indexes also show the table
            // they belong to.
            string elementsListStr = string.Join("\n", tempElements.Take(10).Select(e =>
                e.IsIndex
                    ? $"  • Index: {e.Schema}.{e.Name} (pe {e.TableName})"
                    : $"  • Tabelă: {e.Schema}.{e.Name}"));
            // With 13 elements, ten are listed followed by a line saying 3 more remain.
            if (tempElements.Count > 10)
                elementsListStr += $"\n  ... și încă {tempElements.Count - 10} elemente";
            if (MessageBox.Show($"Șterge {tempElements.Count} elemente temporare de la compactări eșuate?\n\n{elementsListStr}\n\n" +
                                "⚠️ ATENȚIE: Verificați că nu există compactări în curs!", "Confirmare Curățare", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                return;
            try
            {
                formCompactare.Cursor = Cursors.WaitCursor;
                lblStatus.Text = "Se curăță elementele temporare...";
                int droppedCount = 0;
                int failedCount = 0;
                List<string> errorList = [];
                // Each drop has its own try/catch, so an error is recorded and the loop moves on
                // to the next element.
                foreach (var elem in tempElements.ToList()) // Clone list to avoid enumeration errors
                {
                    try
                    {
                        if (elem.IsIndex)
                        {
                            // Pentru index, verificăm dacă este constraint
                            using (var checkCmd = new NpgsqlCommand(@"
                                        SELECT con.conname FROM pg_constraint con
                                        JOIN pg_namespace n ON n.oid = con.connamespace
                                        WHERE con.conname = @name AND n.nspname = @schema", directConn))
                            {
                                checkCmd.Parameters.AddWithValue("name", elem.Name);
                                checkCmd.Parameters.AddWithValue("schema", elem.Schema);
                                // ExecuteScalarAsync yields null when no constraint has this name
                                // in the schema; only a match with a known TableName leads to
                                // ALTER TABLE ... DROP CONSTRAINT, otherwise DROP INDEX is used.
                                var isConstraint = await checkCmd.ExecuteScalarAsync();
                                // Curățăm indexul/constraint-ul bazat pe tip
                                string dropSql = isConstraint != null && elem.TableName != null
                                    ? $"ALTER TABLE {QuoteSqlIdentifier(elem.Schema)}.{QuoteSqlIdentifier(elem.TableName)} DROP CONSTRAINT IF EXISTS {QuoteSqlIdentifier(elem.Name)}"
                                    : $"DROP INDEX IF EXISTS {QuoteSqlIdentifier(elem.Schema)}.{QuoteSqlIdentifier(elem.Name)}";
                                using var cmd = new NpgsqlCommand(dropSql, directConn);
                                // Index and constraint drops get a 120-second command timeout,
                                // table drops 60 seconds.
                                cmd.CommandTimeout = 120;
                                await cmd.ExecuteNonQueryAsync();
                            }
                        }
                        else
                        {
                            // CASCADE also removes objects that depend on the temporary table.
                            string dropSql = $"DROP TABLE IF EXISTS {QuoteSqlIdentifier(elem.Schema)}.{QuoteSqlIdentifier(elem.Name)} CASCADE";
                            using var cmd = new NpgsqlCommand(dropSql, directConn);
                            cmd.CommandTimeout = 60;
                            await cmd.ExecuteNonQueryAsync();
                        }
                        // Counted only after the drop command returned without an exception.
                        droppedCount++;
                        formPrincipala.AdaugaInJurnal($"Element temporar șters: {elem.Schema}.{elem.Name}");
                    }
                    catch (Exception ex)
                    {
                        failedCount++;
                        errorList.Add($"{elem.Schema}.{elem.Name}: {ex.Message}");
                    }
                }
                // Actualizăm lista de elemente temporare - reîncarcă informații
                await detectTempElements();
                string resultMsg = $"Curățare completă!\n\nȘterse: {droppedCount}\nEșuate: {failedCount}";
                // Only the first five errors are listed; with 8 failures the message says Eșuate:
                // 8 but shows five lines.
                if (errorList.Count > 0)
                    resultMsg += $"\n\nErori:\n{string.Join("\n", errorList.Take(5))}";
                // The icon becomes a warning whenever at least one drop failed.
                MessageBox.Show(resultMsg, "Rezultat", MessageBoxButtons.OK,
                    failedCount > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
                lblStatus.Text = $"Curățare completă: {droppedCount} șterse, {failedCount} eșuate.";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Eroare la curățare:\n{ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The cursor is restored whether the cleanup completed or threw.
                formCompactare.Cursor = Cursors.Default;
            }
        }
    }
    }
}
