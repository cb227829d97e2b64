namespace ToolPostgresConf
{
    public partial class FormPrincipala : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer? components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrincipala));
            this.generateConfigButton = new System.Windows.Forms.Button();
            this.btnValidareParametri = new System.Windows.Forms.Button();
            this.databaseDirectoryTextBox = new System.Windows.Forms.TextBox();
            this.maxConnectionsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.effectiveCacheSizeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.sharedBuffersNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.lbSharedBuffers = new System.Windows.Forms.Label();
            this.groupBoxWorkload = new System.Windows.Forms.GroupBox();
            this.labelUseriConcurenti = new System.Windows.Forms.Label();
            this.numUseriConcurenti = new System.Windows.Forms.NumericUpDown();
            this.chkPgBouncer = new System.Windows.Forms.CheckBox();
            this.lblMaxConnInfo = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonAlegeFolder = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rBDisponibilRAM = new System.Windows.Forms.RadioButton();
            this.rBTotalRAM = new System.Windows.Forms.RadioButton();
            this.label15 = new System.Windows.Forms.Label();
            this.textBoxMemorieRAMOcupata = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.textBoxMemorieRAMTotala = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.textBoxMemorieRAMDisponibila = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.pictureBoxDisk = new System.Windows.Forms.PictureBox();
            this.lblCitiri = new System.Windows.Forms.Label();
            this.SliderCitiri = new System.Windows.Forms.TrackBar();
            this.btnViteza = new System.Windows.Forms.Button();
            this.progressBarViteza = new System.Windows.Forms.ProgressBar();
            this.label22 = new System.Windows.Forms.Label();
            this.textBoxVitezaCitireDisc = new System.Windows.Forms.TextBox();
            this.label21 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.textBoxSpatiuUtilizat = new System.Windows.Forms.TextBox();
            this.textBoxSpatiuLiber = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.textBoxCapacitateTotala = new System.Windows.Forms.TextBox();
            this.textBoxSistemFisiere = new System.Windows.Forms.TextBox();
            this.textBoxNumeDisc = new System.Windows.Forms.TextBox();
            this.textBoxTipDisc = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.labelVitezaScriere = new System.Windows.Forms.Label();
            this.textBoxVitezaScriereDisc = new System.Windows.Forms.TextBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.checkBoxLogging = new System.Windows.Forms.CheckBox();
            this.checkBoxOptimizareQueryComplex = new System.Windows.Forms.CheckBox();
            this.checkBoxSynchronousCommit = new System.Windows.Forms.CheckBox();
            this.SliderEffectiveIOConcurrency = new System.Windows.Forms.TrackBar();
            this.labelEffectiveIOConcurrency = new System.Windows.Forms.Label();
            this.comboBoxHugePages = new System.Windows.Forms.ComboBox();
            this.labelHugePages = new System.Windows.Forms.Label();
            this.comboBoxCursorProfil = new System.Windows.Forms.ComboBox();
            this.labelCursorProfil = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.SliderMaxWalSize = new System.Windows.Forms.TrackBar();
            this.SliderMinWalSize = new System.Windows.Forms.TrackBar();
            this.label23 = new System.Windows.Forms.Label();
            this.SliderTempBuffer = new System.Windows.Forms.TrackBar();
            this.label4 = new System.Windows.Forms.Label();
            this.rBLinux = new System.Windows.Forms.RadioButton();
            this.rBWindows = new System.Windows.Forms.RadioButton();
            this.toolTipQueryPlanner = new System.Windows.Forms.ToolTip(this.components);
            this.btnSeqScan = new System.Windows.Forms.Button();
            this.btnResetarePlanuri = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.dataGridViewProcese = new System.Windows.Forms.DataGridView();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fisierToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportRezultateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.salvareConfiguratieToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.incarcareConfiguratieToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.istoricConexiuniToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.configurareToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.proprietatiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.jurnalActivitateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setariAplicatieToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.iesireToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ajutorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.despreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.afiseazaAjutorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.Autentificare = new System.Windows.Forms.GroupBox();
            this.pictureBoxPlanificator = new System.Windows.Forms.PictureBox();
            this.pictureBoxLogare = new System.Windows.Forms.PictureBox();
            this.btnLogare = new System.Windows.Forms.Button();
            this.comboBoxFirme = new System.Windows.Forms.ComboBox();
            this.label26 = new System.Windows.Forms.Label();
            this.comboBoxHost = new System.Windows.Forms.ComboBox();
            this.lblHost = new System.Windows.Forms.Label();
            this.tBPort = new System.Windows.Forms.ComboBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.tBParola = new System.Windows.Forms.TextBox();
            this.tBUtilizator = new System.Windows.Forms.TextBox();
            this.lblParola = new System.Windows.Forms.Label();
            this.lblUtilizator = new System.Windows.Forms.Label();
            this.btnSpatiuUtilizat = new System.Windows.Forms.Button();
            this.btnListaActive = new System.Windows.Forms.Button();
            this.btnListaProcese = new System.Windows.Forms.Button();
            this.btnBackupFull = new System.Windows.Forms.Button();
            this.btnRestore = new System.Windows.Forms.Button();
            this.Interogari = new System.Windows.Forms.GroupBox();
            this.btnAnalizaSQL = new System.Windows.Forms.Button();
            this.btnCompactare = new System.Windows.Forms.Button();
            this.btnAnalizaModificari = new System.Windows.Forms.Button();
            this.btnUltimeleLoguri = new System.Windows.Forms.Button();
            this.btnAnalizaWinmadmin = new System.Windows.Forms.Button();
            this.btnTPCC = new System.Windows.Forms.Button();
            this.btnSpatiuScheme = new System.Windows.Forms.Button();
            this.btnIndexiFragmentati = new System.Windows.Forms.Button();
            this.btnSetari = new System.Windows.Forms.Button();
            this.btnComparatie = new System.Windows.Forms.Button();
            this.btnTabeleMari = new System.Windows.Forms.Button();
            this.btn1GB = new System.Windows.Forms.Button();
            this.Linkuri = new System.Windows.Forms.GroupBox();
            this.listBoxLinkuri = new System.Windows.Forms.ListBox();
            ((System.ComponentModel.ISupportInitialize)(this.maxConnectionsNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.effectiveCacheSizeNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sharedBuffersNumericUpDown)).BeginInit();
            this.groupBoxWorkload.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUseriConcurenti)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDisk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SliderCitiri)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SliderEffectiveIOConcurrency)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SliderMaxWalSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SliderMinWalSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SliderTempBuffer)).BeginInit();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewProcese)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.Autentificare.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlanificator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogare)).BeginInit();
            this.Interogari.SuspendLayout();
            this.Linkuri.SuspendLayout();
            this.SuspendLayout();
            // 
            // generateConfigButton
            // 
            this.generateConfigButton.Location = new System.Drawing.Point(7, 67);
            this.generateConfigButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.generateConfigButton.Name = "generateConfigButton";
            this.generateConfigButton.Size = new System.Drawing.Size(177, 27);
            this.generateConfigButton.TabIndex = 0;
            this.generateConfigButton.Text = "Generează fișier configurare";
            this.generateConfigButton.UseVisualStyleBackColor = true;
            this.generateConfigButton.Click += new System.EventHandler(this.generateConfigButton_Click);
            // 
            // btnValidareParametri
            // 
            this.btnValidareParametri.Location = new System.Drawing.Point(191, 67);
            this.btnValidareParametri.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnValidareParametri.Name = "btnValidareParametri";
            this.btnValidareParametri.Size = new System.Drawing.Size(151, 27);
            this.btnValidareParametri.TabIndex = 0;
            this.btnValidareParametri.Text = "✓ Validare Parametri";
            this.btnValidareParametri.UseVisualStyleBackColor = true;
            this.btnValidareParametri.Click += new System.EventHandler(this.btnValidareParametri_Click);
            // 
            // databaseDirectoryTextBox
            // 
            this.databaseDirectoryTextBox.Location = new System.Drawing.Point(7, 37);
            this.databaseDirectoryTextBox.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.databaseDirectoryTextBox.Name = "databaseDirectoryTextBox";
            this.databaseDirectoryTextBox.Size = new System.Drawing.Size(299, 23);
            this.databaseDirectoryTextBox.TabIndex = 1;
            // 
            // maxConnectionsNumericUpDown
            // 
            this.maxConnectionsNumericUpDown.Location = new System.Drawing.Point(280, 61);
            this.maxConnectionsNumericUpDown.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.maxConnectionsNumericUpDown.Maximum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.maxConnectionsNumericUpDown.Minimum = new decimal(new int[] {
            16,
            0,
            0,
            0});
            this.maxConnectionsNumericUpDown.Name = "maxConnectionsNumericUpDown";
            this.maxConnectionsNumericUpDown.Size = new System.Drawing.Size(62, 23);
            this.maxConnectionsNumericUpDown.TabIndex = 2;
            this.maxConnectionsNumericUpDown.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 18);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(289, 15);
            this.label1.TabIndex = 3;
            this.label1.Text = "Alege folderul unde se salvează fișierul de configurare";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 63);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(247, 15);
            this.label2.TabIndex = 4;
            this.label2.Text = "Număr conexiuni maxime (min 16 -max 1024)";
            // 
            // effectiveCacheSizeNumericUpDown
            // 
            this.effectiveCacheSizeNumericUpDown.Location = new System.Drawing.Point(280, 88);
            this.effectiveCacheSizeNumericUpDown.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.effectiveCacheSizeNumericUpDown.Maximum = new decimal(new int[] {
            4000,
            0,
            0,
            0});
            this.effectiveCacheSizeNumericUpDown.Name = "effectiveCacheSizeNumericUpDown";
            this.effectiveCacheSizeNumericUpDown.Size = new System.Drawing.Size(62, 23);
            this.effectiveCacheSizeNumericUpDown.TabIndex = 5;
            this.effectiveCacheSizeNumericUpDown.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 90);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(114, 15);
            this.label3.TabIndex = 6;
            this.label3.Text = "Effective Cache Size ";
            // 
            // sharedBuffersNumericUpDown
            // 
            this.sharedBuffersNumericUpDown.Location = new System.Drawing.Point(280, 117);
            this.sharedBuffersNumericUpDown.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.sharedBuffersNumericUpDown.Maximum = new decimal(new int[] {
            4000,
            0,
            0,
            0});
            this.sharedBuffersNumericUpDown.Name = "sharedBuffersNumericUpDown";
            this.sharedBuffersNumericUpDown.Size = new System.Drawing.Size(62, 23);
            this.sharedBuffersNumericUpDown.TabIndex = 7;
            this.sharedBuffersNumericUpDown.Value = new decimal(new int[] {
            1200,
            0,
            0,
            0});
            // 
            // lbSharedBuffers
            // 
            this.lbSharedBuffers.AutoSize = true;
            this.lbSharedBuffers.Location = new System.Drawing.Point(7, 119);
            this.lbSharedBuffers.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbSharedBuffers.Name = "lbSharedBuffers";
            this.lbSharedBuffers.Size = new System.Drawing.Size(83, 15);
            this.lbSharedBuffers.TabIndex = 8;
            this.lbSharedBuffers.Text = "Shared Buffers";
            // 
            // groupBoxWorkload
            // 
            this.groupBoxWorkload.Controls.Add(this.labelUseriConcurenti);
            this.groupBoxWorkload.Controls.Add(this.numUseriConcurenti);
            this.groupBoxWorkload.Controls.Add(this.chkPgBouncer);
            this.groupBoxWorkload.Controls.Add(this.lblMaxConnInfo);
            this.groupBoxWorkload.Location = new System.Drawing.Point(14, 664);
            this.groupBoxWorkload.Name = "groupBoxWorkload";
            this.groupBoxWorkload.Size = new System.Drawing.Size(358, 120);
            this.groupBoxWorkload.TabIndex = 40;
            this.groupBoxWorkload.TabStop = false;
            this.groupBoxWorkload.Text = "Workload conexiuni (driveaza max_connections)";
            // 
            // labelUseriConcurenti
            // 
            this.labelUseriConcurenti.AutoSize = true;
            this.labelUseriConcurenti.Location = new System.Drawing.Point(10, 30);
            this.labelUseriConcurenti.Name = "labelUseriConcurenti";
            this.labelUseriConcurenti.Size = new System.Drawing.Size(96, 15);
            this.labelUseriConcurenti.TabIndex = 0;
            this.labelUseriConcurenti.Text = "Useri concurenți:";
            // 
            // numUseriConcurenti
            // 
            this.numUseriConcurenti.Location = new System.Drawing.Point(150, 28);
            this.numUseriConcurenti.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numUseriConcurenti.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numUseriConcurenti.Name = "numUseriConcurenti";
            this.numUseriConcurenti.Size = new System.Drawing.Size(70, 23);
            this.numUseriConcurenti.TabIndex = 41;
            this.toolTipQueryPlanner.SetToolTip(this.numUseriConcurenti, "Numarul de useri concurenti reali (conexiuni client). Fara pooler = fiecare user o" +
        " conexiune persistenta FireDAC.");
            this.numUseriConcurenti.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
            // 
            // chkPgBouncer
            // 
            this.chkPgBouncer.AutoSize = true;
            this.chkPgBouncer.Location = new System.Drawing.Point(10, 60);
            this.chkPgBouncer.Name = "chkPgBouncer";
            this.chkPgBouncer.Size = new System.Drawing.Size(171, 19);
            this.chkPgBouncer.TabIndex = 42;
            this.chkPgBouncer.Text = "PgBouncer prezent (pooler)";
            this.toolTipQueryPlanner.SetToolTip(this.chkPgBouncer, "Bifat: pooler multiplexeaza -> serverul are nevoie doar de pool-ul server-side (ma" +
        "x_connections mic). Debifat: conexiuni directe.");
            this.chkPgBouncer.UseVisualStyleBackColor = true;
            // 
            // lblMaxConnInfo
            // 
            this.lblMaxConnInfo.AutoSize = true;
            this.lblMaxConnInfo.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblMaxConnInfo.Location = new System.Drawing.Point(10, 90);
            this.lblMaxConnInfo.Name = "lblMaxConnInfo";
            this.lblMaxConnInfo.Size = new System.Drawing.Size(138, 15);
            this.lblMaxConnInfo.TabIndex = 43;
            this.lblMaxConnInfo.Text = "→ max_connections = 50";
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(1208, 760);
            this.buttonClose.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(88, 27);
            this.buttonClose.TabIndex = 9;
            this.buttonClose.Text = "Închidere";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonAlegeFolder
            // 
            this.buttonAlegeFolder.Location = new System.Drawing.Point(314, 35);
            this.buttonAlegeFolder.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.buttonAlegeFolder.Name = "buttonAlegeFolder";
            this.buttonAlegeFolder.Size = new System.Drawing.Size(28, 27);
            this.buttonAlegeFolder.TabIndex = 10;
            this.buttonAlegeFolder.Text = "...";
            this.buttonAlegeFolder.UseVisualStyleBackColor = true;
            this.buttonAlegeFolder.Click += new System.EventHandler(this.buttonAlegeFolder_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rBDisponibilRAM);
            this.groupBox1.Controls.Add(this.rBTotalRAM);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.textBoxMemorieRAMOcupata);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.textBoxMemorieRAMTotala);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.textBoxMemorieRAMDisponibila);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Location = new System.Drawing.Point(379, 25);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox1.Size = new System.Drawing.Size(289, 115);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Date calculator";
            // 
            // rBDisponibilRAM
            // 
            this.rBDisponibilRAM.AutoSize = true;
            this.rBDisponibilRAM.Checked = true;
            this.rBDisponibilRAM.Location = new System.Drawing.Point(245, 51);
            this.rBDisponibilRAM.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.rBDisponibilRAM.Name = "rBDisponibilRAM";
            this.rBDisponibilRAM.Size = new System.Drawing.Size(14, 13);
            this.rBDisponibilRAM.TabIndex = 18;
            this.rBDisponibilRAM.TabStop = true;
            this.rBDisponibilRAM.UseVisualStyleBackColor = true;
            this.rBDisponibilRAM.CheckedChanged += new System.EventHandler(this.rBDisponibilRAM_CheckedChanged);
            // 
            // rBTotalRAM
            // 
            this.rBTotalRAM.AutoSize = true;
            this.rBTotalRAM.Location = new System.Drawing.Point(244, 27);
            this.rBTotalRAM.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.rBTotalRAM.Name = "rBTotalRAM";
            this.rBTotalRAM.Size = new System.Drawing.Size(14, 13);
            this.rBTotalRAM.TabIndex = 17;
            this.rBTotalRAM.UseVisualStyleBackColor = true;
            this.rBTotalRAM.CheckedChanged += new System.EventHandler(this.rBTotalRAM_CheckedChanged);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(218, 78);
            this.label15.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(25, 15);
            this.label15.TabIndex = 16;
            this.label15.Text = "MB";
            // 
            // textBoxMemorieRAMOcupata
            // 
            this.textBoxMemorieRAMOcupata.Enabled = false;
            this.textBoxMemorieRAMOcupata.Location = new System.Drawing.Point(162, 75);
            this.textBoxMemorieRAMOcupata.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxMemorieRAMOcupata.Name = "textBoxMemorieRAMOcupata";
            this.textBoxMemorieRAMOcupata.Size = new System.Drawing.Size(48, 23);
            this.textBoxMemorieRAMOcupata.TabIndex = 15;
            this.textBoxMemorieRAMOcupata.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(8, 78);
            this.label14.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(130, 15);
            this.label14.TabIndex = 14;
            this.label14.Text = "Memorie RAM ocupată";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(218, 27);
            this.label8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(25, 15);
            this.label8.TabIndex = 13;
            this.label8.Text = "MB";
            // 
            // textBoxMemorieRAMTotala
            // 
            this.textBoxMemorieRAMTotala.Enabled = false;
            this.textBoxMemorieRAMTotala.Location = new System.Drawing.Point(162, 21);
            this.textBoxMemorieRAMTotala.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxMemorieRAMTotala.Name = "textBoxMemorieRAMTotala";
            this.textBoxMemorieRAMTotala.Size = new System.Drawing.Size(48, 23);
            this.textBoxMemorieRAMTotala.TabIndex = 12;
            this.textBoxMemorieRAMTotala.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(8, 27);
            this.label7.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(119, 15);
            this.label7.TabIndex = 3;
            this.label7.Text = "Memorie RAM Totală";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(218, 52);
            this.label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(25, 15);
            this.label6.TabIndex = 2;
            this.label6.Text = "MB";
            // 
            // textBoxMemorieRAMDisponibila
            // 
            this.textBoxMemorieRAMDisponibila.Enabled = false;
            this.textBoxMemorieRAMDisponibila.Location = new System.Drawing.Point(162, 47);
            this.textBoxMemorieRAMDisponibila.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxMemorieRAMDisponibila.Name = "textBoxMemorieRAMDisponibila";
            this.textBoxMemorieRAMDisponibila.Size = new System.Drawing.Size(48, 23);
            this.textBoxMemorieRAMDisponibila.TabIndex = 1;
            this.textBoxMemorieRAMDisponibila.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 52);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(145, 15);
            this.label5.TabIndex = 0;
            this.label5.Text = "Memorie RAM disponibilă";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.pictureBoxDisk);
            this.groupBox2.Controls.Add(this.lblCitiri);
            this.groupBox2.Controls.Add(this.SliderCitiri);
            this.groupBox2.Controls.Add(this.btnViteza);
            this.groupBox2.Controls.Add(this.progressBarViteza);
            this.groupBox2.Controls.Add(this.label22);
            this.groupBox2.Controls.Add(this.textBoxVitezaCitireDisc);
            this.groupBox2.Controls.Add(this.label21);
            this.groupBox2.Controls.Add(this.label20);
            this.groupBox2.Controls.Add(this.label19);
            this.groupBox2.Controls.Add(this.label18);
            this.groupBox2.Controls.Add(this.textBoxSpatiuUtilizat);
            this.groupBox2.Controls.Add(this.textBoxSpatiuLiber);
            this.groupBox2.Controls.Add(this.label17);
            this.groupBox2.Controls.Add(this.label16);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.textBoxCapacitateTotala);
            this.groupBox2.Controls.Add(this.textBoxSistemFisiere);
            this.groupBox2.Controls.Add(this.textBoxNumeDisc);
            this.groupBox2.Controls.Add(this.textBoxTipDisc);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.labelVitezaScriere);
            this.groupBox2.Controls.Add(this.textBoxVitezaScriereDisc);
            this.groupBox2.Location = new System.Drawing.Point(983, 27);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox2.Size = new System.Drawing.Size(313, 332);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Disc PostgreSQL Data";
            // 
            // pictureBoxDisk
            // 
            this.pictureBoxDisk.Location = new System.Drawing.Point(254, 98);
            this.pictureBoxDisk.Name = "pictureBoxDisk";
            this.pictureBoxDisk.Size = new System.Drawing.Size(48, 48);
            this.pictureBoxDisk.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxDisk.TabIndex = 24;
            this.pictureBoxDisk.TabStop = false;
            // 
            // lblCitiri
            // 
            this.lblCitiri.AutoSize = true;
            this.lblCitiri.Location = new System.Drawing.Point(10, 232);
            this.lblCitiri.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblCitiri.Name = "lblCitiri";
            this.lblCitiri.Size = new System.Drawing.Size(129, 15);
            this.lblCitiri.TabIndex = 23;
            this.lblCitiri.Text = "Iterații test viteză (5-40)";
            // 
            // SliderCitiri
            // 
            this.SliderCitiri.Location = new System.Drawing.Point(10, 250);
            this.SliderCitiri.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.SliderCitiri.Maximum = 40;
            this.SliderCitiri.Minimum = 5;
            this.SliderCitiri.Name = "SliderCitiri";
            this.SliderCitiri.Size = new System.Drawing.Size(290, 45);
            this.SliderCitiri.TabIndex = 22;
            this.SliderCitiri.Tag = "";
            this.SliderCitiri.Value = 5;
            this.SliderCitiri.Scroll += new System.EventHandler(this.trackBar1_Scroll);
            // 
            // btnViteza
            // 
            this.btnViteza.Location = new System.Drawing.Point(10, 295);
            this.btnViteza.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnViteza.Name = "btnViteza";
            this.btnViteza.Size = new System.Drawing.Size(100, 27);
            this.btnViteza.TabIndex = 11;
            this.btnViteza.Text = "Testează";
            this.btnViteza.UseVisualStyleBackColor = true;
            this.btnViteza.Click += new System.EventHandler(this.btnViteza_Click);
            // 
            // progressBarViteza
            // 
            this.progressBarViteza.Location = new System.Drawing.Point(115, 295);
            this.progressBarViteza.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.progressBarViteza.Name = "progressBarViteza";
            this.progressBarViteza.Size = new System.Drawing.Size(185, 27);
            this.progressBarViteza.TabIndex = 21;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(248, 45);
            this.label22.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(0, 15);
            this.label22.TabIndex = 20;
            this.label22.Visible = false;
            // 
            // textBoxVitezaCitireDisc
            // 
            this.textBoxVitezaCitireDisc.Enabled = false;
            this.textBoxVitezaCitireDisc.Location = new System.Drawing.Point(140, 46);
            this.textBoxVitezaCitireDisc.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxVitezaCitireDisc.Name = "textBoxVitezaCitireDisc";
            this.textBoxVitezaCitireDisc.Size = new System.Drawing.Size(100, 23);
            this.textBoxVitezaCitireDisc.TabIndex = 19;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(10, 49);
            this.label21.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(106, 15);
            this.label21.TabIndex = 18;
            this.label21.Text = "Viteză citire (MB/s)";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(249, 145);
            this.label20.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(0, 15);
            this.label20.TabIndex = 17;
            this.label20.Visible = false;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(249, 192);
            this.label19.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(0, 15);
            this.label19.TabIndex = 16;
            this.label19.Visible = false;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(249, 168);
            this.label18.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(0, 15);
            this.label18.TabIndex = 15;
            this.label18.Visible = false;
            // 
            // textBoxSpatiuUtilizat
            // 
            this.textBoxSpatiuUtilizat.Enabled = false;
            this.textBoxSpatiuUtilizat.Location = new System.Drawing.Point(140, 202);
            this.textBoxSpatiuUtilizat.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxSpatiuUtilizat.Name = "textBoxSpatiuUtilizat";
            this.textBoxSpatiuUtilizat.Size = new System.Drawing.Size(100, 23);
            this.textBoxSpatiuUtilizat.TabIndex = 14;
            // 
            // textBoxSpatiuLiber
            // 
            this.textBoxSpatiuLiber.Enabled = false;
            this.textBoxSpatiuLiber.Location = new System.Drawing.Point(140, 176);
            this.textBoxSpatiuLiber.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxSpatiuLiber.Name = "textBoxSpatiuLiber";
            this.textBoxSpatiuLiber.Size = new System.Drawing.Size(100, 23);
            this.textBoxSpatiuLiber.TabIndex = 13;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(10, 205);
            this.label17.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(80, 15);
            this.label17.TabIndex = 12;
            this.label17.Text = "Spațiu ocupat";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(10, 179);
            this.label16.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(66, 15);
            this.label16.TabIndex = 11;
            this.label16.Text = "Spațiu liber";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(249, 22);
            this.label9.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(0, 15);
            this.label9.TabIndex = 10;
            this.label9.Visible = false;
            // 
            // textBoxCapacitateTotala
            // 
            this.textBoxCapacitateTotala.Enabled = false;
            this.textBoxCapacitateTotala.Location = new System.Drawing.Point(140, 150);
            this.textBoxCapacitateTotala.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxCapacitateTotala.Name = "textBoxCapacitateTotala";
            this.textBoxCapacitateTotala.Size = new System.Drawing.Size(100, 23);
            this.textBoxCapacitateTotala.TabIndex = 9;
            // 
            // textBoxSistemFisiere
            // 
            this.textBoxSistemFisiere.Enabled = false;
            this.textBoxSistemFisiere.Location = new System.Drawing.Point(140, 124);
            this.textBoxSistemFisiere.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxSistemFisiere.Name = "textBoxSistemFisiere";
            this.textBoxSistemFisiere.Size = new System.Drawing.Size(100, 23);
            this.textBoxSistemFisiere.TabIndex = 8;
            // 
            // textBoxNumeDisc
            // 
            this.textBoxNumeDisc.Enabled = false;
            this.textBoxNumeDisc.Location = new System.Drawing.Point(90, 98);
            this.textBoxNumeDisc.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxNumeDisc.Name = "textBoxNumeDisc";
            this.textBoxNumeDisc.Size = new System.Drawing.Size(150, 23);
            this.textBoxNumeDisc.TabIndex = 7;
            // 
            // textBoxTipDisc
            // 
            this.textBoxTipDisc.Enabled = false;
            this.textBoxTipDisc.Location = new System.Drawing.Point(10, 72);
            this.textBoxTipDisc.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxTipDisc.Name = "textBoxTipDisc";
            this.textBoxTipDisc.Size = new System.Drawing.Size(230, 23);
            this.textBoxTipDisc.TabIndex = 6;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(10, 153);
            this.label13.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(63, 15);
            this.label13.TabIndex = 5;
            this.label13.Text = "Capacitate";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(10, 127);
            this.label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(76, 15);
            this.label12.TabIndex = 4;
            this.label12.Text = "Sistem fișiere";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(10, 101);
            this.label11.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(67, 15);
            this.label11.TabIndex = 3;
            this.label11.Text = "PG Data Dir";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(254, 49);
            this.label10.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(48, 15);
            this.label10.TabIndex = 2;
            this.label10.Text = "Tip disc";
            // 
            // labelVitezaScriere
            // 
            this.labelVitezaScriere.AutoSize = true;
            this.labelVitezaScriere.Location = new System.Drawing.Point(10, 23);
            this.labelVitezaScriere.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelVitezaScriere.Name = "labelVitezaScriere";
            this.labelVitezaScriere.Size = new System.Drawing.Size(114, 15);
            this.labelVitezaScriere.TabIndex = 1;
            this.labelVitezaScriere.Text = "Viteză scriere (MB/s)";
            // 
            // textBoxVitezaScriereDisc
            // 
            this.textBoxVitezaScriereDisc.Enabled = false;
            this.textBoxVitezaScriereDisc.Location = new System.Drawing.Point(140, 20);
            this.textBoxVitezaScriereDisc.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.textBoxVitezaScriereDisc.Name = "textBoxVitezaScriereDisc";
            this.textBoxVitezaScriereDisc.Size = new System.Drawing.Size(100, 23);
            this.textBoxVitezaScriereDisc.TabIndex = 0;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.checkBoxLogging);
            this.groupBox3.Controls.Add(this.checkBoxOptimizareQueryComplex);
            this.groupBox3.Controls.Add(this.checkBoxSynchronousCommit);
            this.groupBox3.Controls.Add(this.SliderEffectiveIOConcurrency);
            this.groupBox3.Controls.Add(this.labelEffectiveIOConcurrency);
            this.groupBox3.Controls.Add(this.comboBoxHugePages);
            this.groupBox3.Controls.Add(this.labelHugePages);
            this.groupBox3.Controls.Add(this.comboBoxCursorProfil);
            this.groupBox3.Controls.Add(this.labelCursorProfil);
            this.groupBox3.Controls.Add(this.label25);
            this.groupBox3.Controls.Add(this.label24);
            this.groupBox3.Controls.Add(this.SliderMaxWalSize);
            this.groupBox3.Controls.Add(this.SliderMinWalSize);
            this.groupBox3.Controls.Add(this.label23);
            this.groupBox3.Controls.Add(this.SliderTempBuffer);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.rBLinux);
            this.groupBox3.Controls.Add(this.rBWindows);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.lbSharedBuffers);
            this.groupBox3.Controls.Add(this.maxConnectionsNumericUpDown);
            this.groupBox3.Controls.Add(this.sharedBuffersNumericUpDown);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.effectiveCacheSizeNumericUpDown);
            this.groupBox3.Location = new System.Drawing.Point(14, 38);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox3.Size = new System.Drawing.Size(358, 620);
            this.groupBox3.TabIndex = 13;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Variabile PostgreSQL";
            // 
            // checkBoxLogging
            // 
            this.checkBoxLogging.AutoSize = true;
            this.checkBoxLogging.Checked = true;
            this.checkBoxLogging.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxLogging.Location = new System.Drawing.Point(10, 565);
            this.checkBoxLogging.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.checkBoxLogging.Name = "checkBoxLogging";
            this.checkBoxLogging.Size = new System.Drawing.Size(277, 19);
            this.checkBoxLogging.TabIndex = 31;
            this.checkBoxLogging.Text = "Logging query-uri lente (> 1 sec) și checkpoints";
            this.toolTipQueryPlanner.SetToolTip(this.checkBoxLogging, resources.GetString("checkBoxLogging.ToolTip"));
            this.checkBoxLogging.UseVisualStyleBackColor = true;
            // 
            // checkBoxOptimizareQueryComplex
            // 
            this.checkBoxOptimizareQueryComplex.AutoSize = true;
            this.checkBoxOptimizareQueryComplex.Location = new System.Drawing.Point(10, 540);
            this.checkBoxOptimizareQueryComplex.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.checkBoxOptimizareQueryComplex.Name = "checkBoxOptimizareQueryComplex";
            this.checkBoxOptimizareQueryComplex.Size = new System.Drawing.Size(305, 19);
            this.checkBoxOptimizareQueryComplex.TabIndex = 30;
            this.checkBoxOptimizareQueryComplex.Text = "Query Planner agresiv (poate degrada alte query-uri!)";
            this.toolTipQueryPlanner.SetToolTip(this.checkBoxOptimizareQueryComplex, resources.GetString("checkBoxOptimizareQueryComplex.ToolTip"));
            this.checkBoxOptimizareQueryComplex.UseVisualStyleBackColor = true;
            // 
            // checkBoxSynchronousCommit
            // 
            this.checkBoxSynchronousCommit.AutoSize = true;
            this.checkBoxSynchronousCommit.Checked = true;
            this.checkBoxSynchronousCommit.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSynchronousCommit.Location = new System.Drawing.Point(10, 515);
            this.checkBoxSynchronousCommit.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.checkBoxSynchronousCommit.Name = "checkBoxSynchronousCommit";
            this.checkBoxSynchronousCommit.Size = new System.Drawing.Size(289, 19);
            this.checkBoxSynchronousCommit.TabIndex = 29;
            this.checkBoxSynchronousCommit.Text = "Synchronous Commit (bifat=sigur, debifat=rapid)";
            this.toolTipQueryPlanner.SetToolTip(this.checkBoxSynchronousCommit, resources.GetString("checkBoxSynchronousCommit.ToolTip"));
            this.checkBoxSynchronousCommit.UseVisualStyleBackColor = true;
            // 
            // SliderEffectiveIOConcurrency
            // 
            this.SliderEffectiveIOConcurrency.Enabled = false;
            this.SliderEffectiveIOConcurrency.Location = new System.Drawing.Point(7, 463);
            this.SliderEffectiveIOConcurrency.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.SliderEffectiveIOConcurrency.Maximum = 200;
            this.SliderEffectiveIOConcurrency.Minimum = 1;
            this.SliderEffectiveIOConcurrency.Name = "SliderEffectiveIOConcurrency";
            this.SliderEffectiveIOConcurrency.Size = new System.Drawing.Size(344, 45);
            this.SliderEffectiveIOConcurrency.TabIndex = 28;
            this.SliderEffectiveIOConcurrency.TickFrequency = 20;
            this.toolTipQueryPlanner.SetToolTip(this.SliderEffectiveIOConcurrency, resources.GetString("SliderEffectiveIOConcurrency.ToolTip"));
            this.SliderEffectiveIOConcurrency.Value = 1;
            // 
            // labelEffectiveIOConcurrency
            // 
            this.labelEffectiveIOConcurrency.AutoSize = true;
            this.labelEffectiveIOConcurrency.Location = new System.Drawing.Point(10, 445);
            this.labelEffectiveIOConcurrency.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelEffectiveIOConcurrency.Name = "labelEffectiveIOConcurrency";
            this.labelEffectiveIOConcurrency.Size = new System.Drawing.Size(278, 15);
            this.labelEffectiveIOConcurrency.TabIndex = 27;
            this.labelEffectiveIOConcurrency.Text = "Effective IO Concurrency (Windows: 0 - nesuportat)";
            this.toolTipQueryPlanner.SetToolTip(this.labelEffectiveIOConcurrency, "Numarul de operatii I/O simultane (relevant doar pentru Linux)");
            // 
            // comboBoxHugePages
            // 
            this.comboBoxHugePages.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHugePages.FormattingEnabled = true;
            this.comboBoxHugePages.Items.AddRange(new object[] {
            "off",
            "try",
            "on"});
            this.comboBoxHugePages.Location = new System.Drawing.Point(140, 412);
            this.comboBoxHugePages.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.comboBoxHugePages.Name = "comboBoxHugePages";
            this.comboBoxHugePages.Size = new System.Drawing.Size(80, 23);
            this.comboBoxHugePages.TabIndex = 26;
            this.toolTipQueryPlanner.SetToolTip(this.comboBoxHugePages, resources.GetString("comboBoxHugePages.ToolTip"));
            // 
            // labelHugePages
            // 
            this.labelHugePages.AutoSize = true;
            this.labelHugePages.Location = new System.Drawing.Point(10, 415);
            this.labelHugePages.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelHugePages.Name = "labelHugePages";
            this.labelHugePages.Size = new System.Drawing.Size(70, 15);
            this.labelHugePages.TabIndex = 25;
            this.labelHugePages.Text = "Huge Pages";
            this.toolTipQueryPlanner.SetToolTip(this.labelHugePages, "Huge Pages - Pagini de memorie mari pentru performanta");
            // 
            // comboBoxCursorProfil
            // 
            this.comboBoxCursorProfil.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCursorProfil.FormattingEnabled = true;
            this.comboBoxCursorProfil.Items.AddRange(new object[] {
            "List/UI - fetch rapid (0.1)",
            "Mixed (0.5)",
            "Rapoarte - full scan (1.0)"});
            this.comboBoxCursorProfil.Location = new System.Drawing.Point(180, 590);
            this.comboBoxCursorProfil.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.comboBoxCursorProfil.Name = "comboBoxCursorProfil";
            this.comboBoxCursorProfil.Size = new System.Drawing.Size(168, 23);
            this.comboBoxCursorProfil.TabIndex = 32;
            this.toolTipQueryPlanner.SetToolTip(this.comboBoxCursorProfil, resources.GetString("comboBoxCursorProfil.ToolTip"));
            // 
            // labelCursorProfil
            // 
            this.labelCursorProfil.AutoSize = true;
            this.labelCursorProfil.Location = new System.Drawing.Point(10, 593);
            this.labelCursorProfil.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelCursorProfil.Name = "labelCursorProfil";
            this.labelCursorProfil.Size = new System.Drawing.Size(134, 15);
            this.labelCursorProfil.TabIndex = 33;
            this.labelCursorProfil.Text = "Profil workload (cursor):";
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(13, 338);
            this.label25.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(75, 15);
            this.label25.TabIndex = 24;
            this.label25.Text = "Max Wal Size";
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(13, 280);
            this.label24.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(74, 15);
            this.label24.TabIndex = 23;
            this.label24.Text = "Min Wal Size";
            // 
            // SliderMaxWalSize
            // 
            this.SliderMaxWalSize.Location = new System.Drawing.Point(7, 360);
            this.SliderMaxWalSize.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.SliderMaxWalSize.Maximum = 16384;
            this.SliderMaxWalSize.Minimum = 1024;
            this.SliderMaxWalSize.Name = "SliderMaxWalSize";
            this.SliderMaxWalSize.Size = new System.Drawing.Size(344, 45);
            this.SliderMaxWalSize.TabIndex = 22;
            this.SliderMaxWalSize.TickFrequency = 1024;
            this.SliderMaxWalSize.Value = 2048;
            // 
            // SliderMinWalSize
            // 
            this.SliderMinWalSize.Location = new System.Drawing.Point(10, 295);
            this.SliderMinWalSize.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.SliderMinWalSize.Maximum = 4096;
            this.SliderMinWalSize.Minimum = 80;
            this.SliderMinWalSize.Name = "SliderMinWalSize";
            this.SliderMinWalSize.Size = new System.Drawing.Size(341, 45);
            this.SliderMinWalSize.TabIndex = 21;
            this.SliderMinWalSize.TickFrequency = 512;
            this.SliderMinWalSize.Value = 1024;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(9, 213);
            this.label23.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(197, 15);
            this.label23.TabIndex = 20;
            this.label23.Text = "Temp Buffers (min 8MB, max 80MB)";
            // 
            // SliderTempBuffer
            // 
            this.SliderTempBuffer.Location = new System.Drawing.Point(7, 232);
            this.SliderTempBuffer.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.SliderTempBuffer.Maximum = 80;
            this.SliderTempBuffer.Minimum = 8;
            this.SliderTempBuffer.Name = "SliderTempBuffer";
            this.SliderTempBuffer.Size = new System.Drawing.Size(335, 45);
            this.SliderTempBuffer.TabIndex = 19;
            this.SliderTempBuffer.TickFrequency = 8;
            this.SliderTempBuffer.Value = 16;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 151);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(311, 15);
            this.label4.TabIndex = 18;
            this.label4.Text = "Checkpoint Timeout (automat: 5/10/15min pe baza RAM)";
            // 
            // rBLinux
            // 
            this.rBLinux.AutoSize = true;
            this.rBLinux.Location = new System.Drawing.Point(93, 22);
            this.rBLinux.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.rBLinux.Name = "rBLinux";
            this.rBLinux.Size = new System.Drawing.Size(53, 19);
            this.rBLinux.TabIndex = 10;
            this.rBLinux.Text = "Linux";
            this.rBLinux.UseVisualStyleBackColor = true;
            // 
            // rBWindows
            // 
            this.rBWindows.AutoSize = true;
            this.rBWindows.Checked = true;
            this.rBWindows.Location = new System.Drawing.Point(10, 22);
            this.rBWindows.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.rBWindows.Name = "rBWindows";
            this.rBWindows.Size = new System.Drawing.Size(74, 19);
            this.rBWindows.TabIndex = 9;
            this.rBWindows.TabStop = true;
            this.rBWindows.Text = "Windows";
            this.rBWindows.UseVisualStyleBackColor = true;
            // 
            // btnSeqScan
            // 
            this.btnSeqScan.Location = new System.Drawing.Point(149, 183);
            this.btnSeqScan.Name = "btnSeqScan";
            this.btnSeqScan.Size = new System.Drawing.Size(135, 25);
            this.btnSeqScan.TabIndex = 11;
            this.btnSeqScan.Text = "Forțează Index";
            this.toolTipQueryPlanner.SetToolTip(this.btnSeqScan, resources.GetString("btnSeqScan.ToolTip"));
            this.btnSeqScan.UseVisualStyleBackColor = true;
            this.btnSeqScan.Click += new System.EventHandler(this.btnSeqScan_Click);
            this.btnSeqScan.Leave += new System.EventHandler(this.btnSeqScan_Leave);
            // 
            // btnResetarePlanuri
            // 
            this.btnResetarePlanuri.Location = new System.Drawing.Point(149, 49);
            this.btnResetarePlanuri.Name = "btnResetarePlanuri";
            this.btnResetarePlanuri.Size = new System.Drawing.Size(135, 25);
            this.btnResetarePlanuri.TabIndex = 31;
            this.btnResetarePlanuri.Text = "Resetare Planuri";
            this.toolTipQueryPlanner.SetToolTip(this.btnResetarePlanuri, resources.GetString("btnResetarePlanuri.ToolTip"));
            this.btnResetarePlanuri.UseVisualStyleBackColor = true;
            this.btnResetarePlanuri.Click += new System.EventHandler(this.btnResetarePlanuri_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.dataGridViewProcese);
            this.groupBox4.Location = new System.Drawing.Point(379, 399);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox4.Size = new System.Drawing.Size(917, 355);
            this.groupBox4.TabIndex = 15;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Detalii";
            // 
            // dataGridViewProcese
            // 
            this.dataGridViewProcese.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewProcese.Location = new System.Drawing.Point(8, 18);
            this.dataGridViewProcese.Name = "dataGridViewProcese";
            this.dataGridViewProcese.Size = new System.Drawing.Size(902, 331);
            this.dataGridViewProcese.TabIndex = 17;
            this.dataGridViewProcese.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridViewProcese_ColumnHeaderMouseClick);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fisierToolStripMenuItem,
            this.ajutorToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(7, 2, 0, 2);
            this.menuStrip1.Size = new System.Drawing.Size(1309, 24);
            this.menuStrip1.TabIndex = 16;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fisierToolStripMenuItem
            // 
            this.fisierToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportRezultateToolStripMenuItem,
            this.toolStripSeparator1,
            this.salvareConfiguratieToolStripMenuItem,
            this.incarcareConfiguratieToolStripMenuItem,
            this.istoricConexiuniToolStripMenuItem,
            this.toolStripSeparator2,
            this.configurareToolStripMenuItem,
            this.proprietatiToolStripMenuItem,
            this.toolStripSeparator3,
            this.jurnalActivitateToolStripMenuItem,
            this.setariAplicatieToolStripMenuItem,
            this.toolStripSeparator4,
            this.iesireToolStripMenuItem});
            this.fisierToolStripMenuItem.Name = "fisierToolStripMenuItem";
            this.fisierToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.fisierToolStripMenuItem.Text = "Fișier";
            // 
            // exportRezultateToolStripMenuItem
            // 
            this.exportRezultateToolStripMenuItem.Name = "exportRezultateToolStripMenuItem";
            this.exportRezultateToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E)));
            this.exportRezultateToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.exportRezultateToolStripMenuItem.Text = "Export Rezultate...";
            this.exportRezultateToolStripMenuItem.Click += new System.EventHandler(this.exportRezultateToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(240, 6);
            // 
            // salvareConfiguratieToolStripMenuItem
            // 
            this.salvareConfiguratieToolStripMenuItem.Name = "salvareConfiguratieToolStripMenuItem";
            this.salvareConfiguratieToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.salvareConfiguratieToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.salvareConfiguratieToolStripMenuItem.Text = "Salvare Configurație...";
            this.salvareConfiguratieToolStripMenuItem.Click += new System.EventHandler(this.salvareConfiguratieToolStripMenuItem_Click);
            // 
            // incarcareConfiguratieToolStripMenuItem
            // 
            this.incarcareConfiguratieToolStripMenuItem.Name = "incarcareConfiguratieToolStripMenuItem";
            this.incarcareConfiguratieToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.incarcareConfiguratieToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.incarcareConfiguratieToolStripMenuItem.Text = "Încărcare Configurație...";
            this.incarcareConfiguratieToolStripMenuItem.Click += new System.EventHandler(this.incarcareConfiguratieToolStripMenuItem_Click);
            // 
            // istoricConexiuniToolStripMenuItem
            // 
            this.istoricConexiuniToolStripMenuItem.Name = "istoricConexiuniToolStripMenuItem";
            this.istoricConexiuniToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.istoricConexiuniToolStripMenuItem.Text = "Istoric Conexiuni";
            this.istoricConexiuniToolStripMenuItem.Click += new System.EventHandler(this.istoricConexiuniToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(240, 6);
            // 
            // configurareToolStripMenuItem
            // 
            this.configurareToolStripMenuItem.Name = "configurareToolStripMenuItem";
            this.configurareToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.configurareToolStripMenuItem.Text = "Configurare";
            this.configurareToolStripMenuItem.Click += new System.EventHandler(this.configurareToolStripMenuItem_Click);
            // 
            // proprietatiToolStripMenuItem
            // 
            this.proprietatiToolStripMenuItem.Name = "proprietatiToolStripMenuItem";
            this.proprietatiToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.proprietatiToolStripMenuItem.Text = "Proprietăți";
            this.proprietatiToolStripMenuItem.Click += new System.EventHandler(this.proprietatiToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(240, 6);
            // 
            // jurnalActivitateToolStripMenuItem
            // 
            this.jurnalActivitateToolStripMenuItem.Name = "jurnalActivitateToolStripMenuItem";
            this.jurnalActivitateToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.jurnalActivitateToolStripMenuItem.Text = "Jurnal Activitate...";
            this.jurnalActivitateToolStripMenuItem.Click += new System.EventHandler(this.jurnalActivitateToolStripMenuItem_Click);
            // 
            // setariAplicatieToolStripMenuItem
            // 
            this.setariAplicatieToolStripMenuItem.Name = "setariAplicatieToolStripMenuItem";
            this.setariAplicatieToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.setariAplicatieToolStripMenuItem.Text = "Setări Aplicație...";
            this.setariAplicatieToolStripMenuItem.Click += new System.EventHandler(this.setariAplicatieToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(240, 6);
            // 
            // iesireToolStripMenuItem
            // 
            this.iesireToolStripMenuItem.Name = "iesireToolStripMenuItem";
            this.iesireToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
            this.iesireToolStripMenuItem.Size = new System.Drawing.Size(243, 22);
            this.iesireToolStripMenuItem.Text = "Ieșire";
            this.iesireToolStripMenuItem.Click += new System.EventHandler(this.iesireToolStripMenuItem_Click);
            // 
            // ajutorToolStripMenuItem
            // 
            this.ajutorToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.despreToolStripMenuItem,
            this.afiseazaAjutorToolStripMenuItem});
            this.ajutorToolStripMenuItem.Name = "ajutorToolStripMenuItem";
            this.ajutorToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
            this.ajutorToolStripMenuItem.Text = "Ajutor";
            // 
            // despreToolStripMenuItem
            // 
            this.despreToolStripMenuItem.Name = "despreToolStripMenuItem";
            this.despreToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.despreToolStripMenuItem.Text = "Despre";
            this.despreToolStripMenuItem.Click += new System.EventHandler(this.despreToolStripMenuItem_Click);
            // 
            // afiseazaAjutorToolStripMenuItem
            // 
            this.afiseazaAjutorToolStripMenuItem.Name = "afiseazaAjutorToolStripMenuItem";
            this.afiseazaAjutorToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.afiseazaAjutorToolStripMenuItem.Text = "Afișează ajutor";
            this.afiseazaAjutorToolStripMenuItem.Click += new System.EventHandler(this.afiseazaAjutorToolStripMenuItem_Click);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.buttonAlegeFolder);
            this.groupBox5.Controls.Add(this.label1);
            this.groupBox5.Controls.Add(this.databaseDirectoryTextBox);
            this.groupBox5.Controls.Add(this.btnValidareParametri);
            this.groupBox5.Controls.Add(this.generateConfigButton);
            this.groupBox5.Location = new System.Drawing.Point(14, 790);
            this.groupBox5.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox5.Size = new System.Drawing.Size(358, 100);
            this.groupBox5.TabIndex = 18;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Salvare fișier";
            // 
            // Autentificare
            // 
            this.Autentificare.Controls.Add(this.pictureBoxPlanificator);
            this.Autentificare.Controls.Add(this.pictureBoxLogare);
            this.Autentificare.Controls.Add(this.btnLogare);
            this.Autentificare.Controls.Add(this.comboBoxFirme);
            this.Autentificare.Controls.Add(this.label26);
            this.Autentificare.Controls.Add(this.comboBoxHost);
            this.Autentificare.Controls.Add(this.lblHost);
            this.Autentificare.Controls.Add(this.tBPort);
            this.Autentificare.Controls.Add(this.lblPort);
            this.Autentificare.Controls.Add(this.tBParola);
            this.Autentificare.Controls.Add(this.tBUtilizator);
            this.Autentificare.Controls.Add(this.lblParola);
            this.Autentificare.Controls.Add(this.lblUtilizator);
            this.Autentificare.Location = new System.Drawing.Point(380, 144);
            this.Autentificare.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Autentificare.Name = "Autentificare";
            this.Autentificare.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Autentificare.Size = new System.Drawing.Size(287, 176);
            this.Autentificare.TabIndex = 19;
            this.Autentificare.TabStop = false;
            this.Autentificare.Text = "Autentificare";
            // 
            // pictureBoxPlanificator
            // 
            this.pictureBoxPlanificator.Location = new System.Drawing.Point(132, 147);
            this.pictureBoxPlanificator.Name = "pictureBoxPlanificator";
            this.pictureBoxPlanificator.Size = new System.Drawing.Size(23, 23);
            this.pictureBoxPlanificator.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxPlanificator.TabIndex = 22;
            this.pictureBoxPlanificator.TabStop = false;
            // 
            // pictureBoxLogare
            // 
            this.pictureBoxLogare.Location = new System.Drawing.Point(161, 147);
            this.pictureBoxLogare.Name = "pictureBoxLogare";
            this.pictureBoxLogare.Size = new System.Drawing.Size(23, 22);
            this.pictureBoxLogare.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxLogare.TabIndex = 13;
            this.pictureBoxLogare.TabStop = false;
            // 
            // btnLogare
            // 
            this.btnLogare.Location = new System.Drawing.Point(185, 147);
            this.btnLogare.Name = "btnLogare";
            this.btnLogare.Size = new System.Drawing.Size(75, 23);
            this.btnLogare.TabIndex = 12;
            this.btnLogare.Text = "Logare";
            this.btnLogare.UseVisualStyleBackColor = true;
            this.btnLogare.Click += new System.EventHandler(this.btnLogare_Click);
            // 
            // comboBoxFirme
            // 
            this.comboBoxFirme.FormattingEnabled = true;
            this.comboBoxFirme.Location = new System.Drawing.Point(75, 122);
            this.comboBoxFirme.Name = "comboBoxFirme";
            this.comboBoxFirme.Size = new System.Drawing.Size(185, 23);
            this.comboBoxFirme.TabIndex = 11;
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(11, 125);
            this.label26.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(37, 15);
            this.label26.TabIndex = 10;
            this.label26.Text = "Firma";
            // 
            // comboBoxHost
            // 
            this.comboBoxHost.FormattingEnabled = true;
            this.comboBoxHost.Location = new System.Drawing.Point(75, 72);
            this.comboBoxHost.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.comboBoxHost.Name = "comboBoxHost";
            this.comboBoxHost.Size = new System.Drawing.Size(185, 23);
            this.comboBoxHost.TabIndex = 15;
            this.comboBoxHost.Text = "localhost";
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Location = new System.Drawing.Point(10, 75);
            this.lblHost.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(32, 15);
            this.lblHost.TabIndex = 14;
            this.lblHost.Text = "Host";
            // 
            // tBPort
            // 
            this.tBPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.tBPort.Items.AddRange(new object[] {
            "5432",
            "5433"});
            this.tBPort.Location = new System.Drawing.Point(75, 98);
            this.tBPort.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.tBPort.Name = "tBPort";
            this.tBPort.Size = new System.Drawing.Size(184, 23);
            this.tBPort.TabIndex = 6;
            this.tBPort.TextChanged += new System.EventHandler(this.tBPort_TextChanged);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(10, 101);
            this.lblPort.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(29, 15);
            this.lblPort.TabIndex = 5;
            this.lblPort.Text = "Port";
            // 
            // tBParola
            // 
            this.tBParola.Location = new System.Drawing.Point(75, 46);
            this.tBParola.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.tBParola.Name = "tBParola";
            this.tBParola.Size = new System.Drawing.Size(185, 23);
            this.tBParola.TabIndex = 3;
            this.tBParola.UseSystemPasswordChar = true;
            // 
            // tBUtilizator
            // 
            this.tBUtilizator.Location = new System.Drawing.Point(75, 18);
            this.tBUtilizator.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.tBUtilizator.Name = "tBUtilizator";
            this.tBUtilizator.Size = new System.Drawing.Size(185, 23);
            this.tBUtilizator.TabIndex = 2;
            // 
            // lblParola
            // 
            this.lblParola.AutoSize = true;
            this.lblParola.Location = new System.Drawing.Point(10, 51);
            this.lblParola.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblParola.Name = "lblParola";
            this.lblParola.Size = new System.Drawing.Size(40, 15);
            this.lblParola.TabIndex = 1;
            this.lblParola.Text = "Parola";
            // 
            // lblUtilizator
            // 
            this.lblUtilizator.AutoSize = true;
            this.lblUtilizator.Location = new System.Drawing.Point(10, 23);
            this.lblUtilizator.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblUtilizator.Name = "lblUtilizator";
            this.lblUtilizator.Size = new System.Drawing.Size(54, 15);
            this.lblUtilizator.TabIndex = 0;
            this.lblUtilizator.Text = "Utilizator";
            // 
            // btnSpatiuUtilizat
            // 
            this.btnSpatiuUtilizat.Location = new System.Drawing.Point(7, 22);
            this.btnSpatiuUtilizat.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnSpatiuUtilizat.Name = "btnSpatiuUtilizat";
            this.btnSpatiuUtilizat.Size = new System.Drawing.Size(135, 25);
            this.btnSpatiuUtilizat.TabIndex = 8;
            this.btnSpatiuUtilizat.Text = "Utilizare spațiu";
            this.btnSpatiuUtilizat.UseVisualStyleBackColor = true;
            this.btnSpatiuUtilizat.Click += new System.EventHandler(this.btnSpatiuUtilizat_Click);
            this.btnSpatiuUtilizat.Leave += new System.EventHandler(this.btnSpatiuUtilizat_Leave);
            // 
            // btnListaActive
            // 
            this.btnListaActive.Location = new System.Drawing.Point(7, 49);
            this.btnListaActive.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnListaActive.Name = "btnListaActive";
            this.btnListaActive.Size = new System.Drawing.Size(135, 25);
            this.btnListaActive.TabIndex = 7;
            this.btnListaActive.Text = "Interogări active lungi";
            this.btnListaActive.UseVisualStyleBackColor = true;
            this.btnListaActive.Click += new System.EventHandler(this.btnListaActive_Click);
            this.btnListaActive.Leave += new System.EventHandler(this.btnListaActive_Leave);
            // 
            // btnListaProcese
            // 
            this.btnListaProcese.Location = new System.Drawing.Point(148, 77);
            this.btnListaProcese.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btnListaProcese.Name = "btnListaProcese";
            this.btnListaProcese.Size = new System.Drawing.Size(135, 25);
            this.btnListaProcese.TabIndex = 4;
            this.btnListaProcese.Text = "Procese de durată";
            this.btnListaProcese.UseVisualStyleBackColor = true;
            this.btnListaProcese.Click += new System.EventHandler(this.btnListaProcese_Click);
            this.btnListaProcese.Leave += new System.EventHandler(this.btnListaProcese_Leave);
            // 
            // btnBackupFull
            // 
            this.btnBackupFull.Location = new System.Drawing.Point(7, 211);
            this.btnBackupFull.Name = "btnBackupFull";
            this.btnBackupFull.Size = new System.Drawing.Size(135, 25);
            this.btnBackupFull.TabIndex = 17;
            this.btnBackupFull.Text = "Backup complet";
            this.btnBackupFull.UseVisualStyleBackColor = true;
            this.btnBackupFull.Click += new System.EventHandler(this.btnBackupFull_Click);
            // 
            // btnRestore
            // 
            this.btnRestore.Location = new System.Drawing.Point(148, 211);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.Size = new System.Drawing.Size(135, 25);
            this.btnRestore.TabIndex = 18;
            this.btnRestore.Text = "Restore";
            this.btnRestore.UseVisualStyleBackColor = true;
            this.btnRestore.Click += new System.EventHandler(this.btnRestore_Click);
            // 
            // Interogari
            // 
            this.Interogari.Controls.Add(this.btnRestore);
            this.Interogari.Controls.Add(this.btnBackupFull);
            this.Interogari.Controls.Add(this.btnAnalizaSQL);
            this.Interogari.Controls.Add(this.btnCompactare);
            this.Interogari.Controls.Add(this.btnAnalizaModificari);
            this.Interogari.Controls.Add(this.btnUltimeleLoguri);
            this.Interogari.Controls.Add(this.btnAnalizaWinmadmin);
            this.Interogari.Controls.Add(this.btnTPCC);
            this.Interogari.Controls.Add(this.btnSpatiuScheme);
            this.Interogari.Controls.Add(this.btnIndexiFragmentati);
            this.Interogari.Controls.Add(this.btnSetari);
            this.Interogari.Controls.Add(this.btnSeqScan);
            this.Interogari.Controls.Add(this.btnComparatie);
            this.Interogari.Controls.Add(this.btnResetarePlanuri);
            this.Interogari.Controls.Add(this.btnTabeleMari);
            this.Interogari.Controls.Add(this.btn1GB);
            this.Interogari.Controls.Add(this.btnSpatiuUtilizat);
            this.Interogari.Controls.Add(this.btnListaProcese);
            this.Interogari.Controls.Add(this.btnListaActive);
            this.Interogari.Enabled = false;
            this.Interogari.Location = new System.Drawing.Point(679, 26);
            this.Interogari.Name = "Interogari";
            this.Interogari.Size = new System.Drawing.Size(293, 297);
            this.Interogari.TabIndex = 20;
            this.Interogari.TabStop = false;
            this.Interogari.Text = "Interogări";
            // 
            // btnAnalizaSQL
            // 
            this.btnAnalizaSQL.Location = new System.Drawing.Point(148, 157);
            this.btnAnalizaSQL.Name = "btnAnalizaSQL";
            this.btnAnalizaSQL.Size = new System.Drawing.Size(135, 25);
            this.btnAnalizaSQL.TabIndex = 19;
            this.btnAnalizaSQL.Text = "Analiză SQL";
            this.btnAnalizaSQL.UseVisualStyleBackColor = true;
            this.btnAnalizaSQL.Click += new System.EventHandler(this.btnAnalizaSQL_Click);
            // 
            // btnCompactare
            // 
            this.btnCompactare.Location = new System.Drawing.Point(149, 21);
            this.btnCompactare.Name = "btnCompactare";
            this.btnCompactare.Size = new System.Drawing.Size(135, 25);
            this.btnCompactare.TabIndex = 22;
            this.btnCompactare.Text = "Compactare";
            this.btnCompactare.UseVisualStyleBackColor = true;
            this.btnCompactare.Click += new System.EventHandler(this.btnCompactare_Click);
            // 
            // btnAnalizaModificari
            // 
            this.btnAnalizaModificari.Location = new System.Drawing.Point(7, 184);
            this.btnAnalizaModificari.Name = "btnAnalizaModificari";
            this.btnAnalizaModificari.Size = new System.Drawing.Size(135, 25);
            this.btnAnalizaModificari.TabIndex = 21;
            this.btnAnalizaModificari.Text = "Durată liste";
            this.btnAnalizaModificari.UseVisualStyleBackColor = true;
            this.btnAnalizaModificari.Click += new System.EventHandler(this.btnAnalizaModificari_Click);
            // 
            // btnUltimeleLoguri
            // 
            this.btnUltimeleLoguri.Location = new System.Drawing.Point(7, 157);
            this.btnUltimeleLoguri.Name = "btnUltimeleLoguri";
            this.btnUltimeleLoguri.Size = new System.Drawing.Size(135, 25);
            this.btnUltimeleLoguri.TabIndex = 16;
            this.btnUltimeleLoguri.Text = "Ultimele log-uri";
            this.btnUltimeleLoguri.UseVisualStyleBackColor = true;
            this.btnUltimeleLoguri.Click += new System.EventHandler(this.btnUltimeleLoguri_Click);
            // 
            // btnAnalizaWinmadmin
            // 
            this.btnAnalizaWinmadmin.Location = new System.Drawing.Point(7, 130);
            this.btnAnalizaWinmadmin.Name = "btnAnalizaWinmadmin";
            this.btnAnalizaWinmadmin.Size = new System.Drawing.Size(135, 25);
            this.btnAnalizaWinmadmin.TabIndex = 15;
            this.btnAnalizaWinmadmin.Text = "Analiză Winmadmin";
            this.btnAnalizaWinmadmin.UseVisualStyleBackColor = true;
            this.btnAnalizaWinmadmin.Click += new System.EventHandler(this.btnAnalizaWinmadmin_Click);
            // 
            // btnTPCC
            // 
            this.btnTPCC.Location = new System.Drawing.Point(148, 130);
            this.btnTPCC.Name = "btnTPCC";
            this.btnTPCC.Size = new System.Drawing.Size(135, 25);
            this.btnTPCC.TabIndex = 14;
            this.btnTPCC.Text = "TPC-C Benchmark";
            this.btnTPCC.UseVisualStyleBackColor = true;
            this.btnTPCC.Click += new System.EventHandler(this.btnTPCC_Click);
            this.btnTPCC.Leave += new System.EventHandler(this.btnTPCC_Leave);
            // 
            // btnSpatiuScheme
            // 
            this.btnSpatiuScheme.Location = new System.Drawing.Point(148, 103);
            this.btnSpatiuScheme.Name = "btnSpatiuScheme";
            this.btnSpatiuScheme.Size = new System.Drawing.Size(135, 25);
            this.btnSpatiuScheme.TabIndex = 13;
            this.btnSpatiuScheme.Text = "Scheme spațiu";
            this.btnSpatiuScheme.UseVisualStyleBackColor = true;
            this.btnSpatiuScheme.Click += new System.EventHandler(this.btnSpatiuScheme_Click);
            this.btnSpatiuScheme.Leave += new System.EventHandler(this.btnSpatiuScheme_Leave);
            // 
            // btnIndexiFragmentati
            // 
            this.btnIndexiFragmentati.Location = new System.Drawing.Point(7, 265);
            this.btnIndexiFragmentati.Name = "btnIndexiFragmentati";
            this.btnIndexiFragmentati.Size = new System.Drawing.Size(135, 25);
            this.btnIndexiFragmentati.TabIndex = 13;
            this.btnIndexiFragmentati.Text = "Indecși fragmentați";
            this.btnIndexiFragmentati.UseVisualStyleBackColor = true;
            this.btnIndexiFragmentati.Click += new System.EventHandler(this.btnIndexiFragmentati_Click);
            // 
            // btnSetari
            // 
            this.btnSetari.Location = new System.Drawing.Point(7, 103);
            this.btnSetari.Name = "btnSetari";
            this.btnSetari.Size = new System.Drawing.Size(135, 25);
            this.btnSetari.TabIndex = 12;
            this.btnSetari.Text = "Setări optimizare";
            this.btnSetari.UseVisualStyleBackColor = true;
            this.btnSetari.Click += new System.EventHandler(this.btnSetari_Click);
            this.btnSetari.Leave += new System.EventHandler(this.btnSetari_Leave);
            // 
            // btnComparatie
            // 
            this.btnComparatie.Location = new System.Drawing.Point(7, 238);
            this.btnComparatie.Name = "btnComparatie";
            this.btnComparatie.Size = new System.Drawing.Size(135, 25);
            this.btnComparatie.TabIndex = 32;
            this.btnComparatie.Text = "Comparație setări";
            this.btnComparatie.UseVisualStyleBackColor = true;
            this.btnComparatie.Click += new System.EventHandler(this.btnComparatie_Click);
            // 
            // btnTabeleMari
            // 
            this.btnTabeleMari.Location = new System.Drawing.Point(7, 76);
            this.btnTabeleMari.Name = "btnTabeleMari";
            this.btnTabeleMari.Size = new System.Drawing.Size(135, 25);
            this.btnTabeleMari.TabIndex = 10;
            this.btnTabeleMari.Text = "Primele 20 tabele";
            this.btnTabeleMari.UseVisualStyleBackColor = true;
            this.btnTabeleMari.Click += new System.EventHandler(this.btnTabeleMari_Click);
            this.btnTabeleMari.Leave += new System.EventHandler(this.btnTabeleMari_Leave);
            // 
            // btn1GB
            // 
            this.btn1GB.Location = new System.Drawing.Point(148, 238);
            this.btn1GB.Name = "btn1GB";
            this.btn1GB.Size = new System.Drawing.Size(135, 25);
            this.btn1GB.TabIndex = 9;
            this.btn1GB.Text = "Tabele > 1GB";
            this.btn1GB.UseVisualStyleBackColor = true;
            this.btn1GB.Click += new System.EventHandler(this.btn1GB_Click);
            this.btn1GB.Leave += new System.EventHandler(this.btn1GB_Leave);
            // 
            // Linkuri
            // 
            this.Linkuri.Controls.Add(this.listBoxLinkuri);
            this.Linkuri.Location = new System.Drawing.Point(679, 327);
            this.Linkuri.Name = "Linkuri";
            this.Linkuri.Size = new System.Drawing.Size(297, 68);
            this.Linkuri.TabIndex = 21;
            this.Linkuri.TabStop = false;
            this.Linkuri.Text = "Linkuri utile";
            // 
            // listBoxLinkuri
            // 
            this.listBoxLinkuri.FormattingEnabled = true;
            this.listBoxLinkuri.ItemHeight = 15;
            this.listBoxLinkuri.Location = new System.Drawing.Point(7, 22);
            this.listBoxLinkuri.Name = "listBoxLinkuri";
            this.listBoxLinkuri.Size = new System.Drawing.Size(284, 44);
            this.listBoxLinkuri.TabIndex = 0;
            // 
            // FormPrincipala
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1309, 896);
            this.Controls.Add(this.Linkuri);
            this.Controls.Add(this.Interogari);
            this.Controls.Add(this.Autentificare);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBoxWorkload);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "FormPrincipala";
            this.Text = "Parametri postgresql";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.maxConnectionsNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.effectiveCacheSizeNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sharedBuffersNumericUpDown)).EndInit();
            this.groupBoxWorkload.ResumeLayout(false);
            this.groupBoxWorkload.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUseriConcurenti)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDisk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SliderCitiri)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SliderEffectiveIOConcurrency)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SliderMaxWalSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SliderMinWalSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SliderTempBuffer)).EndInit();
            this.groupBox4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewProcese)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.Autentificare.ResumeLayout(false);
            this.Autentificare.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlanificator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogare)).EndInit();
            this.Interogari.ResumeLayout(false);
            this.Linkuri.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


    }
}
