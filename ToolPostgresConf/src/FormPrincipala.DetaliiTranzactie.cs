/*
 * Handles the buttons of a transaction-details dialog: closing it, copying the shown query to the
 * clipboard, and forcibly ending the shown session with PostgreSQL's pg_terminate_backend. The
 * fields must be set before any handler runs. The null! initialisers only silence nullable
 * warnings. Termination runs on the compaction window's direct connection. After it succeeds, the
 * handler logs, closes the dialog, then reloads the transaction list and the dashboard.
 */
using Npgsql;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
    /// <summary>
    /// The transaction-details dialog of the compaction window: fereastra is the window's state,
    /// pid the session shown.
    /// </summary>
    private sealed class DetaliiTranzactie
    {
        internal FereastraCompactare fereastra = null!;
        internal string? pid;
        internal Form detailsForm = null!;
        internal TextBox queryText = null!;

        internal void OnCloseClick(object? s, EventArgs ev) => detailsForm.Close();

        internal void OnCopyQueryClick(object? s, EventArgs ev)
        {
            // Clipboard.SetText throws on an empty string, so an empty query is skipped.
            if (!string.IsNullOrEmpty(queryText.Text)) Clipboard.SetText(queryText.Text);
        }

        /*----------------------------
          API Kill Tranzactie dialog detalii tabel de asteptare
        ------------------------------*/
        
        internal async void OnTerminateClick(object? s, EventArgs ev)
        {
            if (MessageBox.Show($"Terminați forțat tranzacția cu PID {pid}?\n\n⚠️ ATENȚIE: Aceasta va anula toate modificările nesalvate!",
                "Confirmare Kill", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // The handler is async void, so any exception not caught here would escape to the
                // UI thread. This catch also covers failures in the two refreshes below.
                try
                {
                    // The pid is sent as text and cast to int on the server. A non-numeric pid
                    // fails there and ends in the catch below.
                    using var cmd = new NpgsqlCommand("SELECT pg_terminate_backend(@pid::int)", fereastra.directConn);
                    cmd.Parameters.AddWithValue("pid", pid);
                    var result = await cmd.ExecuteScalarAsync();
                    // A false or null result shows no message at all.
                    if (result is bool success && success)
                    {
                        MessageBox.Show($"Tranzacția {pid} a fost terminată.", "Succes", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        fereastra.formPrincipala.AdaugaInJurnal($"Tranzacție terminată din dialog detalii: PID {pid}");
                        detailsForm.Close(); // Închide dialogul
                        await fereastra.loadTransactions(); // Refresh lista
                        await fereastra.updateDashboard(); // Refresh dashboard
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Eroare: {ex.Message}", "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
    }
}
