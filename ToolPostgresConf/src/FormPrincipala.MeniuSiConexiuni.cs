/*
 * Fills the host picker from a dbparams.ini file, turns the chosen host, port and credentials into
 * a PostgreSQL connection string, and handles the form's menu actions for export, saved settings,
 * history and the activity journal. Connection data flows from CitesteConexiuniFisierIni into
 * PopuleazaHosturi, which stores each entry in the shared conexiuniDisponibile dictionary under
 * its combo box display text. The selection handler and ExtrageHost then look entries up by that
 * same text, so PopuleazaHosturi has to run before the lookups can find anything.
 * GetConnectionString reads the resolved host together with the port, user and password boxes.
 * Most menu handlers read or write plain text files in Application.StartupPath and record what
 * they did through AdaugaInJurnal.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Net.NetworkInformation;
using System.Data.Common;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        // Verifică domeniul rețelei și afișează/ascunde comboBox-ul pentru hosturi
        private void VerificaDomeniu()
        {
            // Any exception here, such as a failure reading the machine's network properties, ends
            // in the catch branch, which treats the machine as being outside the domain.
            try
            {
                // The machine's DNS domain is compared to one fixed name, ignoring case. Only an
                // exact match shows and enables the host picker for remote servers.
                if (IPGlobalProperties.GetIPGlobalProperties().DomainName.Equals("intern.example", StringComparison.OrdinalIgnoreCase))
                {
                    comboBoxHost.Visible = true;
                    lblHost.Visible = true;
                    comboBoxHost.Enabled = true;
                    comboBoxHost.BackColor = Color.White;
                }
                else
                {
                    // Outside the domain the picker is hidden and its text is forced to localhost.
                    // ExtrageHost then gets "localhost", either from the dictionary or as plain
                    // manual text, so only the local server can be reached.
                    comboBoxHost.Visible = false;
                    lblHost.Visible = false;
                    comboBoxHost.Text = "localhost";
                }
            }
            catch
            {
                // This repeats the outside-domain branch, so a failure while checking the domain
                // also locks the form to localhost.
                comboBoxHost.Visible = false;
                lblHost.Visible = false;
                comboBoxHost.Text = "localhost";
            }
        }

        /// <summary>
        /// Returns one fixed multi-line text that no input changes. In the verbatim @ literal, each
        /// doubled quote becomes a single quote character in the returned text.
        /// </summary>
        private string GetComentariiContent()
        {
            return @"================================================================================
                    PGCONF - COMENTARII SI EXPLICATII
                    PostgreSQL Configuration Tool
                    Exemplu Soft SA / SelreVel
================================================================================

Acest fisier contine informatii suplimentare si recomandari pentru:
1. Curatarea automata a log-urilor PostgreSQL
2. Optimizarea rapoartelor complexe cu SET LOCAL

================================================================================
SECTIUNEA 1: CURATARE AUTOMATA LOG-URI POSTGRESQL
================================================================================

PROBLEMA:
---------
PostgreSQL genereaza fisiere log zilnice care pot ocupa spatiu considerabil
pe disc in timp. Fara o strategie de curatare, discul se poate umple.

SOLUTIA PENTRU WINDOWS:
-----------------------
Creati un Task Scheduler care ruleaza zilnic si sterge log-urile mai vechi
de 21 zile.

PASUL 1: Creati scriptul PowerShell
-----------------------------------
Salvati urmatorul continut ca: C:\Scripts\CleanPostgreSQLLogs.ps1

# CleanPostgreSQLLogs.ps1
# Sterge log-urile PostgreSQL mai vechi de 21 zile

$logPath = ""D:\Program Files\PostgreSQL\16\data\log""  # Ajustati calea!
$daysToKeep = 21
$cutoffDate = (Get-Date).AddDays(-$daysToKeep)

Get-ChildItem -Path $logPath -Filter ""postgres-*.log"" |
    Where-Object { $_.LastWriteTime -lt $cutoffDate } |
    Remove-Item -Force

Write-Host ""Curatare completata: $(Get-Date)""

PASUL 2: Configurati Task Scheduler
-----------------------------------
1. Deschideti Task Scheduler (taskschd.msc)
2. Create Task > Name: ""PostgreSQL Log Cleanup""
3. Triggers > New > Daily la 02:00 AM
4. Actions > New > Start a program:
   - Program: powershell.exe
   - Arguments: -ExecutionPolicy Bypass -File ""C:\Scripts\CleanPostgreSQLLogs.ps1""
5. Conditions: debifati ""Start only if computer is on AC power""
6. Settings: bifati ""Run task as soon as possible after scheduled start is missed""

NOTA: Ajustati calea $logPath in functie de instalarea PostgreSQL!


================================================================================
SECTIUNEA 2: OPTIMIZARE RAPOARTE COMPLEXE CU SET LOCAL
================================================================================

CONTEXT:
--------
Pentru rapoarte complexe cu multe tabele (10+), parametrii default PostgreSQL
pot genera planuri de executie suboptimale. In loc sa modificam postgresql.conf
global (riscant pentru OLTP), folosim SET LOCAL in tranzactii.

DE CE SET LOCAL SI NU SETARI GLOBALE?
-------------------------------------
- SET LOCAL afecteaza DOAR tranzactia curenta
- Dupa COMMIT/ROLLBACK, parametrii REVIN AUTOMAT la valorile din postgresql.conf
- Nu afecteaza alte conexiuni sau operatiuni OLTP
- Sigur pentru productie

PARAMETRII RECOMANDATI PENTRU RAPOARTE COMPLEXE:
------------------------------------------------
| Parametru              | Valoare  | Explicatie                                |
|------------------------|----------|-------------------------------------------|
| enable_nestloop        | off      | Forteaza Hash/Merge Join pentru tabele mari|
| join_collapse_limit    | 16       | Permite reordonare pentru 16 tabele       |
| from_collapse_limit    | 16       | Trebuie egal cu join_collapse_limit       |
| work_mem               | 256MB    | Memorie pentru sortari si hash-uri        |
| hash_mem_multiplier    | 2.0      | 2x work_mem pentru operatii hash          |
| plan_cache_mode        | force... | Forteaza plan nou, nu cached              |

EXEMPLU SQL COMPLET:
--------------------

BEGIN;
  -- Seteaza parametri agresivi DOAR pentru aceasta tranzactie
  SET LOCAL enable_nestloop = off;           -- CHEIA pentru tabele mari!
  SET LOCAL join_collapse_limit = 16;
  SET LOCAL from_collapse_limit = 16;
  SET LOCAL work_mem = '256MB';
  SET LOCAL hash_mem_multiplier = 2.0;
  SET LOCAL plan_cache_mode = 'force_custom_plan';

  -- Executa raportul complex
  SELECT
    n.nrdoc, n.datadoc, p.denumire as partener, o.denumire as obiect,
    ns.cantitate, ns.pret, ns.valoare
  FROM nir n
    JOIN nirstoc ns ON n.codnir = ns.codnir
    JOIN obiect o ON ns.codobiect = o.codobiect
    JOIN partener p ON n.codpartener = p.codpartener
    JOIN ngest g ON ns.codgestiune = g.codgestiune
    -- ... alte tabele (16+ tabele in total)
  WHERE n.datadoc BETWEEN '2025-01-01' AND '2025-12-31';

COMMIT;  -- Parametrii REVIN AUTOMAT la valorile din postgresql.conf!

COMENZI UTILE PENTRU RESETARE:
------------------------------
RESET enable_nestloop;     -- Reseteaza un singur parametru
RESET join_collapse_limit;
RESET ALL;                 -- Reseteaza TOTI parametrii la default sesiune
DISCARD PLANS;             -- Invalideaza planurile cached
DISCARD ALL;               -- Reset complet sesiune (parametri + planuri + temp)

CAND SA FOLOSESTI ACESTE SETARI:
--------------------------------
[x] Rapoarte cu 10+ tabele in JOIN
[x] Tabele mari (10.000+ randuri)
[x] JOIN-uri DOAR cu = (equality)
[x] Returnezi multe randuri (nu EXISTS/LIMIT mic)
[x] Query-ul dureaza mult cu setarile default

CAND SA NU FOLOSESTI:
---------------------
[ ] Operatiuni OLTP simple (INSERT, UPDATE, DELETE punctuale)
[ ] Query-uri cu EXISTS, NOT EXISTS, LIMIT mic
[ ] JOIN-uri cu <, >, LIKE, BETWEEN (Nested Loop e singura optiune)
[ ] Tabele mici (sub 1000 randuri)


================================================================================
SECTIUNEA 3: IMPLEMENTARE IN COD (DELPHI/PASCAL)
================================================================================

procedure TQueryMode.ApplyComplexReportMode(AConnection: TFDConnection);
// Foloseste DOAR pentru rapoarte care indeplinesc conditiile:
// - 10+ tabele in JOIN
// - Tabele mari (10K+ randuri)
// - JOIN-uri DOAR cu = (nu <, >, LIKE)
// - Returnezi multe randuri (nu EXISTS/LIMIT)
begin
  // IMPORTANT: SET LOCAL - revine automat dupa COMMIT
  AConnection.ExecSQL('SET LOCAL enable_nestloop = off');
  AConnection.ExecSQL('SET LOCAL work_mem = ''256MB''');
  AConnection.ExecSQL('SET LOCAL join_collapse_limit = 16');
  AConnection.ExecSQL('SET LOCAL from_collapse_limit = 16');
  AConnection.ExecSQL('SET LOCAL hash_mem_multiplier = 2.0');
  AConnection.ExecSQL('SET LOCAL plan_cache_mode = ''force_custom_plan''');
end;

procedure TQueryMode.ApplyNormalMode(AConnection: TFDConnection);
// Pentru operatiuni normale OLTP - reseteaza la default
begin
  AConnection.ExecSQL('RESET ALL');
end;


================================================================================
SECTIUNEA 4: RELATIA DINTRE PARAMETRII DE PLANIFICARE
================================================================================

REGULA CRITICA:
---------------
  join_collapse_limit < geqo_threshold

Daca sunt EGALE, se activeaza GEQO (Genetic Query Optimizer) prematur,
rezultand planuri IMPREVIZIBILE.

CONFIGURATIE RECOMANDATA (postgresql.conf):
-------------------------------------------
  geqo_threshold = 20         # GEQO doar pentru 20+ tabele
  join_collapse_limit = 16    # Reordonare pana la 16 tabele
  from_collapse_limit = 16    # Egal cu join_collapse_limit

DIAGRAMA:
---------
  Numar tabele:  1    8    12   16   20   24   30
                 |    |    |    |    |    |    |
  geqo=12:       |====|====|GEQO|GEQO|GEQO|GEQO|  <- GEQO de la 12 (rau!)
  geqo=20:       |====|====|====|====|GEQO|GEQO|  <- GEQO de la 20 (corect!)
                              ^^^^
                   Exhaustive search pentru 12-19 tabele


================================================================================
SURSE SI REFERINTE
================================================================================

1. Google Cloud: How join_collapse_limit and geqo_threshold can help optimize
   complex queries
   https://medium.com/google-cloud/how-join-collapse-limit-and-geqo-threshold...

2. PostgreSQL Documentation: Query Planning
   https://www.postgresql.org/docs/current/runtime-config-query.html

3. CYBERTEC: Join strategies and performance in PostgreSQL
   https://www.cybertec-postgresql.com/en/join-strategies-and-performance-in-postgresql/

4. pganalyze: The surprising logic of work_mem and how to tune it
   https://pganalyze.com/blog/5mins-postgres-work-mem-tuning


================================================================================
                    Document generat de PGConf
                    Exemplu Soft SA / SelreVel
================================================================================
";
        }

        /// <summary>
        /// Citește conexiunile disponibile din fișierul dbparams.ini
        /// Format: [POSTGRESQL] urmat de linii cu format NUME=HOST:PORT
        /// </summary>
        private List<ConexiuneInfo> CitesteConexiuniFisierIni()
        {
            // The list stays empty when no file is found. The caller still adds its own localhost
            // entry, so an empty result is a valid outcome and not an error.
            var conexiuni = new List<ConexiuneInfo>();

            // Căutăm fișierul dbparams.ini în mai multe locații posibile
            string[] locatiiPosibile = new string[] {
                "dbparams.ini",
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dbparams.ini"),
                System.IO.Path.Combine(Environment.CurrentDirectory, "dbparams.ini")
            };

            // The candidate paths are checked in order and the first existing one wins. The bare
            // name resolves against the current directory, as the third entry does, so the
            // application folder is effectively checked after the working directory.
            string fisierGasit = null;
            foreach (var locatie in locatiiPosibile)
            {
                if (System.IO.File.Exists(locatie))
                {
                    fisierGasit = locatie;
                    break;
                }
            }

            // A missing file returns an empty list without any message. Only read or parse errors
            // inside the try show a warning.
            if (fisierGasit == null)
            {
                return conexiuni;
            }

            try
            {
                // Tracks whether the current line is inside the [POSTGRESQL] section. Only
                // key=value lines seen while this is true become connections.
                bool sectiunePostgresGasita = false;

                foreach (var linie in System.IO.File.ReadAllLines(fisierGasit))
                {
                    // Ignorăm liniile goale
                    string linieTrimmed = linie.Trim();
                    // Lines are trimmed first, so an indented "  [POSTGRESQL]" still counts as a
                    // header and blank or whitespace-only lines are skipped.
                    if (string.IsNullOrWhiteSpace(linieTrimmed))
                        continue;

                    // Verificăm dacă începem secțiunea [POSTGRESQL]
                    if (linieTrimmed.Equals("[POSTGRESQL]", StringComparison.OrdinalIgnoreCase))
                    {
                        sectiunePostgresGasita = true;
                        continue;
                    }

                    // Dacă am întâlnit alt secțiune, ieșim din secțiunea POSTGRESQL
                    if (linieTrimmed.StartsWith("[") && linieTrimmed.EndsWith("]"))
                    {
                        // Any other bracketed header ends the PostgreSQL section. If the file has
                        // a later [POSTGRESQL] header, it turns the flag back on, so entries from
                        // several such sections are combined.
                        sectiunePostgresGasita = false;
                        continue;
                    }

                    // Procesăm liniile din secțiunea POSTGRESQL
                    if (sectiunePostgresGasita && linieTrimmed.Contains("="))
                    {
                        // The line is split only at the first '='. "SRV1=db01:5433=x" gives the
                        // name "SRV1" and the value "db01:5433=x", and a line such as "=db01"
                        // gives an empty name that is still added.
                        var parti = linieTrimmed.Split(new char[] { '=' }, 2);
                        if (parti.Length == 2)
                        {
                            string nume = parti[0].Trim();
                            string valoare = parti[1].Trim();

                            // Ignorăm SERVERNAME și DBNAME
                            if (nume.Equals("SERVERNAME", StringComparison.OrdinalIgnoreCase) ||
                                nume.Equals("DBNAME", StringComparison.OrdinalIgnoreCase))
                                continue;

                            // A new entry is created for every key=value line that is kept. A name
                            // that appears twice produces two entries, and PopuleazaHosturi then
                            // keeps only the last one in the dictionary but both in the combo box.
                            var conexiune = new ConexiuneInfo();
                            conexiune.Nume = nume;

                            // Parsează valoarea: HOST sau HOST:PORT
                            if (valoare.Contains(":"))
                            {
                                // The value is split only at the first ':'. "db01:5433" gives Host
                                // "db01" and Port "5433". A value with no colon, such as "db01",
                                // sets only Host and leaves Port at whatever default ConexiuneInfo
                                // has.
                                var portParts = valoare.Split(new char[] { ':' }, 2);
                                if (portParts.Length == 2)
                                {
                                    conexiune.Host = portParts[0].Trim();
                                    conexiune.Port = portParts[1].Trim();
                                }
                                else
                                {
                                    conexiune.Host = valoare;
                                }
                            }
                            else
                            {
                                conexiune.Host = valoare;
                            }

                            // An empty value such as "SRV1=" still adds an entry with an empty
                            // Host. GetConnectionString later replaces an empty host with
                            // localhost.
                            conexiuni.Add(conexiune);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a read or parse failure, the user gets a warning and the method returns the
                // entries parsed before the failure, not an empty list.
                MessageBox.Show("Eroare la citirea fișierului dbparams.ini: " + ex.Message, "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return conexiuni;
        }

        /// <summary>
        /// Populează combobox-ul cu hosturile disponibile din dbparams.ini
        /// </summary>
        private void PopuleazaHosturi()
        {
            // Both the combo items and the lookup dictionary are cleared together, so display
            // texts and dictionary keys always come from the same run.
            comboBoxHost.Items.Clear();
            conexiuniDisponibile.Clear();

            // Citește conexiunile din fișierul dbparams.ini
            var conexiuni = CitesteConexiuniFisierIni();

            // Verifică dacă localhost există deja în listă
            bool localhostExista = false;
            foreach (var conn in conexiuni)
            {
                if (conn.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
                    conn.Host.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase))
                {
                    localhostExista = true;
                    break;
                }
            }

            // Adaugă localhost dacă nu există deja
            if (!localhostExista)
            {
                // The built-in entry uses the default PostgreSQL port 5432. It is stored under the
                // key "localhost", so choosing it fills the port box with 5432.
                var localhostInfo = new ConexiuneInfo();
                localhostInfo.Nume = "localhost";
                localhostInfo.Host = "localhost";
                localhostInfo.Port = "5432";
                comboBoxHost.Items.Add("localhost");
                conexiuniDisponibile["localhost"] = localhostInfo;
            }

            // Adaugă conexiunile din fișierul dbparams.ini
            foreach (var conn in conexiuni)
            {
                // The display text from ConexiuneInfo.ToString() is both the item text and the
                // dictionary key, and later lookups match on that exact text. Two entries with the
                // same text overwrite each other in the dictionary but both stay in the list.
                string afisare = conn.ToString();
                comboBoxHost.Items.Add(afisare);
                conexiuniDisponibile[afisare] = conn;
            }

            // Setează prima valoare ca default (localhost)
            if (comboBoxHost.Items.Count > 0)
            {
                // This sets the text and does not pick an index. When localhost came from the file
                // under a different display text, "localhost" is not a dictionary key, and
                // ExtrageHost returns it as manual text.
                comboBoxHost.Text = "localhost";
            }
        }

        /// <summary>
        /// La schimbarea selecției în combobox, actualizează automat portul
        /// </summary>
        private void ComboBoxHost_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The lookup uses the combo's Text, not SelectedItem. Text typed in by hand that
            // matches no key leaves the port and the connection state unchanged.
            string selectat = comboBoxHost.Text;
            if (conexiuniDisponibile.TryGetValue(selectat, out var conexiune))
            {
                tBPort.Text = conexiune.Port;

                // Închide orice conexiune PostgreSQL existentă
                try
                {
                    // Picking a known host ends any open session and resets the company list, the
                    // queries control, the login icon and the connected flag. If CloseConnection
                    // throws, the rest of these resets is skipped and the error is ignored.
                    DbConnectionManager.CloseConnection();
                    comboBoxFirme.Items.Clear();
                    Interogari.Enabled = false;
                    pictureBoxLogare.Image = global::PGConf.Properties.Resources.uncheck;
                    Flags.EsteConectat = false;
                }
                catch { }
            }
        }

        /// <summary>
        /// Extrage doar hostname-ul pentru conexiuni din combobox
        /// </summary>
        private string ExtrageHost(string text)
        {
            // Null or empty text falls back to localhost. Text made only of spaces is not caught
            // here; it trims to an empty string, which GetConnectionString then replaces.
            if (string.IsNullOrEmpty(text))
                return "localhost";

            // Trimming first means a display text with stray spaces around it still matches its
            // dictionary key.
            text = text.Trim();

            // Verifică dacă este un nume de conexiune din dicționar
            if (conexiuniDisponibile.TryGetValue(text, out var conexiune))
            {
                return conexiune.Host;
            }

            // Pentru text manual sau format NUME:HOST:PORT
            if (text.Contains(":"))
            {
                // With at most three parts, "PROD:db01:5433" gives ["PROD","db01","5433"] and
                // returns "db01". Typed text with one colon, such as "a:b", returns the part after
                // the colon, "b".
                var parti = text.Split(new char[] { ':' }, 3);
                if (parti.Length >= 2)
                {
                    return parti[1].Trim(); // Host-ul din format NUME:HOST:PORT
                }
            }

            // Anything without a colon, such as a typed host name or IP address, is used exactly
            // as it was entered.
            return text; // Text manual
        }

        // Construiește connection string pentru PostgreSQL
        private string GetConnectionString()
        {
            // The host comes from ExtrageHost, but the port always comes from the text box. For a
            // dictionary entry, that box holds the entry's port only if its selection handler has
            // run.
            string host = ExtrageHost(comboBoxHost.Text);
            // An empty result, whether from whitespace-only text or an ini entry with an empty
            // value, is turned into localhost here.
            if (string.IsNullOrEmpty(host))
                host = "localhost";

            // Port and user are trimmed. An empty port box passes an empty Port value on to the
            // builder.
            string port = tBPort.Text.Trim();
            string utilizator = tBUtilizator.Text.Trim();
            // The password is kept as typed, spaces included.
            string parola = tBParola.Text;
            // The first connection always goes to the built-in postgres database, whatever company
            // is selected later.
            string database = "postgres"; // Conectare inițială la baza postgres

            // The builder quotes a ';' or '=' in the user or password. Timeout is 30 s for the
            // connection and 60 s for commands, matching the settings text.
            return new DbConnectionStringBuilder { ["Host"] = host, ["Port"] = port, ["Database"] = database, ["User ID"] = utilizator, ["Password"] = parola, ["Timeout"] = 30, ["CommandTimeout"] = 60 }.ConnectionString;
        }

        /// <summary>
        /// Closing the main form ends its message loop. This handler does not close the database
        /// connection itself.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens a folder picker and copies the chosen path into databaseDirectoryTextBox. If the
        /// dialog is cancelled, the box is left unchanged.
        /// </summary>
        private void buttonAlegeFolder_Click(object sender, EventArgs e)
        {
            using CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            // The dialog starts at C:\Users, and the user may browse anywhere from there.
            dialog.InitialDirectory = "C:\\Users";
            dialog.IsFolderPicker = true;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                string folderName = dialog.FileName;
                databaseDirectoryTextBox.Text = folderName;
            }
        }

        // Click pe meniul "Despre" — deschide formularul Despre ca dialog modal
        private void despreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The About form is shown modally, so the main form stays blocked until it closes.
            Despre frmDespre = new Despre();
            frmDespre.ShowDialog();
        }

        // Click pe meniul "Afișează Ajutor" — afișează ghidul de utilizare
        private void afiseazaAjutorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shows a fixed usage guide. The note about remote servers matches the domain check in
            // VerificaDomeniu, which hides the host picker outside that domain.
            MessageBox.Show(
                "PostgreSQL Configuration Tool - Ghid de utilizare\r\n\r\n" +
                "AUTENTIFICARE:\r\n" +
                "  - Utilizator: Numele utilizatorului PostgreSQL\r\n" +
                "  - Parola: Parola pentru conexiune\r\n" +
                "  - Host: Serverul PostgreSQL (localhost sau adresa IP remota)\r\n" +
                "  - Port: Portul PostgreSQL (implicit 5432)\r\n" +
                "  - Firma: Selectati firma pentru care lucrati\r\n\r\n" +
                "FUNCTIONALITATI PRINCIPALE:\r\n\r\n" +
                "1. Lista Procese - Afiseaza procesele active din PostgreSQL\r\n" +
                "   - Puteti vedea detalii despre fiecare proces in grid\r\n" +
                "   - Clickati pe un proces pentru a vedea query-ul complet\r\n\r\n" +
                "2. Lista Active - Afiseaza toate conexiunile active\r\n\r\n" +
                "3. Spatiu Utilizat - Analizeaza spatiul ocupat de baze de date\r\n\r\n" +
                "4. Tabele Mari - Identifica tabelele care ocupa cel mai mult spatiu\r\n\r\n" +
                "5. Sequential Scans - Detecteaza scanarile secventiale care pot afecta performanta\r\n\r\n" +
                "6. Setari PostgreSQL - Vizualizati si analizati configuratia serverului\r\n\r\n" +
                "7. Spatiu Scheme - Analizeaza spatiul folosit de scheme\r\n\r\n" +
                "8. Analiza TPCC - Executa analize specifice\r\n\r\n" +
                "NOTA: Pentru conexiuni la servere remote, trebuie sa fiti in domeniul intern.example\r\n\r\n" +
                "Pentru asistenta tehnica, contactati departamentul IT SelreVel.",
                "Ajutor PostgreSQL Configuration",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        // ========== EVENIMENTE MENIU PRINCIPAL ==========

        /// <summary>
        /// Export rezultate query în format CSV
        /// </summary>
        private void exportRezultateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Any failure from the dialog, the file write or the journal write is reported in one
            // error box.
            try
            {
                // The count includes the new-row placeholder when the grid lets users add rows. In
                // that case a grid with no data passes this check and the export writes only the
                // header.
                if (dataGridViewProcese.Rows.Count == 0)
                {
                    MessageBox.Show("Nu exista date pentru export!", "Export Rezultate", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The default name carries a timestamp to the second, such as
                // PGConf_Export_20250101_093000, so repeated exports do not suggest the same name
                // twice.
                SaveFileDialog saveDialog = new SaveFileDialog();
                saveDialog.Filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
                saveDialog.DefaultExt = "csv";
                saveDialog.FileName = $"PGConf_Export_{DateTime.Now:yyyyMMdd_HHmmss}";
                saveDialog.Title = "Export Rezultate";

                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    // The file is written before the journal entry and the success message, so
                    // neither appears if the write throws.
                    ExportDataGridViewToCSV(dataGridViewProcese, saveDialog.FileName);
                    AdaugaInJurnal($"Export rezultate: {System.IO.Path.GetFileName(saveDialog.FileName)}");
                    MessageBox.Show($"Datele au fost exportate cu succes în:\n{saveDialog.FileName}",
                        "Export Reușit", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Eroare la export:\n{ex.Message}", "Eroare Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Helper: Export DataGridView în CSV
        private void ExportDataGridViewToCSV(DataGridView dgv, string filePath)
        {
            // With append set to false, an existing file is overwritten. The UTF8 encoding writes
            // a byte order mark at the start of the file.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, false, System.Text.Encoding.UTF8))
            {
                // Header
                for (int i = 0; i < dgv.Columns.Count; i++)
                {
                    sw.Write(EscapeCsvField(dgv.Columns[i].HeaderText));
                    if (i < dgv.Columns.Count - 1) sw.Write(";");
                }
                sw.WriteLine();

                // Rows
                foreach (DataGridViewRow row in dgv.Rows)
                {
                    // Skips the grid's placeholder row for new entries so it does not become an
                    // empty CSV line.
                    if (!row.IsNewRow)
                    {
                        for (int i = 0; i < dgv.Columns.Count; i++)
                        {
                            // Null cell values are written as empty fields. Every value goes
                            // through EscapeCsvField, and fields are joined with ';' rather than
                            // ','.
                            string value = row.Cells[i].Value?.ToString() ?? "";
                            sw.Write(EscapeCsvField(value));
                            if (i < dgv.Columns.Count - 1) sw.Write(";");
                        }
                        sw.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// Salvare configurație conexiune
        /// </summary>
        private void salvareConfiguratieToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Only user, host, port and company are saved. The password box is never written
                // to the file.
                SaveFileDialog saveDialog = new SaveFileDialog();
                saveDialog.Filter = "PGConf Files (*.pgconf)|*.pgconf|All Files (*.*)|*.*";
                saveDialog.DefaultExt = "pgconf";
                saveDialog.FileName = $"Config_{DateTime.Now:yyyyMMdd_HHmmss}";
                saveDialog.Title = "Salvare Configurație";

                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    // Values are written as they are, with no escaping. A value containing '='
                    // gives a line that the loader skips, because it only accepts lines with
                    // exactly two parts.
                    var config = new System.Text.StringBuilder();
                    config.AppendLine($"Utilizator={tBUtilizator.Text}");
                    config.AppendLine($"Host={comboBoxHost.Text}");
                    config.AppendLine($"Port={tBPort.Text}");
                    config.AppendLine($"Firma={comboBoxFirme.Text}");
                    config.AppendLine($"DataSalvare={DateTime.Now:yyyy-MM-dd HH:mm:ss}");

                    // WriteAllText replaces any file already at the chosen path.
                    System.IO.File.WriteAllText(saveDialog.FileName, config.ToString());
                    AdaugaInJurnal($"Salvare configurație: {System.IO.Path.GetFileName(saveDialog.FileName)}");
                    MessageBox.Show("Configurația a fost salvată cu succes!", "Salvare Reușită", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Eroare la salvare:\n{ex.Message}", "Eroare Salvare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Încărcare configurație conexiune
        /// </summary>
        private void incarcareConfiguratieToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Reads back the key=value lines written by the save handler. The DataSalvare
                // line, like any other unknown key, is ignored.
                OpenFileDialog openDialog = new OpenFileDialog();
                openDialog.Filter = "PGConf Files (*.pgconf)|*.pgconf|All Files (*.*)|*.*";
                openDialog.Title = "Încărcare Configurație";

                if (openDialog.ShowDialog() == DialogResult.OK)
                {
                    var lines = System.IO.File.ReadAllLines(openDialog.FileName);
                    foreach (var line in lines)
                    {
                        // The line is split at every '='. A line like "Host=a=b" gives three parts
                        // and is skipped entirely, so that field keeps its current value.
                        var parts = line.Split('=');
                        if (parts.Length == 2)
                        {
                            // Keys are matched with case, so "host=" does not match "Host".
                            // Setting comboBoxHost.Text does not by itself look up the port; the
                            // Port line supplies it.
                            switch (parts[0].Trim())
                            {
                                case "Utilizator":
                                    tBUtilizator.Text = parts[1].Trim();
                                    break;
                                case "Host":
                                    comboBoxHost.Text = parts[1].Trim();
                                    break;
                                case "Port":
                                    tBPort.Text = parts[1].Trim();
                                    break;
                                case "Firma":
                                    comboBoxFirme.Text = parts[1].Trim();
                                    break;
                            }
                        }
                    }
                    AdaugaInJurnal($"Încărcare configurație: {System.IO.Path.GetFileName(openDialog.FileName)}");
                    MessageBox.Show("Configurația a fost încărcată cu succes!", "Încărcare Reușită", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Eroare la încărcare:\n{ex.Message}", "Eroare Încărcare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Vizualizare istoric conexiuni
        /// </summary>
        private void istoricConexiuniToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The history lives next to the executable, in the same file that
                // SalveazaConexiuneInFile appends to.
                string historyFile = System.IO.Path.Combine(Application.StartupPath, "istoric_conexiuni.log");

                if (!System.IO.File.Exists(historyFile))
                {
                    MessageBox.Show("Nu exista istoric de conexiuni!", "Istoric Conexiuni", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                var lines = System.IO.File.ReadAllLines(historyFile);
                // Reversing, taking ten and reversing again gives the last ten lines in file
                // order. A file with four lines shows all four.
                var lastLines = lines.Reverse().Take(10).Reverse();

                string historyText = "Ultimele 10 conexiuni:\n\n" + string.Join("\n", lastLines);
                MessageBox.Show(historyText, "Istoric Conexiuni", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Eroare la citire istoric:\n{ex.Message}", "Eroare Istoric", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Salvează conexiunea curentă în istoric cu timestamp
        /// </summary>
        private void SalveazaConexiuneInIstoric()
        {
            try
            {
                // Each entry is one line holding a timestamp, host text, port, user and company,
                // separated by " | ". The password is never included.
                string historyFile = System.IO.Path.Combine(Application.StartupPath, "istoric_conexiuni.log");
                string entry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} | Host: {comboBoxHost.Text} | Port: {tBPort.Text} | User: {tBUtilizator.Text} | Firma: {comboBoxFirme.Text}";

                // AppendAllText creates the file if it is missing. Any failure is ignored, so a
                // write error never interrupts whatever called this method.
                System.IO.File.AppendAllText(historyFile, entry + Environment.NewLine);
            }
            catch { } // Silent fail pentru istoric
        }

        /// <summary>
        /// Vizualizare jurnal activitate
        /// </summary>
        private void jurnalActivitateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // This is the same path that AdaugaInJurnal writes to, so the viewer opens exactly
                // the file being logged.
                string logPath = System.IO.Path.Combine(Application.StartupPath, "jurnal_activitate.log");

                if (!System.IO.File.Exists(logPath))
                {
                    MessageBox.Show("Nu exista jurnal de activitate!", "Jurnal Activitate", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Deschide jurnalul în Notepad
                System.Diagnostics.Process.Start("notepad.exe", logPath);
                // The viewing itself is logged after Notepad starts, so this new line is not in
                // the file Notepad has already opened.
                AdaugaInJurnal("Vizualizare jurnal activitate");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Eroare la deschidere jurnal:\n{ex.Message}", "Eroare Jurnal", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adaugă o înregistrare în jurnalul de activitate
        /// </summary>
        private void AdaugaInJurnal(string actiune)
        {
            try
            {
                // Every menu action logs to this one file, one timestamped line per action.
                string logPath = System.IO.Path.Combine(Application.StartupPath, "jurnal_activitate.log");
                string entry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} | {actiune}";

                // Entries are appended in UTF8 and the file is created on first use. Errors are
                // ignored so that logging never breaks the action being logged.
                System.IO.File.AppendAllText(logPath, entry + Environment.NewLine, System.Text.Encoding.UTF8);
            }
            catch { } // Silent fail pentru jurnal
        }

        /// <summary>
        /// Setări aplicație
        /// </summary>
        private void setariAplicatieToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shows a read-only summary that includes the startup folder and the version from
            // GetAppVersion. Nothing here changes any setting.
            MessageBox.Show(
                "Setari Aplicatie PostgreSQL Configuration\r\n\r\n" +
                "DIRECTOR EXPORT:\r\n" +
                "Fisierele exportate se salveaza in locatia selectata de utilizator.\r\n\r\n" +
                "DIRECTOR CONFIGURATII:\r\n" + Application.StartupPath + "\r\n\r\n" +
                "FISIERE GENERATE:\r\n" +
                "  - istoric_conexiuni.log - Istoric conexiuni la baze de date\r\n" +
                "  - jurnal_activitate.log - Jurnal actiuni utilizator\r\n" +
                "  - *.pgconf - Fisiere configuratie salvate\r\n\r\n" +
                "TIMEOUT-URI:\r\n" +
                "  - Conexiune standard: 30 secunde\r\n" +
                "  - Comenzi standard: 60 secunde\r\n" +
                "  - Analize complexe: 120/300 secunde\r\n\r\n" +
                "VERSIUNE: " + GetAppVersion() + "\r\n" +
                "DEZVOLTATOR: Exemplu Soft SA - SelreVel",
                "Setari Aplicatie",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

    }
}
