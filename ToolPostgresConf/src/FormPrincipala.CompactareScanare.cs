/*
 * Scans a PostgreSQL server for table and index bloat and fills the compaction window's two grids
 * with the results. Connection options come from the main form's host, port and credential fields.
 * The scan recreates both the compactor and a separate direct connection, counts the tables and
 * indexes in the chosen schema, then asks the compactor for bloated tables and, if enabled, for
 * index bloat on the first five of them. Results are kept in the shared bloatedTables and
 * bloatedIndexes lists. The action buttons are re-enabled only after a successful scan, while Scan
 * is re-enabled in every case.
 */
#nullable disable // Suppress CS8632 annotation-in-nullable-context warnings

// ============================================================
//  ToolPostgresConf — FormPrincipala.CompactareScanare.cs
//  Scanarea Database Check / PgCompactTable din FormPrincipala.
// ============================================================

using Npgsql;
using PgCompactTable;

namespace ToolPostgresConf;

public partial class FormPrincipala
{
private sealed partial class FereastraCompactare
{
    // =========================================================
    //  PG COMPACT SCAN
    // =========================================================

    /// <summary>
    /// Scanează tabelele și indexii cu bloat folosind PgCompactTable.
    /// Popula dgvTables (tab-ul "Tabele Bloated") și dgvIndexes
    /// (tab-ul "Indexi Bloated"), cu tipul fiecărui index (PK/UNIQUE/INDEX).
    /// </summary>
    internal async void ScanDatabaseAsync()
    {
        // Being async void, the method returns to its caller at the first await, so the catch
        // below is the only place scan errors are reported.
        try
        {
            // Scan and every action on the lists stay disabled during the scan so no second scan or
            // action runs against half-filled lists; only Scan is restored on failure.
            formCompactare.Cursor = Cursors.WaitCursor;
            btnScan.Enabled       = false;
            btnCompact.Enabled    = false;
            btnReindex.Enabled    = false;
            btnReindexSelected.Enabled = false;
            btnApplyAutovacuum.Enabled = false;
            lblStatus.Text        = "Conectare și scanare...";
            // Grids and lists are emptied before connecting, so a failed scan leaves no stale
            // results behind.
            dgvTables.Rows.Clear();
            dgvIndexes.Rows.Clear();
            bloatedTables.Clear();
            bloatedIndexes.Clear();
            formCompactare.Refresh();

            // Port falls back to 5432 when the text is not an integer, so "abc" becomes 5432. The
            // single numMinBloat value is the threshold for both tables and indexes.
            CompactOptions options = new CompactOptions
            {
                Host                = formPrincipala.ExtrageHost(formPrincipala.comboBoxHost.Text),
                Port                = int.TryParse(formPrincipala.tBPort.Text, out int p) ? p : 5432,
                Database            = "postgres",
                Username            = formPrincipala.tBUtilizator.Text.Trim(),
                Password            = formPrincipala.tBParola.Text,
                Schema              = string.IsNullOrEmpty(schemaSelectata) ? null : schemaSelectata,
                MinBloatPercent     = (double)numMinBloat.Value,
                MinIndexBloatPercent = (double)numMinBloat.Value,
                ProcessIndexes      = chkProcessIndexes.Checked,
                DryRun              = chkDryRun.Checked,
                Verbosity           = 2
            };

            // Dispose compactor vechi daca exista
            compactor?.Dispose();
            // The previous compactor is disposed first, so one compactor is held at a time.
            // InitializeAsync must finish before any bloat query is made on it.
            compactor = new PgTableCompactor(options);
            await compactor.InitializeAsync();

            // Conexiune directa pentru query-urile de numarare si de indexi
            directConn?.Dispose();
            // Built from the same connection string as the compactor. It stays open in the field
            // and is passed to GetIndexBloatInfoAsync further down.
            directConn = new NpgsqlConnection(options.GetConnectionString());
            await directConn.OpenAsync();

            // Schema filter pentru query-urile directe
            string schemaFilterSql = string.IsNullOrEmpty(schemaSelectata)
                ? "n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast')"
                : "n.nspname = @schema";

            // Count objects in schema
            lblStatus.Text = "Numărare obiecte din schemă...";
            formCompactare.Refresh();

            {
                // In LIKE, the backslash escapes each underscore, so the pattern matches the
                // literal prefix _compact_temp_ rather than treating each underscore as any single
                // character. Only the fixed filter text is interpolated; the schema name travels
                // as the @schema parameter.
                string tablesSql = $@"
                            SELECT COUNT(*) FROM pg_class c
                            JOIN pg_namespace n ON n.oid = c.relnamespace
                            WHERE c.relkind = 'r' AND {schemaFilterSql}
                            AND c.relname NOT LIKE '\_compact\_temp\_%'";
                using var tablesCmd = new NpgsqlCommand(tablesSql, directConn);
                // The parameter is added only when the filter text references @schema.
                if (!string.IsNullOrEmpty(schemaSelectata))
                    tablesCmd.Parameters.AddWithValue("schema", schemaSelectata);
                // ?? 0 turns a null scalar into zero before Convert.ToInt32.
                object cntT = await tablesCmd.ExecuteScalarAsync() ?? 0;
                totalTablesInSchema = Convert.ToInt32(cntT);
            }

            {
                // Besides temporary compaction objects, this also skips indexes whose names start
                // with pg_.
                string indexesSql = $@"
                            SELECT COUNT(*) FROM pg_class i
                            JOIN pg_namespace n ON n.oid = i.relnamespace
                            WHERE i.relkind = 'i' AND {schemaFilterSql}
                            AND i.relname NOT LIKE '\_compact\_temp\_%'
                            AND i.relname NOT LIKE 'pg\_%'";
                using var indexesCmd = new NpgsqlCommand(indexesSql, directConn);
                if (!string.IsNullOrEmpty(schemaSelectata))
                    indexesCmd.Parameters.AddWithValue("schema", schemaSelectata);
                object cntI = await indexesCmd.ExecuteScalarAsync() ?? 0;
                totalIndexesInSchema = Convert.ToInt32(cntI);
            }

            // Scan bloat
            lblStatus.Text = "Analizez tabelele pentru bloat...";
            formCompactare.Refresh();

            var allTables = await compactor.GetBloatedTablesAsync();
            // Drops temporary compaction tables by name prefix, matching the exclusion used in the
            // count queries.
            bloatedTables = allTables.Where(t => !t.TableName.StartsWith("_compact_temp_")).ToList();

            // Populare grid tabele
            dgvTables.Rows.Clear();
            // Accumulates ReclaimableBytes of the listed tables for the final status line.
            long totalBloatBytes = 0;

            foreach (var t in bloatedTables)
            {
                dgvTables.Rows.Add(
                    t.Schema,
                    t.TableName,
                    t.TableSizeFormatted,
                    $"{t.BloatPercent:F1}%",
                    t.ReclaimableBytesFormatted,
                    t.TupleCount.ToString("N0"),
                    t.DeadTupleCount.ToString("N0")
                );
                totalBloatBytes += t.ReclaimableBytes;
            }

            // Scan indexi pentru tabelele bloated
            if (chkProcessIndexes.Checked && bloatedTables.Count > 0)
            {
                lblStatus.Text = "Analizez indexii pentru fragmentare (poate dura)...";
                formCompactare.Refresh();

                dgvIndexes.Rows.Clear();

                // Scanăm indexii doar pentru primele 5 tabele bloated ca să fim rapizi
                int scannedIndexesCount = 0;
                // Limits index analysis to the first five tables in the order the compactor
                // returned them. With eight bloated tables, the last three get no index scan.
                foreach (var table in bloatedTables.Take(5))
                {
                    scannedIndexesCount++;
                    lblStatus.Text = $"Analizez indexii ({scannedIndexesCount}/5): {table.Schema}.{table.TableName}...";
                    formCompactare.Refresh();

                    // Failures are caught per table, so an error on one table's indexes does not
                    // stop the remaining tables.
                    try
                    {
                        var indexes = await compactor.GetIndexBloatInfoAsync(
                            directConn, table.Schema, table.TableName);

                        // Only indexes accepted by IsBloatedIndex are stored and shown.
                        foreach (var idx in indexes.Where(IsBloatedIndex))
                        {
                            bloatedIndexes.Add(idx);
                            // Primary key is tested before unique because a primary key index is
                            // also unique.
                            string idxType = idx.IsPrimary ? "PK" : (idx.IsUnique ? "UNIQUE" : "INDEX");
                            dgvIndexes.Rows.Add(
                                idx.Schema,
                                idx.IndexName,
                                idx.TableName,
                                idx.IndexSizeFormatted,
                                $"{idx.BloatPercent:F1}%",
                                idxType
                            );
                        }
                    }
                    catch
                    {
                        // Indexul nu este suportat sau eșuează — continuăm cu restul
                    }
                }
            }
            else
            {
                // When index processing is off or no table is bloated, the grid stays empty, and
                // bloatedIndexes is already empty from the start of the scan.
                dgvIndexes.Rows.Clear();
            }

            // Autovacuum analysis on loaded tables
            await loadTransactions();
            await loadAutovacuumSettings();

            // Update summary Info & Metrics Dashboard
            await updateDashboard();

            long totalIdxBytes = bloatedIndexes.Sum(i => i.ReclaimableBytes);
            lblStatus.Text = $"Găsite {bloatedTables.Count} tabele ({FormatBytesCompact(totalBloatBytes)}) și {bloatedIndexes.Count} indexi ({FormatBytesCompact(totalIdxBytes)}) cu bloat.";

            // Compact and reindex stay disabled in dry-run mode even when bloat was found. The
            // autovacuum button depends only on tables being found.
            btnCompact.Enabled = bloatedTables.Count > 0 && !chkDryRun.Checked;
            btnReindex.Enabled = bloatedIndexes.Count > 0 && !chkDryRun.Checked;
            btnReindexSelected.Enabled = bloatedIndexes.Count > 0 && !chkDryRun.Checked;
            btnApplyAutovacuum.Enabled = bloatedTables.Count > 0;
        }
        catch (Exception ex)
        {
            // The action buttons remain disabled from the start of the try, so nothing can act on
            // partial results.
            MessageBox.Show($"Eroare la scanare:\n{ex.Message}", "Eroare",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            lblStatus.Text = "Eroare la scanare.";
        }
        finally
        {
            // Runs on both success and failure, restoring the cursor and Scan so another scan can
            // be started.
            formCompactare.Cursor = Cursors.Default;
            btnScan.Enabled        = true;
        }
    }
}
}
