/*
 * Main window of the application, declared as a partial Form; the code here sets up the results
 * grid dataGridViewProcese and the actions of its right-click menu. The constructor builds that
 * menu once, and ContextMenu_Opening shows the four list-duration items only when the grid has the
 * seven-column list-duration layout. FiltreazaListeProbleme_Click and ArataTot_Click share the
 * snapshot list toateRandurileOriginaleDurataListe and the flag esteFiltratDurataListe. Filtering
 * snapshots the grid and keeps only rows whose duration cell contains START; showing all writes
 * the snapshot back. Both CSV exports pass each value through EscapeCsvField with a semicolon
 * separator, and closing the form closes the shared database connection.
 */
using System.Text;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        // Variabile globale
        private float medieVitezaScriere;
        private float medieVitezaCitire;
        
        private ulong totalMemory;           // Pentru calculmem2
        private float availableMemory;       // Pentru calculmem2
        
        private bool discTestat;             // Pentru calculmem2
        private bool discEsteSSD;            // Pentru calculmem2

        // Dictionar pentru detalii erori
        private Dictionary<int, ErrorDetail> errorDetailsByRow = new Dictionary<int, ErrorDetail>();
        private class ErrorDetail { }
        
        // Conexiuni disponibile pe host-uri
        private Dictionary<string, ConexiuneInfo> conexiuniDisponibile = new Dictionary<string, ConexiuneInfo>();
        
        // Timer pentru verificări Seq Scan
        private System.Windows.Forms.Timer timerSeqScanCheck;
        
        // State tracking pentru afișări
        private bool showingSQLAnalysis = false;
        private bool showingSpaceUtilization = false;
        
        // Filtrare durată liste
        private List<object[]> toateRandurileOriginaleDurataListe = new List<object[]>();
        /// <summary>
        /// True while the grid shows only the START rows; it chooses whether
        /// FiltreazaListeProbleme_Click reads the snapshot or the live grid.
        /// </summary>
        private bool esteFiltratDurataListe = false;
        /// <summary>
        /// Kept as fields, not locals, so ContextMenu_Opening can switch their visibility each time
        /// the menu opens.
        /// </summary>
        private ToolStripSeparator separatorDurataListe;
        private ToolStripMenuItem menuFiltreazaProbleme;
        private ToolStripMenuItem menuArataTot;
        private ToolStripMenuItem menuExportNumeSql;

        // Controale
        private Button generateConfigButton;
        private Button btnValidareParametri;
        private TextBox databaseDirectoryTextBox;
        private NumericUpDown maxConnectionsNumericUpDown;
        private Label label1;
        private Label label2;
        private NumericUpDown effectiveCacheSizeNumericUpDown;
        private Label label3;
        private NumericUpDown sharedBuffersNumericUpDown;
        private Label lbSharedBuffers;
        private Button buttonClose;
        private Button buttonAlegeFolder;
        private GroupBox groupBox1;
        private TextBox textBoxMemorieRAMDisponibila;
        private Label label5;
        private Label label6;
        private TextBox textBoxMemorieRAMTotala;
        private Label label7;
        private Label label8;
        private GroupBox groupBox2;
        private Label labelVitezaScriere;
        private TextBox textBoxVitezaScriereDisc;
        private Label label13;
        private Label label12;
        private Label label11;
        private Label label10;
        private TextBox textBoxCapacitateTotala;
        private TextBox textBoxSistemFisiere;
        private TextBox textBoxNumeDisc;
        private TextBox textBoxTipDisc;
        private Label label9;
        private Label label15;
        private TextBox textBoxMemorieRAMOcupata;
        private Label label14;
        private GroupBox groupBox3;
        private TextBox textBoxSpatiuUtilizat;
        private TextBox textBoxSpatiuLiber;
        private Label label17;
        private Label label16;
        private Label label19;
        private Label label18;
        private Label label20;
        private Label label22;
        private TextBox textBoxVitezaCitireDisc;
        private Label label21;
        private GroupBox groupBox4;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fisierToolStripMenuItem;
        private ToolStripMenuItem exportRezultateToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem salvareConfiguratieToolStripMenuItem;
        private ToolStripMenuItem incarcareConfiguratieToolStripMenuItem;
        private ToolStripMenuItem istoricConexiuniToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem configurareToolStripMenuItem;
        private ToolStripMenuItem proprietatiToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem jurnalActivitateToolStripMenuItem;
        private ToolStripMenuItem setariAplicatieToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem iesireToolStripMenuItem;
        private ToolStripMenuItem ajutorToolStripMenuItem;
        private ToolStripMenuItem despreToolStripMenuItem;
        private ToolStripMenuItem afiseazaAjutorToolStripMenuItem;
        private RadioButton rBDisponibilRAM;
        private RadioButton rBTotalRAM;
        private GroupBox groupBox5;
        private RadioButton rBLinux;
        private RadioButton rBWindows;
        private Label label4;
        private Label label23;
        private TrackBar SliderTempBuffer;
        private TrackBar SliderMaxWalSize;
        private TrackBar SliderMinWalSize;
        private Label label25;
        private Label label24;
        private Label labelHugePages;
        private ComboBox comboBoxHugePages;
        private ComboBox comboBoxCursorProfil;
        private Label labelCursorProfil;
        private GroupBox groupBoxWorkload;
        private Label labelUseriConcurenti;
        private NumericUpDown numUseriConcurenti;
        private CheckBox chkPgBouncer;
        private Label lblMaxConnInfo;
        private Label labelEffectiveIOConcurrency;
        private TrackBar SliderEffectiveIOConcurrency;
        private CheckBox checkBoxSynchronousCommit;
        private CheckBox checkBoxOptimizareQueryComplex;
        private CheckBox checkBoxLogging;
        private ToolTip toolTipQueryPlanner;
        private Button btnViteza;
        private GroupBox Autentificare;
        private Label lblParola;
        private Label lblUtilizator;
        private TextBox tBParola;
        private TextBox tBUtilizator;
        private Button btnListaProcese;
        private ProgressBar progressBarViteza;
        private TrackBar SliderCitiri;
        private Label lblCitiri;
        private Label lblHost;
        private ComboBox comboBoxHost;
        private Label lblPort;
        private ComboBox tBPort;
        private Button btnListaActive;
        private Button btnSpatiuUtilizat;
        private DataGridView dataGridViewProcese;
        private Label label26;
        private Button btnLogare;
        private ComboBox comboBoxFirme;
        private GroupBox Interogari;
        private PictureBox pictureBoxDisk;
        private PictureBox pictureBoxLogare;
        private Button btn1GB;
        private Button btnTabeleMari;
        private GroupBox Linkuri;
        private ListBox listBoxLinkuri;
        private Button btnSeqScan;
        private Button btnResetarePlanuri;
        private PictureBox pictureBoxPlanificator;
        private Button btnSetari;
        private Button btnIndexiFragmentati;
        private Button btnSpatiuScheme;
        private Button btnTPCC;
        private Button btnAnalizaWinmadmin;
        private Button btnUltimeleLoguri;
        private Button btnBackupFull;
        private Button btnRestore;
        private Button btnAnalizaSQL;
        private Button btnCompactare;
        private Button btnAnalizaModificari;
        private Button btnComparatie;

        /// <summary>
        /// Sets the colours of three buttons, hooks the grid's click events, builds the shared
        /// context menu and fills the host list.
        /// </summary>
        public FormPrincipala()
        {
            // Creates the designer-defined controls that every following line configures, so it
            // has to run first.
            InitializeComponent();

            // Colorare butiane
            btnSpatiuUtilizat.BackColor = Color.Gold;
            // With visual styles on, a WinForms button ignores BackColor unless
            // UseVisualStyleBackColor is false, so each coloured button needs both lines.
            btnSpatiuUtilizat.UseVisualStyleBackColor = false;
            
            btnCompactare.BackColor = Color.LightGreen;
            btnCompactare.UseVisualStyleBackColor = false;
            
            btnResetarePlanuri.BackColor = Color.LightCoral;
            btnResetarePlanuri.UseVisualStyleBackColor = false;
            
            // Înregistrează handler-ul pentru CellClick (dialog erori)
            dataGridViewProcese.CellClick += DataGridViewProcese_CellClick;
            
            // Înregistrează handler pentru click în celule cu buton (compatibilitate)
            dataGridViewProcese.CellContentClick += DataGridViewProcese_CellContentClick;
            
            // Meniu contextual pentru export CSV și grafic
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            
            // The export and chart items have no visibility switch, so they show for any grid
            // content; each handler checks the data itself.
            ToolStripMenuItem exportCsvItem = new ToolStripMenuItem("📥 Export în CSV...");
            exportCsvItem.Click += ExportCsv_Click;
            contextMenu.Items.Add(exportCsvItem);
            
            ToolStripMenuItem graficItem = new ToolStripMenuItem("📊 Afișează Grafic...");
            graficItem.Click += AfiseazaGrafic_Click;
            contextMenu.Items.Add(graficItem);
            
            // === ITEMI CONTEXTUAL PENTRU FILTRARE DURATĂ LISTE ===
            separatorDurataListe = new ToolStripSeparator();
            
            menuFiltreazaProbleme = new ToolStripMenuItem("🔍 Filtrează liste cu probleme (START)");
            menuFiltreazaProbleme.Click += FiltreazaListeProbleme_Click;
            
            menuArataTot = new ToolStripMenuItem("📋 Arată tot");
            menuArataTot.Click += ArataTot_Click;
            
            menuExportNumeSql = new ToolStripMenuItem("📤 Export Nume + SQL...");
            menuExportNumeSql.Click += ExportNumeSql_Click;
            
            // The separator and the three list-duration items are added after the two general
            // items, so they appear in a group at the bottom of the menu.
            contextMenu.Items.Add(separatorDurataListe);
            contextMenu.Items.Add(menuFiltreazaProbleme);
            contextMenu.Items.Add(menuArataTot);
            contextMenu.Items.Add(menuExportNumeSql);
            
            // Ascunde opțiunile de filtrare inițial
            separatorDurataListe.Visible = false;
            menuFiltreazaProbleme.Visible = false;
            menuArataTot.Visible = false;
            menuExportNumeSql.Visible = false;
            
            // Handler pentru când se deschide meniul
            contextMenu.Opening += ContextMenu_Opening;
            
            // Attaching the menu to the grid makes a right-click on the grid open it.
            dataGridViewProcese.ContextMenuStrip = contextMenu;
            
            // Event handler pentru schimbarea host-ului
            comboBoxHost.SelectedIndexChanged += ComboBoxHost_SelectedIndexChanged;
            
            // Populează hosturile
            PopuleazaHosturi();
        }

        /// <summary>
        /// Releases the connection held by DbConnectionManager when the window closes.
        /// </summary>
        private void FormPrincipala_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Închide conexiunea la baza de date
            DbConnectionManager.CloseConnection();
        }
        
        // === METODE PENTRU EXPORT CSV ===
        
        /// <summary>
        /// Exporta rezultatele din DataGridView într-un fișier CSV
        /// </summary>
        /// HELP: FUNCTIA ExportCsv_Click() [Backup procese]
        private void ExportCsv_Click(object sender, EventArgs e)
        {
            // An empty grid stops here before any dialog opens.
            if (dataGridViewProcese.Rows.Count == 0)
            {
                MessageBox.Show("Nu există date de exportat.", "Export CSV", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            using (SaveFileDialog saveDialog = new SaveFileDialog())
            {
                saveDialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                saveDialog.FilterIndex = 1;
                saveDialog.RestoreDirectory = true;
                // The suggested name carries the current date and time down to seconds, e.g.
                // Export_20240101_093000.csv for 09:30:00, so repeated exports do not suggest the
                // same name.
                saveDialog.FileName = $"Export_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
                
                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // false overwrites an existing file instead of appending. Encoding.UTF8
                        // makes StreamWriter write a byte-order mark first, which helps
                        // spreadsheet programs read diacritics correctly.
                        using (var writer = new StreamWriter(saveDialog.FileName, false, Encoding.UTF8))
                        {
                            // Scrie header-ul
                            var headers = new List<string>();
                            // The first line uses each column's HeaderText, the visible caption,
                            // not its Name.
                            foreach (DataGridViewColumn col in dataGridViewProcese.Columns)
                            {
                                headers.Add(EscapeCsvField(col.HeaderText));
                            }
                            writer.WriteLine(string.Join(";", headers));
                            
                            // Scrie datele
                            foreach (DataGridViewRow row in dataGridViewProcese.Rows)
                            {
                                // The editing placeholder row at the bottom of the grid is
                                // skipped, so only real data rows are written.
                                if (!row.IsNewRow)
                                {
                                    var values = new List<string>();
                                    foreach (DataGridViewCell cell in row.Cells)
                                    {
                                        // A null cell becomes an empty string, so every row has as
                                        // many fields as there are columns.
                                        string value = cell.Value?.ToString() ?? "";
                                        values.Add(EscapeCsvField(value));
                                    }
                                    writer.WriteLine(string.Join(";", values));
                                }
                            }
                        }
                        
                        MessageBox.Show($"Export realizat cu succes!\n\n{saveDialog.FileName}", 
                            "Export CSV", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        
                        // The logged count is taken from Rows.Count.
                        AdaugaInJurnal($"Export CSV: {dataGridViewProcese.Rows.Count} rânduri în {saveDialog.FileName}");
                    }
                    catch (Exception ex)
                    {
                        // Any I/O failure, such as a locked file or a denied folder, is reported
                        // to the user here instead of propagating out of the click handler.
                        MessageBox.Show($"Eroare la export:\n{ex.Message}", "Eroare Export", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }
        
        /// <summary>
        /// Escapează un câmp pentru CSV (folosește ; ca separator, pune ghilimele dacă conține ;)
        /// </summary>
        private string EscapeCsvField(string field)
        {
            // Null and empty values both become an empty field with no quotes.
            if (string.IsNullOrEmpty(field))
                return "";
            
            // Only the semicolon is treated as a separator, so commas are left unquoted; quotes
            // and line breaks also force quoting so that a field cannot split a line.
            if (field.Contains(";") || field.Contains("\"") || field.Contains("\n") || field.Contains("\r"))
            {
                // Inner quotes are doubled and the whole value is wrapped, e.g. a;"b" becomes
                // "a;""b""".
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }
            
            return field;
        }
        
        // === METODE PENTRU FILTRARE DURATĂ LISTE ===
        
        /// <summary>
        /// Verifică dacă DataGridView afișează rezultate "Durată liste" (7 coloane specifice)
        /// </summary>
        /// HELP: FUNCTIA ContextMenu_Opening() [Arată/ascunde opțiuni filtrare durată liste]
        private void ContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The grid counts as list-duration output only with exactly seven columns whose first
            // and second column Names, compared in lower case, contain listid and nume.
            // ExportNumeSql_Click depends on this layout because it reads cells 1 and 6.
            bool esteDurataListe = dataGridViewProcese.Columns.Count == 7 &&
                                   dataGridViewProcese.Columns[0].Name.ToLower().Contains("listid") &&
                                   dataGridViewProcese.Columns[1].Name.ToLower().Contains("nume");
            
            // All four items are switched together, so the separator never appears without its
            // items.
            separatorDurataListe.Visible = esteDurataListe;
            menuFiltreazaProbleme.Visible = esteDurataListe;
            menuArataTot.Visible = esteDurataListe;
            menuExportNumeSql.Visible = esteDurataListe;
        }
        
        /// <summary>
        /// Salvează toate rândurile originale din DataGridView pentru filtrare
        /// </summary>
        private void SalveazaRanduriOriginaleDurataListe()
        {
            // Clears the list first, so the snapshot holds only the rows currently in the grid.
            toateRandurileOriginaleDurataListe.Clear();
            
            foreach (DataGridViewRow row in dataGridViewProcese.Rows)
            {
                if (!row.IsNewRow)
                {
                    object[] rowData = new object[row.Cells.Count];
                    for (int i = 0; i < row.Cells.Count; i++)
                    {
                        // Null cells are stored as empty strings, so the filter's ToString and the
                        // later Rows.Add never receive null.
                        rowData[i] = row.Cells[i].Value ?? "";
                    }
                    toateRandurileOriginaleDurataListe.Add(rowData);
                }
            }
        }
        
        /// <summary>
        /// Filtrează și afișează doar listele cu DURATA = "START" (cu problemă)
        /// </summary>
        /// HELP: FUNCTIA FiltreazaListeProbleme_Click() [Filtrează liste cu DURATA=START]
        private void FiltreazaListeProbleme_Click(object sender, EventArgs e)
        {
            // Găsim indexul coloanei DURATA
            int idxDurata = -1;
            // Finds the first column whose HeaderText contains durata in lower case. It matches by
            // HeaderText, while ContextMenu_Opening matches by Name.
            for (int i = 0; i < dataGridViewProcese.Columns.Count; i++)
            {
                if (dataGridViewProcese.Columns[i].HeaderText.ToLower().Contains("durata"))
                {
                    idxDurata = i;
                    break;
                }
            }
            
            if (idxDurata < 0)
            {
                MessageBox.Show("Această funcție este disponibilă doar pentru rezultatele 'Durată liste'.\nColoana 'Durata' nu a fost găsită.", 
                    "Filtrare", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            if (dataGridViewProcese.Rows.Count == 0)
            {
                MessageBox.Show("Nu există date de filtrat.", "Filtrare", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            // Salvează toate rândurile originale dacă nu sunt deja salvate
            if (!esteFiltratDurataListe && toateRandurileOriginaleDurataListe.Count == 0)
            {
                SalveazaRanduriOriginaleDurataListe();
            }
            
            // Filtrează rândurile cu DURATA = "START"
            var randurileCuProbleme = new List<object[]>();
            
            // Folosește datele salvate sau direct datele din DataGridView
            var sursaBaza = esteFiltratDurataListe ? toateRandurileOriginaleDurataListe : null;
            
            if (sursaBaza == null)
            {
                // Prima filtrare - folosește DataGridView
                foreach (DataGridViewRow row in dataGridViewProcese.Rows)
                {
                    if (!row.IsNewRow)
                    {
                        string durata = row.Cells[idxDurata].Value?.ToString() ?? "";
                        // The comparison is case-insensitive and matches any part of the text:
                        // START and start both match, while a value such as 00:05:12 does not.
                        if (durata.ToUpper().Contains("START"))
                        {
                            object[] rowData = new object[row.Cells.Count];
                            for (int i = 0; i < row.Cells.Count; i++)
                            {
                                rowData[i] = row.Cells[i].Value ?? "";
                            }
                            randurileCuProbleme.Add(rowData);
                        }
                    }
                }
            }
            else
            {
                // Sursa salvată
                foreach (object[] rand in sursaBaza)
                {
                    string durata = rand[idxDurata]?.ToString() ?? "";
                    if (durata.ToUpper().Contains("START"))
                    {
                        // The snapshot's arrays are reused directly; nothing is copied, because
                        // Rows.Add only reads the values.
                        randurileCuProbleme.Add(rand);
                    }
                }
            }
            
            // When nothing matches, the grid, the title and the flag are left as they were, and
            // only a message is shown.
            if (randurileCuProbleme.Count == 0)
            {
                MessageBox.Show("Nu s-au găsit rânduri cu probleme (DURATA = 'START').\nToate listele s-au executat cu succes!", 
                    "Filtrare", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            // Afișează doar rândurile cu probleme
            dataGridViewProcese.Rows.Clear();
            foreach (object[] rand in randurileCuProbleme)
            {
                // Passing the object[] fills the new row's cells in column order, so each array
                // must follow the grid's column order.
                dataGridViewProcese.Rows.Add(rand);
            }
            
            esteFiltratDurataListe = true;
            
            // Actualizează titlul GroupBox-ului
            groupBox4.Text = $"Detalii - FILTRAT: {randurileCuProbleme.Count} liste cu probleme (din {toateRandurileOriginaleDurataListe.Count} total)";
            
            // Colorează liniile cu probleme în roșu
            foreach (DataGridViewRow row in dataGridViewProcese.Rows)
            {
                // Every remaining row is shaded, since every row left in the grid matched START.
                row.DefaultCellStyle.BackColor = Color.MistyRose;
            }
            
            AdaugaInJurnal($"Filtrat: {randurileCuProbleme.Count} liste cu probleme din {toateRandurileOriginaleDurataListe.Count}");
        }
        
        /// <summary>
        /// Restaurează afișarea tuturor rândurilor (elimină filtrul)
        /// </summary>
        private void ArataTot_Click(object sender, EventArgs e)
        {
            // Without an active filter, or with an empty snapshot, there is nothing to restore,
            // and the grid stays unchanged.
            if (!esteFiltratDurataListe || toateRandurileOriginaleDurataListe.Count == 0)
            {
                MessageBox.Show("Nu există filtru activ.", "Filtrare", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            // Restaurează toate rândurile
            dataGridViewProcese.Rows.Clear();
            foreach (object[] rand in toateRandurileOriginaleDurataListe)
            {
                dataGridViewProcese.Rows.Add(rand);
            }
            
            // Clearing the flag makes the next filter read the live grid again, which now holds
            // the same rows as the snapshot.
            esteFiltratDurataListe = false;
            
            // Actualizează titlul GroupBox-ului
            groupBox4.Text = $"Detalii ({toateRandurileOriginaleDurataListe.Count} rezultate)";
            
            // Resetează culorile
            foreach (DataGridViewRow row in dataGridViewProcese.Rows)
            {
                // Sets the colour explicitly to White so that the MistyRose shading from the
                // filter is removed from restored rows.
                row.DefaultCellStyle.BackColor = Color.White;
            }
            
            AdaugaInJurnal($"Filtru eliminat - afișate toate {toateRandurileOriginaleDurataListe.Count} rânduri");
        }
        
        /// <summary>
        /// Export Nume Lista + SQL Lista într-un CSV format Excel-friendly
        /// </summary>
        private void ExportNumeSql_Click(object sender, EventArgs e)
        {
            // Colectează rândurile VIZIBILE (filtrate sau toate)
            var randuriDeExportat = new List<DataGridViewRow>();
            
            // Only non-placeholder rows with Visible set are exported, so this writes exactly what
            // is shown in the grid, filtered or not.
            foreach (DataGridViewRow row in dataGridViewProcese.Rows)
            {
                if (!row.IsNewRow && row.Visible)
                {
                    randuriDeExportat.Add(row);
                }
            }
            
            if (randuriDeExportat.Count == 0)
            {
                MessageBox.Show("Nu există rânduri de exportat.", "Export CSV", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            using (SaveFileDialog saveDialog = new SaveFileDialog())
            {
                saveDialog.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
                saveDialog.FilterIndex = 1;
                saveDialog.RestoreDirectory = true;
                // The suggested name carries only the date, e.g. ListeSQL_20240101.csv, so two
                // exports on the same day suggest the same name.
                saveDialog.FileName = $"ListeSQL_{DateTime.Now:yyyyMMdd}.csv";
                
                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        using (var writer = new StreamWriter(saveDialog.FileName, false, Encoding.UTF8))
                        {
                            // Header - doar Nume Lista și SQL Lista
                            writer.WriteLine("Nume Lista;SQL Lista");
                            
                            // Date - coloana 1 = Nume Lista, coloana 6 = SQL Lista
                            foreach (DataGridViewRow row in randuriDeExportat)
                            {
                                // The fixed indexes 1 and 6 match the seven-column layout that
                                // ContextMenu_Opening requires before this item becomes visible.
                                string numeLista = row.Cells[1].Value?.ToString() ?? "";
                                string sqlLista = row.Cells[6].Value?.ToString() ?? "";
                                
                                // Înlocuiește newlines cu spații pentru SQL
                                sqlLista = sqlLista.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
                                
                                // EscapeCsvField still quotes the SQL if it contains a semicolon
                                // or a quote, so a statement ending in ; stays in one field.
                                writer.WriteLine($"{EscapeCsvField(numeLista)};{EscapeCsvField(sqlLista)}");
                            }
                        }
                        
                        MessageBox.Show($"Export realizat cu succes!\n\n" +
                            $"Fișier: {saveDialog.FileName}\n" +
                            $"Rânduri exportate: {randuriDeExportat.Count}", 
                            "Export CSV", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        
                        AdaugaInJurnal($"Export Nume+SQL: {randuriDeExportat.Count} rânduri în {saveDialog.FileName}");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Eroare la export:\n{ex.Message}", "Eroare Export", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }
        
        /// <summary>
        /// Deschide fereastra detaliată cu grafice pentru rezultatele "Durată liste"
        /// </summary>
        /// HELP: FUNCTIA AfiseazaGrafic_Click() [Vizualizare grafică durată liste]
        private void AfiseazaGrafic_Click(object sender, EventArgs e)
        {
            // Verifică dacă avem date
            if (dataGridViewProcese.Rows.Count == 0)
            {
                MessageBox.Show("Nu există date pentru generarea graficului.", "Grafic", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            // Verifică dacă sunt rezultate de tip "Durată liste" (trebuie să aibă coloanele specifice)
            bool esteDurataListe = false;
            // The two flags are set by separate column checks and both must be true. Any column
            // Name containing utilizator sets the first; any Name containing both nume and list
            // sets the second.
            bool esteDeplasareLogin = false;
            
            foreach (DataGridViewColumn col in dataGridViewProcese.Columns)
            {
                string colName = col.Name.ToLower();
                if (colName.Contains("utilizator"))
                    esteDurataListe = true;
                if (colName.Contains("nume") && colName.Contains("list"))
                    esteDeplasareLogin = true;
            }
            
            if (!esteDurataListe || !esteDeplasareLogin)
            {
                MessageBox.Show("Graficul este disponibil doar pentru datele din 'Durată liste'.\n" +
                    "Rulați mai întâi funcția 'Durată liste' și apoi generați graficul.", 
                    "Grafic", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            
            // Deschide fereastra cu grafice
            try
            {
                // The window receives the grid itself, not a copy, and is opened with Show, so it
                // is non-modal and this form stays usable while it is open.
                var formGrafic = new PGConf.FormGraficListe(dataGridViewProcese);
                formGrafic.Show();
            }
            catch (Exception ex)
            {
                // Errors thrown while the chart window is created or shown are reported here
                // instead of leaving the click handler.
                MessageBox.Show($"Eroare la generarea graficului:\n{ex.Message}", "Eroare", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
