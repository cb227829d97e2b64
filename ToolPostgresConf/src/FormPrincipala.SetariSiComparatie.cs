/*
 * Two grid views of PostgreSQL settings run against the server chosen on the form, plus a way to
 * change one setting on that server. btnSetari_Click reads eleven settings from pg_settings and
 * shows each next to fixed values for four memory sizes. btnComparatie_Click works only for a
 * local server. It builds a table with one section per group, comparing current values,
 * postgresql.auto.conf entries and recommendations, and attaches
 * DataGridViewProcese_ComparatieCellClick. That click handler runs ALTER SYSTEM and
 * pg_reload_conf, then can write the same line into postgresql.conf through
 * AdaugaInPostgresqlConf. Both views reset the same grid and the shared fields errorDetailsByRow
 * and showingSpaceUtilization first, so each view starts from an empty grid.
 */
using Npgsql;
using System.Net;

namespace ToolPostgresConf
{
  public partial class FormPrincipala : Form
  {
    /// <summary>
    /// Replaces the grid with seven columns: name, raw setting, unit, and four fixed columns. The
    /// raw setting and unit are shown exactly as pg_settings returns them, with no FormatValue
    /// conversion, so the fixed columns sit next to unconverted numbers.
    /// </summary>
    private void btnSetari_Click(object sender, System.EventArgs e)
    {
      // Rows and columns are both cleared, and the shared state is reset, so nothing from the
      // comparison view or any other view carries over into this one.
      dataGridViewProcese.Rows.Clear();
      dataGridViewProcese.Columns.Clear();
      errorDetailsByRow.Clear();
      showingSpaceUtilization = false;

      // The wait cursor is set before the connection opens, and the finally block always puts it
      // back, even when Open or the query throws.
      Cursor.Current = Cursors.WaitCursor;
      try
      {

        using NpgsqlConnection conn = new NpgsqlConnection(GetConnectionString());

        // Open throws on a wrong host, port, user or password, and control jumps straight to the
        // catch block before any column is created, so the grid stays empty.
        conn.Open();

        // The WHERE list limits the result to the eleven names that also appear in each switch
        // below. A name the server does not know simply returns no row, so it gets no grid line at
        // all.
        NpgsqlCommand cmd = new NpgsqlCommand
        {
          Connection = conn,
          CommandText = @"SELECT
                                  name AS setting_name,
                                  setting AS setting_value,
                                  unit AS setting_unit
                                  FROM pg_settings
                                  WHERE name IN (
                                    'max_connections',
                                    'shared_buffers',
                                    'effective_cache_size',
                                    'work_mem',
                                    'maintenance_work_mem',
                                    'autovacuum_max_workers',
                                    'wal_buffers',
                                    'effective_io_concurrency', 
                                    'random_page_cost',
                                    'seq_page_cost',
                                    'log_min_duration_statement'
                                    )"
        };

        dataGridViewProcese.Rows.Clear();
        Cursor.Current = Cursors.WaitCursor;
        // Ten minutes is far more than this small pg_settings query needs; the comparison view
        // uses 60 seconds for a wider query.
        cmd.CommandTimeout = 600; // în secunde
        // Columns are set up only after the query has run, so a failing query leaves a grid with
        // no columns.
        NpgsqlDataReader dr = cmd.ExecuteReader();

        // Configurare coloane - 4 VALORI DISTINCTE
        dataGridViewProcese.ColumnCount = 7;
        // Columns 3 to 6 get fixed back and fore colours through DefaultCellStyle, so every cell
        // added later in those columns inherits them without per-cell styling.
        dataGridViewProcese.Columns[0].Name = "Parametru";
        dataGridViewProcese.Columns[1].Name = "Valoare";
        dataGridViewProcese.Columns[2].Name = "Unitate";
        dataGridViewProcese.Columns[3].Name = "Val16GB";
        dataGridViewProcese.Columns[3].DefaultCellStyle.BackColor = Color.Lavender;
        dataGridViewProcese.Columns[3].DefaultCellStyle.ForeColor = Color.Purple;
        dataGridViewProcese.Columns[4].Name = "Val32GB";
        dataGridViewProcese.Columns[4].DefaultCellStyle.BackColor = Color.LightBlue;
        dataGridViewProcese.Columns[4].DefaultCellStyle.ForeColor = Color.DarkBlue;
        dataGridViewProcese.Columns[5].Name = "Val64GB";
        dataGridViewProcese.Columns[5].DefaultCellStyle.BackColor = Color.Moccasin;
        dataGridViewProcese.Columns[5].DefaultCellStyle.ForeColor = Color.Chocolate;
        dataGridViewProcese.Columns[6].Name = "Val128GB";
        dataGridViewProcese.Columns[6].DefaultCellStyle.BackColor = Color.LightGreen;
        dataGridViewProcese.Columns[6].DefaultCellStyle.ForeColor = Color.DarkGreen;
        dataGridViewProcese.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        dataGridViewProcese.RowHeadersVisible = false;
        dataGridViewProcese.AllowUserToAddRows = false;
        dataGridViewProcese.AllowUserToDeleteRows = false;
        dataGridViewProcese.ReadOnly = true;

        // For each returned row, the setting name in dr[0] picks one hard-coded string per size
        // column. The default arm gives null only for a name outside the WHERE list, which leaves
        // that cell blank. For example, a row for work_mem yields 32, 64, 128 and 256 across the
        // four columns.
        while (dr.Read())
        {

          // Ajustez valori cf. specialistilor postgresql 

          string val16GB = dr[0].ToString() switch
          {
            "max_connections" => "50",
            "shared_buffers" => "4096",
            "effective_cache_size" => "12288",
            "work_mem" => "32",
            "maintenance_work_mem" => "512",
            "autovacuum_max_workers" => "3",
            "wal_buffers" => "16",
            "effective_io_concurrency" => "0",
            "random_page_cost" => "1.1",
            "seq_page_cost" => "1.0",
            "log_min_duration_statement" => "1500",
            _ => null
          };

          // Same keys as the 16GB switch, with the 32GB column's values. All four switches must
          // list the same names as the query, or the new name's cells come out empty.
          string val32GB = dr[0].ToString() switch
          {
            "max_connections" => "100",
            "shared_buffers" => "8192",
            "effective_cache_size" => "24576",
            "work_mem" => "64",
            "maintenance_work_mem" => "1024",
            "autovacuum_max_workers" => "4",
            "wal_buffers" => "32",
            "effective_io_concurrency" => "0",
            "random_page_cost" => "1.1",
            "seq_page_cost" => "1.0",
            "log_min_duration_statement" => "1000",
            _ => null
          };

          string val64GB = dr[0].ToString() switch
          {
            "max_connections" => "150",
            "shared_buffers" => "16384",
            "effective_cache_size" => "49152",
            "work_mem" => "128",
            "maintenance_work_mem" => "1536",
            "autovacuum_max_workers" => "5",
            "wal_buffers" => "64",
            "effective_io_concurrency" => "0",
            "random_page_cost" => "1.1",
            "seq_page_cost" => "1.0",
            "log_min_duration_statement" => "750",
            _ => null
          };

          string val128GB = dr[0].ToString() switch
          {
            "max_connections" => "200",
            "shared_buffers" => "32768",
            "effective_cache_size" => "98304",
            "work_mem" => "256",
            "maintenance_work_mem" => "2048",
            "autovacuum_max_workers" => "6",
            "wal_buffers" => "64",
            "effective_io_concurrency" => "0",
            "random_page_cost" => "1.1",
            "seq_page_cost" => "1.0",
            "log_min_duration_statement" => "500",
            _ => null
          };

          // Cells are given in column order, 0 to 6. dr[2] can be DBNull for settings with no
          // unit, which shows as an empty cell.
          dataGridViewProcese.Rows.Add(new object[]
          {
                          dr[0],           // parametru
                          dr[1],           // valoare
                          dr[2],           // unit
                          val16GB, // 16GB - poate fi null
                          val32GB, // 32GB - poate fi null
                          val64GB, // 64GB - poate fi null
                          val128GB  // 128GB - poate fi null
          });
        }

        // Close is redundant with the using declaration above, but it ends the session before the
        // catch or finally code runs.
        conn.Close();
      }

      catch (Exception ex)
      {
        // Every failure, not only a failed connection, is reported as a login or port problem,
        // followed by the server's own message.
        MessageBox.Show("Nu m-am putut conectat la baza locala pe portul " + tBPort.Text + ". User si parola posibil sa nu fie corecte!\n" + ex.Message);

      }
      finally
      {
        // Runs on success and on failure, so the cursor never stays busy.
        Cursor.Current = Cursors.Default;
      }
    }

