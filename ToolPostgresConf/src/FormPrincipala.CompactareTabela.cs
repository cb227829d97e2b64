/*
 * Compacts one bloated table chosen in the grid after the user confirms. When the force option is
 * ticked and a direct connection exists, it first drops the foreign keys that point to or from
 * that table. The shared compactor is disposed and replaced by a new one built from the main
 * form's connection fields, and the warnings it collects decide the method and notes in the final
 * summary. The dropped keys are recreated on success, on cancel and on error, and each path
 * reports the outcome its own way; only success starts a rescan. The finally block restores the
 * buttons and disposes and clears the cancellation source on every path.
 */
using Npgsql;
using System.Text;
using PgCompactTable;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
    private sealed partial class FereastraCompactare
    {
        internal static string QuoteSqlIdentifier(string? name)
        {
            // Doubles every embedded double quote and wraps the result in double quotes, so a name
            // like a"b becomes "a""b" and keeps its case and any spaces. Identifiers cannot be
            // bound as parameters, so every name spliced into SQL passes through here. A null name
            // yields "", which PostgreSQL rejects as a zero-length identifier.
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Runs as an async void handler, so only exceptions raised inside the try below reach the
        /// catch blocks; the guards and the confirmation before it are not covered.
        /// </summary>
        internal async void BtnCompactTable_Click(object? sender, EventArgs e)
        {
            // Returns silently when no compactor exists yet or the bloated list is empty, even
            // though a fresh compactor is built further down, so one must already exist for the
            // handler to act.
            if (compactor == null || bloatedTables.Count == 0)
            {
                return;
            }
            
            if (dgvTables.CurrentRow == null)
            {
                MessageBox.Show("Selectați o tabelă din listă pentru compactare.", "Atenție", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // Reads schema and table from the current row's named cells; a null cell value gives
            // null, which matches only a list entry whose name is also null.
            string? currentSchema = dgvTables.CurrentRow.Cells["Schema"].Value?.ToString();
            string? currentTable = dgvTables.CurrentRow.Cells["Table"].Value?.ToString();
            
            // Looks the row up in bloatedTables by schema and name, so the sizes shown and the
            // names used come from the scan data rather than the grid text; if no entry matches,
            // the handler stops with an error dialog.
            var tableInfo = bloatedTables.FirstOrDefault(t => t.Schema == currentSchema && t.TableName == currentTable);
            if (tableInfo == null)
            {
                MessageBox.Show("Nu s-a putut identifica tabela selectată.", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Shows size, bloat to one decimal (for example 37.24 shows as 37.2%) and reclaimable
            // space; any answer other than Yes stops before any state changes.
            var result = MessageBox.Show(
                $"Compactare tabela: {tableInfo.Schema}.{tableInfo.TableName}?\n" +
                $"Dimensiune: {tableInfo.TableSizeFormatted}, Bloat: {tableInfo.BloatPercent:F1}%\n" +
                $"Spațiu estimat de recuperat: {tableInfo.ReclaimableBytesFormatted}\n\n" +
                "ATENȚIE: Procesul poate dura mult!\n" +
                "Asigurați-vă că aveți backup.",
                "Confirmare Compactare",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);
                
            if (result != DialogResult.Yes) return;
            
            // A new source is created for each run. Its token is passed only to CompactTableAsync
            // and checked once after it, so the key queries before and after the compaction do not
            // react to cancellation.
            cts = new CancellationTokenSource();
            // Holds every foreign key found by the dependency query, whether or not its drop later
            // succeeds. It is declared before the try so the success, cancel and error paths can
            // all recreate from it, and its column lists arrive already quoted by the query.
            List<(string ConstraintName, string SourceSchema, string SourceTable, 
                  string Columns, string RefSchema, string RefTable, string RefColumns,
                  string OnDelete, string OnUpdate)> droppedFKs = new();

            try
            {
                // Locks scan, compact and reindex and enables cancel while this run awaits; the
                // finally block sets all four again.
                btnScan.Enabled = false;
                btnCompact.Enabled = false;
                btnReindex.Enabled = false;
                btnCancel.Enabled = true;
                progressBar.Value = 0;
                progressBar.Maximum = 100;

                // DACĂ ESTE BIFAT OPȚIUNEA FORȚARE, ștergem temporar FK-urile
                if (chkForceDeps.Checked && directConn != null)
                {
                    // Refresh repaints the form so the status text is visible before the awaited
                    // catalog query starts.
                    lblStatus.Text = $"Analizez dependințele pentru {tableInfo.FullName}...";
                    formCompactare.Refresh();
                    
                    // Finds foreign keys where the table is either the referenced side or the
                    // referencing side, so both incoming and outgoing keys are collected. unnest
                    // pairs conkey and confkey by position, and WITH ORDINALITY keeps that order
                    // in both string_agg calls, so a key on (a, b) referencing (x, y) yields the
                    // lists a, b and x, y in matching order. The action codes map to the keywords
                    // used later in ON DELETE and ON UPDATE, with NO ACTION as the fallback.
                    string sqlGetFKs = @"
                        SELECT
                            con.conname AS constraint_name,
                            nsp_src.nspname AS source_schema,
                            cl_src.relname AS source_table,
                            string_agg(quote_ident(att_src.attname), ', ' ORDER BY u.attposition) AS source_columns,
                            nsp_tgt.nspname AS target_schema,
                            cl_tgt.relname AS target_table,
                            string_agg(quote_ident(att_tgt.attname), ', ' ORDER BY u.attposition) AS target_columns,
                            CASE con.confdeltype
                                WHEN 'a' THEN 'NO ACTION'
                                WHEN 'r' THEN 'RESTRICT'
                                WHEN 'c' THEN 'CASCADE'
                                WHEN 'n' THEN 'SET NULL'
                                WHEN 'd' THEN 'SET DEFAULT'
                                ELSE 'NO ACTION'
                            END AS on_delete,
                            CASE con.confupdtype
                                WHEN 'a' THEN 'NO ACTION'
                                WHEN 'r' THEN 'RESTRICT'
                                WHEN 'c' THEN 'CASCADE'
                                WHEN 'n' THEN 'SET NULL'
                                WHEN 'd' THEN 'SET DEFAULT'
                                ELSE 'NO ACTION'
                            END AS on_update
                        FROM pg_constraint con
                        JOIN pg_class cl_src ON con.conrelid = cl_src.oid
                        JOIN pg_namespace nsp_src ON cl_src.relnamespace = nsp_src.oid
                        JOIN pg_class cl_tgt ON con.confrelid = cl_tgt.oid
                        JOIN pg_namespace nsp_tgt ON cl_tgt.relnamespace = nsp_tgt.oid
                        CROSS JOIN LATERAL unnest(con.conkey, con.confkey) WITH ORDINALITY AS u(conkey, confkey, attposition)
                        JOIN pg_attribute att_src ON att_src.attrelid = cl_src.oid AND att_src.attnum = u.conkey
                        JOIN pg_attribute att_tgt ON att_tgt.attrelid = cl_tgt.oid AND att_tgt.attnum = u.confkey
                        WHERE con.contype = 'f'
                        AND (
                            (nsp_tgt.nspname = @schema AND cl_tgt.relname = @table)
                            OR (nsp_src.nspname = @schema AND cl_src.relname = @table)
                        )
                        GROUP BY con.conname, nsp_src.nspname, cl_src.relname, nsp_tgt.nspname, cl_tgt.relname, con.confdeltype, con.confupdtype
                        ORDER BY source_schema, source_table, constraint_name";
                    
                    using (var cmd = new NpgsqlCommand(sqlGetFKs, directConn))
                    {
                        cmd.CommandTimeout = 60;
                        // Schema and table are bound as parameters, and a null becomes an empty
                        // string, which no catalog name equals.
                        cmd.Parameters.AddWithValue("schema", tableInfo.Schema ?? string.Empty);
                        cmd.Parameters.AddWithValue("table", tableInfo.TableName ?? string.Empty);
                        await using var reader = await cmd.ExecuteReaderAsync();
                        while (await reader.ReadAsync())
                        {
                            // Columns are read by position in SELECT order, matching the tuple
                            // fields one to one.
                            droppedFKs.Add((
                                reader.GetString(0),  // constraint_name
                                reader.GetString(1),  // source_schema
                                reader.GetString(2),  // source_table
                                reader.GetString(3),  // source_columns
                                reader.GetString(4),  // target_schema
                                reader.GetString(5),  // target_table
                                reader.GetString(6),  // target_columns
                                reader.GetString(7),  // on_delete
                                reader.GetString(8)   // on_update
                            ));
                        }
                    }
                    
                    // Ștergem FK-urile
                    if (droppedFKs.Count > 0)
                    {
                        lblStatus.Text = $"Dezactivez {droppedFKs.Count} foreign key(s)...";
                        formCompactare.Refresh();
                        
                        // Each key is dropped in its own statement and its own try, so one failure
                        // does not stop the remaining drops.
                        foreach (var fk in droppedFKs)
                        {
                            try
                            {
                                // Schema, table and constraint names go through
                                // QuoteSqlIdentifier, so mixed-case names such as MyTable are kept
                                // exactly.
                                string sqlDrop = $"ALTER TABLE {QuoteSqlIdentifier(fk.SourceSchema)}.{QuoteSqlIdentifier(fk.SourceTable)} DROP CONSTRAINT {QuoteSqlIdentifier(fk.ConstraintName)}";
                                using (var cmd = new NpgsqlCommand(sqlDrop, directConn))
                                {
                                    cmd.CommandTimeout = 60;
                                    await cmd.ExecuteNonQueryAsync();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed drop leaves the key in droppedFKs, so that key is still
                                // part of every recreation pass below.
                                compactWarnings.Add($"Nu s-a putut șterge FK {fk.ConstraintName}: {ex.Message}");
                            }
                        }
                        
                        // The journal count is the number of keys found, not the number whose drop
                        // succeeded.
                        formPrincipala.AdaugaInJurnal($"Dezactivate {droppedFKs.Count} FK pentru compactare: {tableInfo.FullName}");
                    }
                }

                // Connection settings come from the main form's fields. A port text that does not
                // parse, such as an empty box, falls back to 5432, and an empty schema selection
                // becomes null. The database name is fixed, and DryRun is false and Force true on
                // this path regardless of the dry-run checkbox.
                var options = new CompactOptions
                {
                    Host = formPrincipala.ExtrageHost(formPrincipala.comboBoxHost.Text),
                    Port = int.TryParse(formPrincipala.tBPort.Text, out int port) ? port : 5432,
                    Database = "postgres",
                    Username = formPrincipala.tBUtilizator.Text.Trim(),
                    Password = formPrincipala.tBParola.Text,
                    Schema = string.IsNullOrEmpty(schemaSelectata) ? null : schemaSelectata,
                    MinBloatPercent = (double)numMinBloat.Value,
                    ProcessIndexes = chkProcessIndexes.Checked,
                    DryRun = false,
                    Force = true,
                    Verbosity = 2
                };

                // The existing compactor is disposed and replaced so the new one uses the current
                // options. The two lists are cleared next, so the summary reflects only what this
                // run adds.
                compactor?.Dispose();
                compactWarnings.Clear();
                compactErrors.Clear();
                
                // The collector receives the same warning and error lists that the summary below
                // reads.
                var collector = new CompactProgressCollector(compactWarnings, compactErrors);
                compactor = new PgCompactTable.PgTableCompactor(options, collector);
                // Initialization is awaited before compaction starts.
                await compactor.InitializeAsync();

                lblCurrentTable.Text = $"{tableInfo.Schema}.{tableInfo.TableName}";
                lblStatus.Text = $"Compactare {tableInfo.FullName}...";
                // Progress is set to 25 here and to 100 after success; nothing else in this method
                // moves it.
                progressBar.Value = 25;

                var compactResult = await compactor.CompactTableAsync(tableInfo.Schema, tableInfo.TableName, cts.Token);
                // CompactTableAsync reports a failure or a cancellation in its result instead of
                // throwing, so both are raised here for the handlers below.
                cts.Token.ThrowIfCancellationRequested();
                if (!compactResult.Success) throw new InvalidOperationException(compactResult.ErrorMessage);

                progressBar.Value = 100;
                lblProgressPct.Text = "100%";

                // A result of zero or less shows the already-compact text instead of a formatted
                // size.
                string bytesRecovered = compactResult.BytesReclaimed > 0 
                    ? FormatBytesCompact(compactResult.BytesReclaimed)
                    : "0 B (tabela era deja compactă)";
                    
                // The method is inferred from warning text. Any warning containing VACUUM FULL
                // selects the VACUUM FULL label; otherwise the recreate-and-rename label is shown.
                bool usedVacuumFull = compactWarnings.Any(w => w.Contains("VACUUM FULL"));
                string method = usedVacuumFull ? "VACUUM FULL (tabela are dependențe)" : "Recreare (CREATE → INSERT → RENAME)";
                
                var msg = new StringBuilder();
                msg.AppendLine($"✅ Compactare completă!\n");
                msg.AppendLine($"Tabelă: {tableInfo.FullName}");
                msg.AppendLine($"Metodă: {method}");
                msg.AppendLine($"Spațiu recuperat: {bytesRecovered}");
                msg.AppendLine($"Indexi reconstruiți: {compactResult.IndexesRebuilt}");
                msg.AppendLine($"Durată: {compactResult.Duration.TotalSeconds:F1} secunde");
                
                // In the VACUUM FULL case only the first three warnings are examined, and of those
                // only ones mentioning dependențe are listed, with the trailing explanation
                // removed. For example, with W1 not matching and W2, W3 and W4 matching, only W2
                // and W3 appear.
                if (usedVacuumFull && compactWarnings.Count > 0)
                {
                    msg.AppendLine($"\nℹ️ Informații:");
                    foreach (var w in compactWarnings.Take(3))
                    {
                        if (w.Contains("dependențe"))
                            msg.AppendLine($"  • {w.Replace(" - se face VACUUM FULL în loc de recreare", "")}");
                    }
                }
                else if (compactWarnings.Count > 0)
                {
                    // The header gives the total count and at most five warnings follow, so with
                    // eight warnings the header says 8 and five are listed.
                    msg.AppendLine($"\n⚠ Avertismente ({compactWarnings.Count}):");
                    foreach (var w in compactWarnings.Take(5))
                        msg.AppendLine($"  • {w}");
                }
                
                // Recreăm FK-urile șterse
                if (droppedFKs.Count > 0 && directConn != null)
                {
                    lblStatus.Text = $"Recreez {droppedFKs.Count} foreign key(s)...";
                    formCompactare.Refresh();
                    
                    // Recreation on success appends its outcome to the same summary, which is
                    // shown once at the end.
                    int recreated = 0;
                    List<string> fkErrors = new();
                    
                    foreach (var fk in droppedFKs)
                    {
                        try
                        {
                            // The column lists are inserted as they are because the query already
                            // quoted them with quote_ident; only the plain name strings go through
                            // QuoteSqlIdentifier. The ON DELETE and ON UPDATE keywords come from
                            // the query's fixed CASE values.
                            string sqlRecreate = $@"ALTER TABLE {QuoteSqlIdentifier(fk.SourceSchema)}.{QuoteSqlIdentifier(fk.SourceTable)}
                                        ADD CONSTRAINT {QuoteSqlIdentifier(fk.ConstraintName)}
                                        FOREIGN KEY ({fk.Columns})
                                        REFERENCES {QuoteSqlIdentifier(fk.RefSchema)}.{QuoteSqlIdentifier(fk.RefTable)} ({fk.RefColumns})
                                        ON DELETE {fk.OnDelete} ON UPDATE {fk.OnUpdate}";
                            
                            using (var cmd = new NpgsqlCommand(sqlRecreate, directConn))
                            {
                                // Adding a foreign key checks the existing rows against the
                                // referenced table, so this timeout is double the one used for
                                // dropping.
                                cmd.CommandTimeout = 120;
                                await cmd.ExecuteNonQueryAsync();
                                recreated++;
                            }
                        }
                        catch (Exception ex)
                        {
                            fkErrors.Add($"{fk.ConstraintName}: {ex.Message}");
                        }
                    }
                    
                    // The recreated line appears only when at least one key came back; if none
                    // did, only the error section is added.
                    if (recreated > 0)
                    {
                        msg.AppendLine($"\n🔗 FK recreate: {recreated}/{droppedFKs.Count}");
                        formPrincipala.AdaugaInJurnal($"Recreate {recreated}/{droppedFKs.Count} FK după compactare: {tableInfo.FullName}");
                    }
                    
                    // At most three failures are listed, with the full count in the header.
                    if (fkErrors.Count > 0)
                    {
                        msg.AppendLine($"\n❌ Erori la recreare FK ({fkErrors.Count}):");
                        foreach (var err in fkErrors.Take(3))
                            msg.AppendLine($"  • {err}");
                    }
                }
                
                // The dialog blocks until closed, so the status update, journal entry and rescan
                // follow only after the user dismisses it.
                MessageBox.Show(msg.ToString(), "Completat", MessageBoxButtons.OK, MessageBoxIcon.Information);

                lblStatus.Text = $"Completat: {bytesRecovered} recuperați din {tableInfo.FullName}. Se rescanează...";
                formPrincipala.AdaugaInJurnal($"Compactare completată: {tableInfo.FullName}, {bytesRecovered} recuperați");

                // The rescan is started only on success. It refreshes bloatedTables, and the
                // cancel and error paths leave that list as it was. A disabled button ignores
                // PerformClick, so Scan is enabled first.
                btnScan.Enabled = true;
                btnScan.PerformClick();
            }
            catch (OperationCanceledException)
            {
                // Cancellation recreates the keys; the journal counts those restored, and the keys
                // that could not come back are shown.
                lblStatus.Text = "Compactare anulată.";
                
                // Recreăm FK-urile dacă anulăm
                if (droppedFKs.Count > 0 && directConn != null)
                {
                    lblStatus.Text = "Compactare anulată. Recreez foreign key-urile...";
                    int recreated = 0;
                    List<string> fkErrors = new();
                    foreach (var fk in droppedFKs)
                    {
                        try
                        {
                            string sqlRecreate = $@"ALTER TABLE {QuoteSqlIdentifier(fk.SourceSchema)}.{QuoteSqlIdentifier(fk.SourceTable)}
                                        ADD CONSTRAINT {QuoteSqlIdentifier(fk.ConstraintName)}
                                        FOREIGN KEY ({fk.Columns})
                                        REFERENCES {QuoteSqlIdentifier(fk.RefSchema)}.{QuoteSqlIdentifier(fk.RefTable)} ({fk.RefColumns})
                                        ON DELETE {fk.OnDelete} ON UPDATE {fk.OnUpdate}";
                            
                            using (var cmd = new NpgsqlCommand(sqlRecreate, directConn))
                            {
                                cmd.CommandTimeout = 120;
                                await cmd.ExecuteNonQueryAsync();
                                recreated++;
                            }
                        }
                        catch (Exception fkEx) { fkErrors.Add($"{fk.ConstraintName}: {fkEx.Message}"); }
                    }
                    // The journal line is written even when no key came back, for example 0/3.
                    formPrincipala.AdaugaInJurnal($"FK recreate ({recreated}/{droppedFKs.Count}) după anulare compactare: {tableInfo.FullName}");
                    if (fkErrors.Count > 0)
                        MessageBox.Show($"❌ Erori la recreare FK ({fkErrors.Count}):\n{string.Join("\n", fkErrors.Take(3))}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // The error dialog appears before the keys are recreated. The journal counts the
                // keys restored, and the keys that could not come back are shown.
                MessageBox.Show($"Eroare la compactare:\n{ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                lblStatus.Text = "Eroare la compactare.";
                
                // Recreăm FK-urile dacă eșuează
                if (droppedFKs.Count > 0 && directConn != null)
                {
                    lblStatus.Text = "Eroare la compactare. Recreez foreign key-urile...";
                    int recreated = 0;
                    List<string> fkErrors = new();
                    foreach (var fk in droppedFKs)
                    {
                        try
                        {
                            string sqlRecreate = $@"ALTER TABLE {QuoteSqlIdentifier(fk.SourceSchema)}.{QuoteSqlIdentifier(fk.SourceTable)}
                                        ADD CONSTRAINT {QuoteSqlIdentifier(fk.ConstraintName)}
                                        FOREIGN KEY ({fk.Columns})
                                        REFERENCES {QuoteSqlIdentifier(fk.RefSchema)}.{QuoteSqlIdentifier(fk.RefTable)} ({fk.RefColumns})
                                        ON DELETE {fk.OnDelete} ON UPDATE {fk.OnUpdate}";
                            
                            using (var cmd = new NpgsqlCommand(sqlRecreate, directConn))
                            {
                                cmd.CommandTimeout = 120;
                                await cmd.ExecuteNonQueryAsync();
                                recreated++;
                            }
                        }
                        catch (Exception fkEx) { fkErrors.Add($"{fk.ConstraintName}: {fkEx.Message}"); }
                    }
                    // Same reporting as the cancel path: the journal records restored over found,
                    // and up to three failures are shown in a second dialog after the error
                    // dialog.
                    formPrincipala.AdaugaInJurnal($"FK recreate ({recreated}/{droppedFKs.Count}) după eroare compactare: {tableInfo.FullName}");
                    if (fkErrors.Count > 0)
                        MessageBox.Show($"❌ Erori la recreare FK ({fkErrors.Count}):\n{string.Join("\n", fkErrors.Take(3))}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                btnScan.Enabled = true;
                // Compact and reindex are re-enabled only when their lists are non-empty and the
                // dry-run box is unticked.
                btnCompact.Enabled = bloatedTables.Count > 0 && !chkDryRun.Checked;
                btnReindex.Enabled = bloatedIndexes.Count > 0 && !chkDryRun.Checked;
                btnCancel.Enabled = false;
                // Disposed on every path, and the field is set to null so no used source is left
                // for the next run, which creates its own.
                cts?.Dispose();
                cts = null;
            }
        }
    }
    }
}
