using System.Text;
using Npgsql;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        /// <summary>
        /// A click on a statement row of "Analiză SQL" shows the full query from pg_stat_statements
        /// and its EXPLAIN ANALYZE. The plan runs in a transaction that is rolled back, so a
        /// data-changing statement leaves no trace. Info and separator rows have no query id.
        /// </summary>
        private void DataGridViewProcese_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks come with RowIndex -1. The column check keeps this handler out when
            // the grid holds a different report.
            if (!showingSQLAnalysis || e.RowIndex < 0 || dataGridViewProcese.Columns[0].Name != "queryid")
                return;
            // Only a cell holding a long goes on. A bigint queryid arrives boxed as long, while
            // the other rows hold something else.
            if (dataGridViewProcese.Rows[e.RowIndex].Cells[0].Value is not long queryId)
                return;

            Cursor.Current = Cursors.WaitCursor;
            var detalii = new StringBuilder();
            try
            {
                using (var connection = new NpgsqlConnection(GetConnectionString()))
                {
                    connection.Open();
                    string query;
                    using (var command = new NpgsqlCommand("SELECT query FROM pg_stat_statements WHERE queryid = @id LIMIT 1", connection))
                    {
                        command.Parameters.AddWithValue("id", queryId);
                        // A statement that is no longer in pg_stat_statements yields null, which
                        // is read as an empty query. The EXPLAIN below then fails, and its message
                        // is shown.
                        query = command.ExecuteScalar() as string ?? "";
                    }
                    detalii.AppendLine("═══ QUERY COMPLET ═══").AppendLine(query).AppendLine().AppendLine("═══ EXPLAIN ANALYZE ═══");
                    // This is a separate try from the outer one, so a failed plan still leaves the
                    // full query text in the window.
                    try
                    {
                        // Disposing the transaction without a commit rolls it back, so rows
                        // written by an EXPLAIN ANALYZE of an INSERT, UPDATE or DELETE are undone.
                        // The reader and the command are disposed before the transaction.
                        using (var transaction = connection.BeginTransaction())
                        using (var command = new NpgsqlCommand("EXPLAIN ANALYZE " + query, connection, transaction) { CommandTimeout = 300 })
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                                detalii.AppendLine(reader.GetString(0));
                        }
                    }
                    catch (Exception explainEx)
                    {
                        // A normalized statement keeps $1, $2… in place of its constants, and a
                        // utility command has no plan: the reason is shown instead.
                        detalii.AppendLine("Nu s-a putut rula EXPLAIN ANALYZE: " + explainEx.Message);
                    }
                }
                AdaugaInJurnal($"Detalii query lent: {queryId}");
            }
            catch (Exception ex)
            {
                // The cursor is restored before the modal message box, and the return skips the
                // result window.
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Eroare la citirea query-ului:\n" + ex.Message, "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Cursor.Current = Cursors.Default;

            using (var form = new Form { Text = $"Query {queryId}", Size = new Size(900, 600), StartPosition = FormStartPosition.CenterParent })
            {
                // The text is first reduced to single \n line breaks and then converted to
                // Environment.NewLine, because a multiline TextBox breaks lines only on CRLF.
                form.Controls.Add(new TextBox
                {
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Both,
                    WordWrap = false,
                    Dock = DockStyle.Fill,
                    Font = new Font("Consolas", 9f),
                    Text = detalii.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine)
                });
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// The button cells of the grid: REINDEX in "Indecși fragmentați" and the two VACUUM columns of
        /// "Utilizare spațiu". Each cell's Tag holds the statement its row runs.
        /// </summary>
        private void DataGridViewProcese_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks report -1 for the row or the column. Only button columns continue.
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || dataGridViewProcese.Columns[e.ColumnIndex] is not DataGridViewButtonColumn coloana)
                return;
            var row = dataGridViewProcese.Rows[e.RowIndex];
            string comanda = row.Cells[e.ColumnIndex].Tag?.ToString() ?? "";
            if (string.IsNullOrEmpty(comanda))
                return;

            if (coloana.Name == "BtnReindex")
            {
                ExecuteReindexCommand(e.RowIndex, comanda, row.Cells[2].Value?.ToString() ?? "");
                return;
            }
            if (coloana.Name != "BtnVacuumFull" && coloana.Name != "BtnVacuumAnalyze")
                return;

            if (MessageBox.Show($"Executați comanda?\n\n{comanda}" +
                    (coloana.Name == "BtnVacuumFull" ? "\n\n⚠️ VACUUM FULL blochează tabela pe toată durata execuției!" : ""),
                    "Confirmare VACUUM", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                using (var connection = new NpgsqlConnection(GetConnectionString()))
                {
                    connection.Open();
                    // No transaction is opened because VACUUM cannot run inside a transaction
                    // block. The timeout is in seconds, so it allows one hour.
                    using (var command = new NpgsqlCommand(comanda, connection) { CommandTimeout = 3600 })
                        command.ExecuteNonQuery();
                }
                // The row color keeps the last outcome: green on success and coral on failure.
                row.DefaultCellStyle.BackColor = Color.LightGreen;
                Cursor.Current = Cursors.Default;
                MessageBox.Show($"Comanda a fost executată cu succes:\n{comanda}", "Succes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                AdaugaInJurnal($"VACUUM executat: {comanda}");
            }
            catch (Exception ex)
            {
                row.DefaultCellStyle.BackColor = Color.LightCoral;
                Cursor.Current = Cursors.Default;
                MessageBox.Show($"Eroare la executia comenzii:\n{comanda}\n\n{ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                AdaugaInJurnal($"EROARE VACUUM: {ex.Message}");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