    /// <summary>
    /// The comparison is allowed only when the host resolves to this machine, because the
    /// recommendations depend on local resources. The grid is then rebuilt with one header row per
    /// section, one row per recommended parameter and a legend at the bottom.
    /// </summary>
    private void btnComparatie_Click(object sender, EventArgs e)
    {
      // Verificare: comparația funcționează doar pentru conexiuni locale
      // deoarece parametrii recomandați sunt calculați pe baza resurselor locale (RAM, CPU, disk type)
      string dbHost = ExtrageHost(comboBoxHost.Text).Trim().ToLower();

      // An empty host counts as local, as do the loopback names. The host text is trimmed and
      // lower-cased first, so "LOCALHOST " also matches.
      bool isLocalConnection = dbHost == "localhost"
          || dbHost == "127.0.0.1"
          || dbHost == "::1"
          || dbHost == "";

      // Verifică dacă host-ul este IP-ul local al mașinii
      if (!isLocalConnection)
      {
        // A host name that is not an IP literal, such as "dbserver", makes IPAddress.Parse throw.
        // The empty catch swallows that, isLocalConnection stays false, and the information box
        // below is shown.
        try
        {
          var localIPs = Dns.GetHostAddresses(Dns.GetHostName());
          var targetIP = System.Net.IPAddress.Parse(dbHost);
          isLocalConnection = localIPs.Any(ip => ip.Equals(targetIP));
        }
        catch { }
      }

      // Returning here leaves the current grid untouched, because the clearing steps come after
      // this check.
      if (!isLocalConnection)
      {
        MessageBox.Show(
            "Comparația setărilor funcționează doar pentru conexiuni locale (localhost).\n\n" +
            "Motivul: Parametrii recomandați sunt calculați pe baza resurselor calculatorului LOCAL " +
            "(RAM, CPU, tip disc), care diferă de serverul remote.\n\n" +
            "Pentru a compara setările unui server remote, rulați PGConf direct pe acel server.",
            "Comparație indisponibilă",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);
        return;
      }

      // Clearing happens only after the local check passes, so a refused comparison keeps the
      // previous view visible.
      dataGridViewProcese.Rows.Clear();
      dataGridViewProcese.Columns.Clear();
      errorDetailsByRow.Clear();
      showingSpaceUtilization = false;
      Cursor.Current = Cursors.WaitCursor;

      // Any exception from the three steps below, including one thrown by GetParametriOrdonati,
      // CompareValuesEnhanced or FormatValue, ends up in the single error box, and the grid may be
      // left half-filled.
      try
      {
        using (var conn = new NpgsqlConnection(GetConnectionString()))
        {
          conn.Open();

          // 1. Citește valorile actuale
          var currentSettings = new Dictionary<string, (string value, string unit)>(StringComparer.OrdinalIgnoreCase);
          // Reads every pg_settings row so any recommended parameter can be looked up. The
          // dictionary ignores case, and a repeated name keeps the last value read.
          var cmdSettings = new NpgsqlCommand(
              "SELECT name, setting, unit FROM pg_settings", conn);
          cmdSettings.CommandTimeout = 60;
          using (var drSettings = cmdSettings.ExecuteReader())
          {
            while (drSettings.Read())
            {
              var name = drSettings["name"].ToString() ?? "";
              var value = drSettings["setting"].ToString() ?? "";
              // unit can be DBNull, whose ToString gives an empty string, so settings without a
              // unit end up with "" and fall into FormatValue's no-unit branch.
              var unit = drSettings["unit"]?.ToString() ?? "";
              currentSettings[name] = (value, unit);
            }
          }

          // 2. Citește valorile curente din postgresql.auto.conf
          var currentAutoConf = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
          // Only entries from postgresql.auto.conf that the server actually applied are kept.
          // These are the values written by ALTER SYSTEM, which is what the Apply button below
          // produces.
          var cmdAutoConf = new NpgsqlCommand(
              "SELECT name, setting FROM pg_file_settings WHERE sourcefile LIKE '%postgresql.auto.conf%' AND applied = true", conn);
          cmdAutoConf.CommandTimeout = 60;
          using (var drAutoConf = cmdAutoConf.ExecuteReader())
          {
            while (drAutoConf.Read())
            {
              var name = drAutoConf["name"].ToString() ?? "";
              var value = drAutoConf["setting"].ToString() ?? "";
              currentAutoConf[name] = value;
            }
          }

          // 3. Configurare DataGridView comparație
          dataGridViewProcese.ColumnCount = 7;
          // Column indexes are fixed: the click handler reads column 0 for the name and column 6
          // for the action, and writes its result into column 5.
          dataGridViewProcese.Columns[0].Name = "Parametru";
          dataGridViewProcese.Columns[1].Name = "Valoare actuală";
          dataGridViewProcese.Columns[2].Name = "Valoare recomandată";
          dataGridViewProcese.Columns[3].Name = "AUTO.CONF";
          dataGridViewProcese.Columns[4].Name = "Impact";
          dataGridViewProcese.Columns[5].Name = "Recomandare";
          dataGridViewProcese.Columns[6].Name = "Acțiune";

          dataGridViewProcese.Columns[0].Width = 200;
          dataGridViewProcese.Columns[1].Width = 110;
          dataGridViewProcese.Columns[2].Width = 110;
          dataGridViewProcese.Columns[3].Width = 90;
          dataGridViewProcese.Columns[4].Width = 90;
          dataGridViewProcese.Columns[5].Width = 150;
          dataGridViewProcese.Columns[6].Width = 60;

          dataGridViewProcese.RowHeadersVisible = false;
          dataGridViewProcese.AllowUserToAddRows = false;
          dataGridViewProcese.AllowUserToDeleteRows = false;
          dataGridViewProcese.ReadOnly = false; // Permite click pe celule

          // Remove existing handler to avoid duplicates
          dataGridViewProcese.CellClick -= DataGridViewProcese_ComparatieCellClick;
          // The handler stays attached after this view is replaced. In other grids it acts only on
          // a column-6 cell whose text contains "Aplică", so rows filled by btnSetari are passed
          // over.
          dataGridViewProcese.CellClick += DataGridViewProcese_ComparatieCellClick;

          // 4. Obține recomandări
          List<(string Parametru, string Sectiune, string ValoareRecomandata, string Explicatie)> recomandari = GetParametriOrdonati();
          // A header row is inserted each time Sectiune differs from the previous item. This means
          // GetParametriOrdonati must return items of one section next to each other; otherwise
          // that section's header appears more than once.
          string currentSection = "";

          foreach (var rec in recomandari)
          {
            // Header secțiune
            if (rec.Sectiune != currentSection)
            {
              // Header rows carry no Tag and no action text, so the click handler ignores them.
              int headerRow = dataGridViewProcese.Rows.Add(new object[] { $"═══ {rec.Sectiune} ═══", "", "", "", "", "", "" });
              dataGridViewProcese.Rows[headerRow].DefaultCellStyle.BackColor = Color.LightSteelBlue;
              dataGridViewProcese.Rows[headerRow].DefaultCellStyle.Font = new System.Drawing.Font(dataGridViewProcese.Font, FontStyle.Bold);
              currentSection = rec.Sectiune;
            }

            // "Nu există" marks a parameter that this server's pg_settings does not list. Its raw
            // value is then passed as-is to CompareValuesEnhanced, together with existaCurent set
            // to false.
            string valoareCurenta = "Nu există";
            string unitate = "";
            bool existaCurent = currentSettings.ContainsKey(rec.Parametru);

            if (existaCurent)
            {
              valoareCurenta = currentSettings[rec.Parametru].value;
              unitate = currentSettings[rec.Parametru].unit;
            }

            // Only existing values are made readable. For example, shared_buffers 2048 with unit
            // 8kB shows as "16 MB".
            string valoareCurentaDisplay = existaCurent ? FormatValue(rec.Parametru, valoareCurenta, unitate) : "Nu există";
            // Column 2 shows the fourth tuple element, Explicatie, while the raw
            // ValoareRecomandata is passed to the comparison and stored in the row's Tag.
            string recomandata = rec.Item4;

            // The returned colour string decides both the Impact cell styling and whether an
            // action is offered. Only "verde" and "albastru" get "▶ Aplică".
            var (impact, recomandare, culoare) = CompareValuesEnhanced(
                rec.Parametru, valoareCurenta, rec.ValoareRecomandata, unitate, existaCurent);

            // Buton acțiune
            string actiune = (culoare == "verde" || culoare == "albastru") ? "▶ Aplică" : "";

            // Valoarea din AUTO.CONF
            string autoConfValue = currentAutoConf.ContainsKey(rec.Parametru) ? currentAutoConf[rec.Parametru] : "";
            // The auto.conf value is formatted with the unit from pg_settings, because
            // pg_file_settings gives no unit of its own.
            string autoConfDisplay = string.IsNullOrEmpty(autoConfValue) ? "" : FormatValue(rec.Parametru, autoConfValue, unitate);

            // Rows.Add returns the new row's index, which the styling steps below use.
            int rowIndex = dataGridViewProcese.Rows.Add(
                rec.Parametru,
                valoareCurentaDisplay,
                recomandata,
                autoConfDisplay,
                impact,
                recomandare,
                actiune
            );

            // Store unformatted recommended value in Tag for button action
            dataGridViewProcese.Rows[rowIndex].Tag = rec.ValoareRecomandata;

            // Colorare AUTO.CONF - Fundal roșu + bold dacă există
            if (!string.IsNullOrEmpty(autoConfValue))
            {
              // A highlighted AUTO.CONF cell means ALTER SYSTEM already overrides this parameter;
              // the red legend row explains it.
              dataGridViewProcese.Rows[rowIndex].Cells[3].Style.BackColor = Color.LightCoral;
              dataGridViewProcese.Rows[rowIndex].Cells[3].Style.ForeColor = Color.DarkRed;
              dataGridViewProcese.Rows[rowIndex].Cells[3].Style.Font = new System.Drawing.Font(dataGridViewProcese.Font, FontStyle.Bold);
            }

            // Dacă parametru nu există, colorează cel puțin valoarea curentă cu gri
            if (!existaCurent)
            {
              // Grey marks a parameter the server does not report at all.
              dataGridViewProcese.Rows[rowIndex].Cells[1].Style.BackColor = Color.LightGray;
              dataGridViewProcese.Rows[rowIndex].Cells[1].Style.ForeColor = Color.DarkGray;
            }

            // Colorare bazată pe culoare diferență
            if (culoare == "verde")
            {
              // Green and blue rows also get a bold action cell, matching the only two colours
              // that receive "▶ Aplică". Yellow rows get no action.
              dataGridViewProcese.Rows[rowIndex].Cells[4].Style.BackColor = Color.LightGreen;
              dataGridViewProcese.Rows[rowIndex].Cells[4].Style.ForeColor = Color.DarkGreen;
              dataGridViewProcese.Rows[rowIndex].Cells[6].Style.BackColor = Color.LightGreen;
              dataGridViewProcese.Rows[rowIndex].Cells[6].Style.ForeColor = Color.DarkGreen;
              dataGridViewProcese.Rows[rowIndex].Cells[6].Style.Font = new System.Drawing.Font(dataGridViewProcese.Font, FontStyle.Bold);
            }
            else if (culoare == "galben")
            {
              dataGridViewProcese.Rows[rowIndex].Cells[4].Style.BackColor = Color.LightYellow;
              dataGridViewProcese.Rows[rowIndex].Cells[4].Style.ForeColor = Color.DarkGoldenrod;
            }
            else if (culoare == "albastru")
            {
              dataGridViewProcese.Rows[rowIndex].Cells[4].Style.BackColor = Color.LightBlue;
              dataGridViewProcese.Rows[rowIndex].Cells[4].Style.ForeColor = Color.DarkBlue;
              dataGridViewProcese.Rows[rowIndex].Cells[6].Style.BackColor = Color.LightBlue;
              dataGridViewProcese.Rows[rowIndex].Cells[6].Style.ForeColor = Color.DarkBlue;
              dataGridViewProcese.Rows[rowIndex].Cells[6].Style.Font = new System.Drawing.Font(dataGridViewProcese.Font, FontStyle.Bold);
            }
          }

          // 5. Adaugă legenda
          dataGridViewProcese.Rows.Add(new object[] { "", "", "", "", "", "", "" });
          // The legend's "▶ Click" text does not contain "Aplică" and the row has no Tag, so
          // clicking it does nothing.
          int legendaRow = dataGridViewProcese.Rows.Add(new object[] { "LEGENDĂ:", "Verde", "= Poate îmbunătăți", "", "", "", "▶ Click" });
          dataGridViewProcese.Rows[legendaRow].Cells[1].Style.BackColor = Color.LightGreen;
          dataGridViewProcese.Rows[legendaRow].Cells[1].Style.ForeColor = Color.DarkGreen;

          int legend2Row = dataGridViewProcese.Rows.Add(new object[] { "", "Galben", "= OK / Info", "", "", "", "" });
          dataGridViewProcese.Rows[legend2Row].Cells[1].Style.BackColor = Color.LightYellow;
          dataGridViewProcese.Rows[legend2Row].Cells[1].Style.ForeColor = Color.DarkGoldenrod;

          int legend3Row = dataGridViewProcese.Rows.Add(new object[] { "", "Albastru", "= Parametru nou", "", "", "", "▶ Click" });
          dataGridViewProcese.Rows[legend3Row].Cells[1].Style.BackColor = Color.LightBlue;
          dataGridViewProcese.Rows[legend3Row].Cells[1].Style.ForeColor = Color.DarkBlue;

          int legend4Row = dataGridViewProcese.Rows.Add(new object[] { "", "Roșu", "= ALTER SYSTEM", "activ", "", "", "" });
          dataGridViewProcese.Rows[legend4Row].Cells[1].Style.BackColor = Color.LightCoral;
          dataGridViewProcese.Rows[legend4Row].Cells[1].Style.ForeColor = Color.DarkRed;
          dataGridViewProcese.Rows[legend4Row].Cells[3].Style.BackColor = Color.LightCoral;
          dataGridViewProcese.Rows[legend4Row].Cells[3].Style.ForeColor = Color.DarkRed;
        }
      }
      catch (Exception ex)
      {
        // On failure the grid keeps whatever rows were added before the exception.
        MessageBox.Show("Eroare la comparare setări: " + ex.Message,
            "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }

    /// <summary>
    /// Handler pentru click pe celulă din coloana Acțiune (buton Aplică)
    /// </summary>
    private void DataGridViewProcese_ComparatieCellClick(object sender, DataGridViewCellEventArgs e)
    {
      // Verifică dacă click-ul este pe coloana Acțiune (index 6) și nu e header
      if (e.ColumnIndex != 6 || e.RowIndex < 0)
        return;

      // Column 6 and a non-negative row index are already checked, so this row lookup is in range.
      var row = dataGridViewProcese.Rows[e.RowIndex];
      // Only cells whose text contains "Aplică" continue. Headers, yellow rows, legend rows and
      // rows from other views all stop here.
      var actionValue = row.Cells[6].Value?.ToString() ?? "";

      // Verifică dacă celula conține butonul "▶ Aplică"
      if (!actionValue.Contains("Aplică"))
        return;

      // Obține parametru și valoare
      string paramName = row.Cells[0].Value?.ToString() ?? "";

      // Get unformatted value from Tag (stored earlier)
      string valoareRecomandata = row.Tag?.ToString() ?? "";

      // Both the name and the Tag value must be present. Legend and header rows fail this check
      // even if their action text were changed.
      if (string.IsNullOrEmpty(paramName) || string.IsNullOrEmpty(valoareRecomandata))
        return;

      // Numele parametrului trebuie să fie un identificator valid
      if (!System.Text.RegularExpressions.Regex.IsMatch(paramName, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
        return;

      // Confirmare
      var result = MessageBox.Show(
          $"Doriți să aplicați modificarea?\n\n" +
          $"Parametru: {paramName}\n" +
          $"Valoare nouă: {valoareRecomandata}\n\n" +
          $"Comanda care va fi executată:\n" +
          $"ALTER SYSTEM SET {paramName} = '{valoareRecomandata}';",
          "Confirmare aplicare parametru",
          MessageBoxButtons.YesNo,
          MessageBoxIcon.Question);

      // Anything but Yes stops here without touching the server.
      if (result != DialogResult.Yes)
        return;

      // Execută ALTER SYSTEM
      try
      {
        // A new connection is opened on each click, so the ALTER SYSTEM uses the current contents
        // of the connection fields.
        using (var conn = new NpgsqlConnection(GetConnectionString()))
        {
          conn.Open();

          // Formatează valoarea corect pentru SQL
          string sqlValue = FormatSqlValue(paramName, valoareRecomandata);

          // ALTER SYSTEM
          string alterSql = $"ALTER SYSTEM SET {paramName} = {sqlValue};";
          // The name has passed the identifier regex and the value comes from FormatSqlValue.
          // "on", "off" and numeric text go in unquoted, while any other text is single-quoted
          // with inner quotes doubled. For example, 1.1 stays 1.1 but 64MB becomes '64MB'. ALTER
          // SYSTEM writes to postgresql.auto.conf and does not change the running value until the
          // reload.
          using (var cmd = new NpgsqlCommand(alterSql, conn))
          {
            cmd.ExecuteNonQuery();
          }

          // pg_reload_conf()
          string reloadSql = "SELECT pg_reload_conf();";
          // pg_reload_conf asks the server to reread its configuration. A parameter that needs a
          // restart keeps its old running value despite this call succeeding.
          using (var cmd = new NpgsqlCommand(reloadSql, conn))
          {
            cmd.ExecuteNonQuery();
          }
        }

        // Întreabă dacă utilizatorul vrea să actualizeze postgresql.conf
        var confirm = MessageBox.Show(
            $"✓ Parametrul a fost aplicat cu succes!\n\n" +
            $"ALTER SYSTEM SET {paramName} = {FormatSqlValue(paramName, valoareRecomandata)};\n" +
            $"pg_reload_conf() executat.\n\n" +
            $"NOTĂ: Modificarea este salvată în postgresql.auto.conf\n" +
            $"și va persista după restart.\n\n" +
            $"Doriți să adăugați și în postgresql.conf?\n" +
            $"(Recomandat pentru documentare)",
            "Succes - Modificare postgresql.conf?",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);

        // Only runs after both statements succeed, so postgresql.conf is never edited for a
        // rejected value.
        if (confirm == DialogResult.Yes)
        {
          AdaugaInPostgresqlConf(paramName, valoareRecomandata);
        }

        // Actualizează UI
        row.Cells[5].Value = "✓ Aplicat";
        // The result goes into column 5, Recomandare. The action cell keeps its text, so the same
        // row can be applied again.
        row.Cells[5].Style.BackColor = Color.PaleGreen;
        row.Cells[5].Style.ForeColor = Color.DarkGreen;
      }
      catch (Exception ex)
      {
        // Afișează eroarea detaliată
        string errorDetails = $"Eroare la aplicarea parametrului!\n\n" +
                             $"Parametru: {paramName}\n" +
                             $"Valoare: {valoareRecomandata}\n\n" +
                             $"Eroare PostgreSQL:\n{ex.Message}";

        // Adaugă hints comune pentru erori
        if (ex.Message.Contains("permission denied"))
        {
          // Hints come from matching English substrings of the server message; the first match
          // wins and at most one hint is added.
          errorDetails += "\n\n💡 Cauză probabilă: Utilizatorul nu are drepturi SUPERUSER.";
        }
        else if (ex.Message.Contains("unrecognized configuration parameter"))
        {
          errorDetails += "\n\n💡 Cauză probabilă: Parametrul nu există în această versiune PostgreSQL.";
        }
        else if (ex.Message.Contains("requires restart"))
        {
          errorDetails += "\n\n💡 Cauză probabilă: Parametrul necesită restart PostgreSQL (nu doar reload).";
        }
        else if (ex.Message.Contains("invalid value"))
        {
          errorDetails += "\n\n💡 Cauză probabilă: Valoarea nu este validă pentru acest parametru.";
        }

        // The grid row is left unchanged on failure.
        MessageBox.Show(errorDetails, "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Formatează valoarea pentru SQL (adaugă ghilimele dacă e necesar)
    /// </summary>
    private string FormatSqlValue(string paramName, string value)
    {
      // Valori booleene
      if (value == "on" || value == "off")
        return value; // Fără ghilimele

      // Valori numerice (int sau decimal)
      if (double.TryParse(value.Replace(",", "."), System.Globalization.NumberStyles.Any,
          System.Globalization.CultureInfo.InvariantCulture, out _))
        return value; // Fără ghilimele

      // String - cu ghilimele simple
      return $"'{value.Replace("'", "''")}'";
    }

    /// <summary>
    /// Adaugă sau actualizează parametrul în postgresql.conf
    /// </summary>
    private void AdaugaInPostgresqlConf(string paramName, string valoareRecomandata)
    {
      // Fetches data_directory over a new connection and opens postgresql.conf at that path on
      // this machine. That works because the Apply button exists only in the comparison view,
      // which requires a local server. Any exception is shown in a box and never reaches the
      // caller.
      try
      {
        // Obține calea către postgresql.conf prin SHOW data_directory
        string dataDirectory = "";
        using (var conn = new NpgsqlConnection(GetConnectionString()))
        {
          conn.Open();
          using (var cmd = new NpgsqlCommand("SHOW data_directory;", conn))
          {
            // ExecuteScalar returns null when no value comes back, which becomes an empty string
            // and leads to the warning below.
            dataDirectory = cmd.ExecuteScalar()?.ToString() ?? "";
          }
        }

        if (string.IsNullOrEmpty(dataDirectory))
        {
          MessageBox.Show("Nu s-a putut obține data_directory de la PostgreSQL.",
              "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return;
        }

        // data_directory is the server's own path. Reading it here relies on this process seeing
        // the same file system with enough rights.
        string confPath = System.IO.Path.Combine(dataDirectory, "postgresql.conf");

        if (!System.IO.File.Exists(confPath))
        {
          MessageBox.Show($"Fișierul nu există:\n{confPath}\n\nVerificați permisiunile de acces.",
              "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return;
        }

        // Citește conținutul actual
        string continut = System.IO.File.ReadAllText(confPath);

        // Formatează valoarea corect pentru postgresql.conf
        string sqlValue = FormatSqlValue(paramName, valoareRecomandata);

        // Construiește noua linie pentru postgresql.conf
        string newLine = $"{paramName} = {sqlValue}";

        // Regex pentru a găsi linia existentă (commented sau uncommented)
        var regexLine = new System.Text.RegularExpressions.Regex(
            $@"^[\s#]*{System.Text.RegularExpressions.Regex.Escape(paramName)}\s*=.*$",
            System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        // The pattern matches any line holding the parameter name followed by "=", with optional
        // leading spaces or # marks. Replace rewrites every such line, so a commented "#work_mem =
        // 4MB" becomes the active "work_mem = 64". A file with both a commented and an active line
        // ends up with two identical active lines. After this branch or the next, WriteAllText
        // replaces the whole file with the new text.
        if (regexLine.IsMatch(continut))
        {
          // Parametrul există - ÎNLOCUIEȘTE-L
          continut = regexLine.Replace(continut, newLine);

          // The confirmation is shown before the file is written, so a write failure still
          // produces this box first and then the error box.
          MessageBox.Show(
              $"Parametrul a fost actualizat în postgresql.conf:\n\n{newLine}",
              "Actualizat",
              MessageBoxButtons.OK,
              MessageBoxIcon.Information);
        }
        else
        {
          // Parametrul NU există - ADAUGĂ la sfârșit
          continut += $"\n# Adăugat de PGConf la {System.DateTime.Now:yyyy-MM-dd HH:mm}\n{newLine}\n";

          // A missing parameter is appended after a timestamp comment line, prefixed with a
          // newline so it does not join a last line that has no line break.
          MessageBox.Show(
              $"Parametrul a fost adăugat în postgresql.conf:\n\n{newLine}",
              "Adăugat",
              MessageBoxButtons.OK,
              MessageBoxIcon.Information);
        }

        // Scrie înapoi
        System.IO.File.WriteAllText(confPath, continut);
      }
      catch (Exception ex)
      {
        MessageBox.Show($"Eroare la modificarea postgresql.conf:\n{ex.Message}",
            "Eroare", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Formatează valorile pentru afișare human-readable
    /// Exemplu: 16384 kB → 16 MB, 8192 kB → 8 MB, 1500 ms → 1.5 sec
    /// </summary>
    private string FormatValue(string paramName, string rawValue, string unit)
    {
      // Null or empty input is returned unchanged. Special values are handled first: "-1" is
      // labelled as auto/default before any unit conversion, and "on" or "off" pass through.
      if (string.IsNullOrEmpty(rawValue))
        return rawValue;

      // Special case: -1 means auto/disabled (not converted)
      if (rawValue == "-1")
        return "-1 (auto/default)";

      // Valori non-numerice
      if (rawValue == "on" || rawValue == "off")
        return rawValue;

      // Încearcă parse ca număr
      if (!double.TryParse(rawValue, System.Globalization.NumberStyles.Any,
          System.Globalization.CultureInfo.InvariantCulture, out double numValue))
        return rawValue; // Nu e număr

      // Conversii în funcție de unit
      if (unit == "8kB")
      {
        // 8kB blocks: 2048 blocks = 2048 * 8 kB = 16384 kB = 16 MB
        double kb = numValue * 8; // Convert 8kB blocks to kB first
        // 8kB values are block counts multiplied by 8 to get kB. For example, 524288 blocks gives
        // 4194304 kB, which is 4096 MB and reaches the GB branch.
        double mb = kb / 1024;

        // At or above 1024 MB the result is GB with one decimal: 4096 MB shows as "4.0 GB", while
        // 16 MB shows as "16 MB". Interpolated formats use the current culture, so the decimal
        // mark can be a comma.
        if (mb >= 1024)
          return $"{mb / 1024:F1} GB";
        else
          return $"{mb:F0} MB";
      }
      else if (unit == "kB")
      {
        // kB → MB → GB
        double mb = numValue / 1024;
        // kB values use three ranges: at least 1 GB shows as GB, at least 1 MB shows as whole MB,
        // and anything smaller stays in kB. For example, 512 kB is 0.5 MB, so it prints "512 kB".
        if (mb >= 1024)
        {
          // 2097152 kB is 2048 MB, which prints as "2.0 GB".
          double gb = mb / 1024;
          return $"{gb:F1} GB";
        }
        else if (mb >= 1)
          return $"{mb:F0} MB";
        else
          return $"{numValue} kB"; // Mic, lasă kB
      }
      else if (unit == "MB")
      {
        // MB → GB dacă mare
        if (numValue >= 1024)
        {
          // MB values from 1024 up switch to GB. For example, 2048 MB prints as "2.0 GB".
          double gb = numValue / 1024;
          return $"{gb:F1} GB";
        }
        else
          return $"{numValue:F0} MB";
      }
      else if (unit == "ms")
      {
        // ms → sec dacă mare
        if (numValue >= 1000)
        {
          // Milliseconds from 1000 up become seconds with one decimal: 1500 prints as "1.5 sec",
          // while 500 keeps the raw text, "500 ms".
          double sec = numValue / 1000;
          return $"{sec:F1} sec";
        }
        else
          return $"{rawValue} {unit}";
      }
      else if (!string.IsNullOrEmpty(unit))
      {
        // Altele: append unit
        return $"{rawValue} {unit}";
      }

      // Reached only for numeric values with an empty unit, which are shown exactly as read.
      return rawValue; // Fallback
    }
  }
}
