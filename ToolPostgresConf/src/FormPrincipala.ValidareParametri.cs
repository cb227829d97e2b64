/*
 * Checks a PostgreSQL configuration file against a live server and helps pick a server time zone.
 * ValidateParametri reads each name = value line and looks the name up in pg_settings over one
 * open connection. It tests the value either with a rolled-back set_config or against the server's
 * limits and enum values, and collects one status row per setting. Memory settings are kept in MB
 * by ParseToMB for a worst-case RAM estimate, and the report is shown in a message box and written
 * beside the config file. StripComentariiPastreazaGrupare and DetecteazaTimezonePostgreSQL prepare
 * display text and an IANA zone name.
 */
using System.Globalization;
using System.Text;
using Npgsql;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        #region Validare parametri

        /// <summary>
        /// Strip comentarii dar PASTREAZA liniile goale de separator
        /// pentru a diferenția grupurile de parametri între ele.
        /// Folosit pentru afișare GUI.
        /// </summary>
        private static string StripComentariiPastreazaGrupare(string continut)
        {
            var sb = new StringBuilder(continut.Length);
            // Tracks whether the last character written was a separator newline, so runs of
            // comment and blank lines collapse into one. It starts false, so a leading comment
            // still emits one newline.
            bool ultimaLinieEraGol = false;

            // Example: "a=1\n# x\n\nb=2" gives "a=1\n" (flag false), then "\n" for the comment
            // (flag true), then nothing for the blank line, then "b=2\n". The result is
            // "a=1\n\nb=2\n".
            foreach (var linia in continut.Split('\n'))
            {
                var trimmed = linia.TrimEnd('\r');
                var trimmedStart = trimmed.TrimStart();

                // Linie care începe cu # sau // → skip comentariu
                if (trimmedStart.StartsWith("#") || trimmedStart.StartsWith("//"))
                {
                    // Pastrează doar separatoarele (max 1 consecutiv)
                    if (!ultimaLinieEraGol)
                    {
                        sb.Append('\n');
                        ultimaLinieEraGol = true;
                    }
                    continue;
                }

                // Strip inline comment
                int comIdx = trimmed.IndexOf('#');
                // A '#' at index 0 cannot reach here, because indented comment lines were already
                // skipped above. Only text after a later '#' is cut. A trailing "//" is not
                // stripped.
                if (comIdx > 0) trimmed = trimmed.Substring(0, comIdx).TrimEnd();

                bool esteGol = string.IsNullOrWhiteSpace(trimmed);
                if (esteGol)
                {
                    // Linie goală = separator grup → pastrează dacă ultima NU era goală
                    if (!ultimaLinieEraGol)
                    {
                        sb.Append('\n');
                        ultimaLinieEraGol = true;
                    }
                }
                else
                {
                    // Every kept setting line ends with '\n', so the output always ends with a
                    // newline when it is not empty.
                    sb.Append(trimmed).Append('\n');
                    ultimaLinieEraGol = false;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// configFilePath is read line by line. totalMemoryMB and maxConnections feed only the
        /// final memory estimate. Each setting adds one tuple to rezultate, and the erori and
        /// avertismente counters decide the summary text, title and icon. Any exception outside the
        /// per-setting try, such as a failed file read or connection, ends in a single error box.
        /// </summary>
        private void ValidateParametri(string configFilePath, long totalMemoryMB, int maxConnections)
        {
            try
            {
                var linii = File.ReadAllLines(configFilePath);
                var connStr = GetConnectionString();
                var rezultate = new List<(string Param, string Valoare, string Status, string Mesaj)>();
                int erori = 0, avertismente = 0;

                // These totals stay 0 unless the matching setting appears in the file and passes
                // the pg_settings lookup. A missing setting therefore contributes nothing to the
                // estimate.
                double sharedBuffersMB = 0, workMemMB = 0, maintMemMB = 0, tempBufMB = 0, walBufMB = 0, autovacMemMB = 0;
                double hashMultiplier = 2.0;
                // Default worker count used when the file has no autovacuum_max_workers. It is a
                // quarter of the logical processors, clamped to 2..6. Examples: 4 cores give 1,
                // raised to 2. 16 cores give 4. 32 cores give 8, lowered to 6.
                int autovacWorkers = Math.Min(6, Math.Max(2, Environment.ProcessorCount / 4));

                // One connection serves every lookup below, so each command must finish, and its
                // reader must close, before the next one starts.
                using var conn = new NpgsqlConnection(connStr);
                conn.Open();

                bool hasPgStatStatements = false;
                try
                {
                    using var checkCmd = new NpgsqlCommand("SELECT 1 FROM pg_available_extensions WHERE name = 'pg_stat_statements'", conn);
                    // ExecuteScalar returns null when no row matches, so the flag is true only if
                    // the extension is listed as available. A failed query leaves it false.
                    hasPgStatStatements = checkCmd.ExecuteScalar() != null;
                }
                catch { }

                int pgMajor = 14;
                try
                {
                    using var versionCmd = new NpgsqlCommand("SHOW server_version_num", conn);
                    // server_version_num is an integer such as 160002, and dividing by 10000 gives
                    // 16. On any failure pgMajor stays 14. It is used only in the
                    // unknown-parameter message.
                    pgMajor = int.Parse(versionCmd.ExecuteScalar()?.ToString() ?? "140000") / 10000;
                }
                catch { }

                foreach (var linie in linii)
                {
                    var trimmed = linie.Trim();
                    // Blank lines and lines starting with # or // are skipped. A line without '='
                    // or with '=' first is skipped at the next check.
                    if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith("#") || trimmed.StartsWith("//")) continue;

                    int eqIdx = trimmed.IndexOf('=');
                    if (eqIdx <= 0) continue;
                    var param = trimmed.Substring(0, eqIdx).Trim();
                    var valueRaw = trimmed.Substring(eqIdx + 1).Trim();

                    int cIdx = valueRaw.IndexOf('#');
                    // cIdx > 0 keeps a value whose first character is '#'. Any later '#' starts an
                    // inline comment.
                    if (cIdx > 0) valueRaw = valueRaw.Substring(0, cIdx).Trim();
                    // Quotes are removed only from the value sent to the server and parsed.
                    // valueRaw keeps them for the report.
                    var value = valueRaw.Trim('\'', '"');

                    // Read before the pg_settings lookup, so the multiplier reaches the estimate
                    // even if the later check for this line fails.
                    if (param == "hash_mem_multiplier" && double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var hm)) hashMultiplier = hm;
                    if (param == "shared_preload_libraries")
                    {
                        // If the file preloads pg_stat_statements but the server lacks it, the
                        // line is an error and skips the pg_settings check. If the extension is
                        // available, the line is OK whatever it lists. Otherwise the line falls
                        // through to the normal check.
                        if (value.Contains("pg_stat_statements") && !hasPgStatStatements)
                        {
                            rezultate.Add((param, valueRaw, "EROARE", "CRITIC: pg_stat_statements NU este instalat pe acest server! PostgreSQL NU va porni cu acest parametru. Instalați extensia: CREATE EXTENSION pg_stat_statements; sau eliminați din shared_preload_libraries."));
                            erori++;
                            continue;
                        }
                        if (hasPgStatStatements)
                        {
                            rezultate.Add((param, valueRaw, "OK", "pg_stat_statements este disponibil"));
                            continue;
                        }
                    }

                    try
                    {
                        // A parameterised query. The name goes in as @p, never spliced into the
                        // SQL.
                        using var settingCmd = new NpgsqlCommand("SELECT name, setting, unit, min_val, max_val, vartype, context, enumvals FROM pg_settings WHERE name = @p", conn);
                        settingCmd.Parameters.AddWithValue("p", param);
                        using var reader = settingCmd.ExecuteReader();
                        if (!reader.Read())
                        {
                            // No row means the server does not know the name. Extension-prefixed
                            // names get a softer status because they exist only once the library
                            // is loaded. Any other name counts as an error.
                            if (param.StartsWith("pg_stat_statements."))
                            {
                                if (!hasPgStatStatements)
                                    rezultate.Add((param, valueRaw, "AVERTISMENT", "Parametru disponibil doar cu pg_stat_statements încărcat"));
                                else
                                    rezultate.Add((param, valueRaw, "OK", "Extensie disponibilă"));
                            }
                            else
                            {
                                rezultate.Add((param, valueRaw, "EROARE", $"Parametru NECUNOSCUT în PostgreSQL {pgMajor}! Va cauza eroare la pornire."));
                                erori++;
                            }
                            continue;
                        }

                        var vartype = reader["vartype"]?.ToString() ?? "";
                        var unit = reader["unit"]?.ToString() ?? "";
                        var context = reader["context"]?.ToString() ?? "";
                        var minVal = reader["min_val"]?.ToString() ?? "";
                        var maxVal = reader["max_val"]?.ToString() ?? "";
                        var actualSetting = reader["setting"]?.ToString() ?? "";
                        // Npgsql returns the enumvals text array as string[]. A database null
                        // fails the cast and becomes an empty array, which disables the enum check
                        // below.
                        var enumVals = reader["enumvals"] as string[] ?? [];
                        // The reader must close before set_config runs on the same connection.
                        reader.Close();

                        // Settings a session may change are validated by the server itself.
                        // set_config with is_local true applies only inside the transaction, and
                        // the rollback discards it, so the session keeps its own value.
                        if (context == "user" || context == "superuser")
                        {
                            try
                            {
                                using var transaction = conn.BeginTransaction();
                                using var cmd = new NpgsqlCommand("SELECT set_config(@name, @value, true)", conn) { Transaction = transaction };
                                cmd.Parameters.AddWithValue("name", param);
                                cmd.Parameters.AddWithValue("value", value);
                                cmd.ExecuteNonQuery();
                                transaction.Rollback();
                                rezultate.Add((param, valueRaw, "OK", $"Validat prin SET LOCAL (context: {context}, actual: {actualSetting}{unit})"));
                            }
                            catch (Exception ex)
                            {
                                var msg = ex.Message;
                                // Detected from the server's message text. A value that needs
                                // superuser rights is reported as a warning rather than an error.
                                if (msg.Contains("must be superuser"))
                                {
                                    rezultate.Add((param, valueRaw, "AVERTISMENT", $"Necesită superuser. Valoare pare validă. (actual: {actualSetting}{unit})"));
                                    avertismente++;
                                }
                                else
                                {
                                    rezultate.Add((param, valueRaw, "EROARE", $"SET LOCAL a eșuat: {msg}"));
                                    erori++;
                                }
                            }
                        }
                        else if (context == "postmaster" || context == "sighup" || context == "internal" || context == "backend")
                        {
                            // These contexts cannot be set in a session, so the value is checked
                            // locally. Numbers are compared with min_val and max_val after
                            // conversion to the setting's unit. Enums are checked by a
                            // case-insensitive membership test. Bool and string settings, and
                            // numbers ParseMemoryValue cannot read, stay valid.
                            bool valid = true;
                            string msg = "";

                            if (vartype == "integer" || vartype == "real")
                            {
                                // Example: shared_buffers has unit 8kB, and "4GB" converts to
                                // 4194304 kB, then 524288 pages. That figure is compared with the
                                // limits reported in pages.
                                if (ParseMemoryValue(value, unit, out var parsed))
                                {
                                    if (!string.IsNullOrEmpty(minVal) && parsed < double.Parse(minVal, CultureInfo.InvariantCulture))
                                    { valid = false; msg = $"Sub minimum! Valoare={parsed}, Min={minVal}"; }
                                    else if (!string.IsNullOrEmpty(maxVal) && parsed > double.Parse(maxVal, CultureInfo.InvariantCulture))
                                    { valid = false; msg = $"Peste maximum! Valoare={parsed}, Max={maxVal}"; }
                                }
                            }
                            else if (vartype == "enum" && enumVals.Length > 0 && !enumVals.Contains(value, StringComparer.OrdinalIgnoreCase))
                            { valid = false; msg = $"Valoare invalidă! Permise: {string.Join(", ", enumVals)}"; }

                            var ctxDesc = context switch { "postmaster" => "Postmaster (restart necesar)", "sighup" => "Sighup (reload necesar — SELECT pg_reload_conf())", "internal" => "Internal (read-only, compile-time)", "backend" => "Backend (setat la conexiune)", _ => context };

                            if (valid)
                                rezultate.Add((param, valueRaw, "OK", $"{ctxDesc}. Limite: [{minVal}..{maxVal}] {unit}. Actual: {actualSetting}{unit}"));
                            else
                            { rezultate.Add((param, valueRaw, "EROARE", msg)); erori++; }
                        }
                        else
                        {
                            // Any other context is reported as OK without checking the value.
                            rezultate.Add((param, valueRaw, "OK", $"Context: {context}, actual: {actualSetting}{unit}"));
                        }

                        // Computed for every setting that got past the lookup. Only the cases in
                        // the switch keep it, and a later duplicate line overwrites an earlier
                        // one.
                        var valMB = ParseToMB(value, unit);
                        // autovacuum_max_workers replaces the processor-based default with the
                        // file's value.
                        switch (param) { case "shared_buffers": sharedBuffersMB = valMB; break; case "work_mem": workMemMB = valMB; break; case "maintenance_work_mem": maintMemMB = valMB; break; case "temp_buffers": tempBufMB = valMB; break; case "wal_buffers": walBufMB = valMB; break; case "autovacuum_work_mem": autovacMemMB = valMB; break; case "autovacuum_max_workers": int.TryParse(value, out autovacWorkers); break; }
                    }
                    catch (Exception ex)
                    {
                        rezultate.Add((param, valueRaw, "EROARE", $"Excepție: {ex.Message}"));
                        erori++;
                    }
                }

                // OOM Check: per-backend worst case includes hash_mem_multiplier
                // Realistic: 1 hash operation (sort/join/etc) active per connection at any time
                double backendHashMB = workMemMB * Math.Max(1.0, hashMultiplier);
                // Example: shared_buffers 4096, work_mem 64 × 2 × 100 connections = 12800,
                // maintenance 512 × 4 workers = 2048, temp 8 × 100 / 4 = 200, wal 16. That totals
                // 19160 MB, about 58% of 32768 MB, which is OK. Over 85% gives a warning, and
                // above the RAM total gives an error.
                double estimated = sharedBuffersMB + backendHashMB * maxConnections + maintMemMB * autovacWorkers + (autovacMemMB > 0 ? autovacMemMB * autovacWorkers : 0) + tempBufMB * maxConnections / 4.0 + walBufMB;
                // With totalMemoryMB of 0 or less the percentage is 0, but any positive estimate
                // still exceeds it and is reported as an error.
                double pct = totalMemoryMB > 0 ? (estimated / totalMemoryMB) * 100 : 0;
                string oomStatus, oomMsg;
                if (estimated > totalMemoryMB) { oomStatus = "EROARE"; oomMsg = $"PERICOL OOM! Memorie estimată: {estimated:N0} MB > RAM totală: {totalMemoryMB:N0} MB ({pct:F0}%)"; erori++; }
                else if (pct > 85) { oomStatus = "AVERTISMENT"; oomMsg = $"Memorie estimată: {estimated:N0} MB din {totalMemoryMB:N0} MB ({pct:F0}% din RAM) — risc OOM sub sarcină"; avertismente++; }
                else { oomStatus = "OK"; oomMsg = $"Memorie estimată: {estimated:N0} MB din {totalMemoryMB:N0} MB ({pct:F0}% din RAM)"; }

                // Inserted first so the total heads the log. It is also counted in
                // rezultate.Count, so the "analysed" figure is one more than the number of
                // settings.
                rezultate.Insert(0, ("=== TOTAL MEMORIE ===", $"{estimated:N0} MB", oomStatus, $"{oomMsg}\n  Worst-case: 1 hash op activ per conexiune, 25% conn cu temp tables.\n  shared_buffers={sharedBuffersMB:N0}MB + work_mem={workMemMB:N0}MB×hash_mult={hashMultiplier}×{maxConnections}conn + maintenance={maintMemMB:N0}MB×{autovacWorkers}workers + temp={tempBufMB:N0}MB×{maxConnections}conn÷4 + wal={walBufMB:N0}MB"));
                conn.Close();

                string sumar = $"Verificare completă: {rezultate.Count} parametri analizați\n\n";
                if (erori > 0) sumar += $"ERORI: {erori} — PostgreSQL poate să NU pornească!\n";
                if (avertismente > 0) sumar += $"Avertismente: {avertismente}\n";
                if (erori == 0 && avertismente == 0) sumar += "Toți parametrii sunt VALIZI — sigur de aplicat.\n";
                sumar += "\n─────────────────────────────────────────\n\n";

                // The summary lists errors first, then warnings. OK rows appear only as a count.
                foreach (var r in rezultate.Where(r => r.Status == "EROARE")) sumar += $"[EROARE] {r.Param} = {r.Valoare}\n  → {r.Mesaj}\n\n";
                foreach (var r in rezultate.Where(r => r.Status == "AVERTISMENT")) sumar += $"[AVERTISMENT] {r.Param} = {r.Valoare}\n  → {r.Mesaj}\n\n";
                int oke = rezultate.Count(r => r.Status == "OK");
                sumar += $"\n{oke} parametri validați cu succes.";

                // The log is written next to the config file. When there is no directory part,
                // Path.Combine with "" leaves just the file name, relative to the working
                // directory.
                var logPath = Path.Combine(Path.GetDirectoryName(configFilePath) ?? "", "ValidareParametri.txt");
                try
                {
                    // The Server line shows the first connection-string segment starting with
                    // "Host", or nothing if none does. A failure writing the log is ignored and
                    // the message box still appears.
                    var logContent = $"PGConf — Validare Parametri PostgreSQL\n" +
                        $"Data: {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n" +
                        $"Server: {GetConnectionString().Split(';').FirstOrDefault(s => s.TrimStart().StartsWith("Host"))}\n\n";
                    foreach (var r in rezultate)
                        logContent += $"[{r.Status}] {r.Param} = {r.Valoare}\n  {r.Mesaj}\n\n";
                    File.WriteAllText(logPath, logContent);
                }
                catch { }

                // The icon is Error when there are errors, Warning when there are only warnings,
                // and Information otherwise.
                MessageBox.Show(sumar, erori > 0 ? "Verificare Parametri — ERORI GĂSITE!" : "Verificare Parametri — OK", MessageBoxButtons.OK, erori > 0 ? MessageBoxIcon.Error : avertismente > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            }
            catch (Exception ex) { MessageBox.Show($"Eroare la validarea parametrilor:\n\n{ex.Message}", "Eroare Validare", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
        #endregion

        #region Manual Add/Edit
        /// <summary>
        /// Detectează timezone-ul serverului PostgreSQL în format IANA (Europe/Bucharest etc.)
        /// Folosește TimeZoneInfo.Local.
        /// </summary>

        private string DetecteazaTimezonePostgreSQL()
        {
            // On Windows this is a Windows zone id such as "GTB Standard Time". On other systems
            // it is usually already an IANA name.
            var timezoneWindows = TimeZoneInfo.Local.Id;

            string timezoneIANA;
            try
            {
                // An id with a slash is already an IANA name (Mono, Linux). A Windows id goes
                // through the name-based mapping, also when anything throws.
                if (timezoneWindows.Contains("/"))
                    timezoneIANA = timezoneWindows;
                else
                    timezoneIANA = MapareManualTimezone(timezoneWindows);
            }
            catch
            {
                // The fallback runs the same name mapping, so the outcome matches the Windows-id
                // path.
                timezoneIANA = MapareManualTimezone(timezoneWindows);
            }

            // Dacă e Europa dar NU e România → cere confirmare
            if (timezoneIANA.StartsWith("Europe/") && timezoneIANA != "Europe/Bucharest")
                timezoneIANA = CereTimezoneEuropean(timezoneIANA);

            return timezoneIANA;
        }

        /// <summary>
        /// Matches substrings in order and stops at the first hit. Example: "W. Europe Standard
        /// Time" gives Europe/Berlin, and "GMT Standard Time" gives UTC. An id with no match is
        /// returned unchanged.
        /// </summary>
        private string MapareManualTimezone(string osTimeZone)
        {
            if (osTimeZone.Contains("GTB")) return "Europe/Bucharest";
            if (osTimeZone.Contains("Romance")) return "Europe/Paris";
            if (osTimeZone.Contains("FLE")) return "Europe/Vilnius";
            if (osTimeZone.Contains("E. Europe")) return "Europe/Chisinau";
            if (osTimeZone.Contains("Central Europe")) return "Europe/Berlin";
            if (osTimeZone.Contains("W. Europe")) return "Europe/Berlin";
            if (osTimeZone.Contains("GMT") || osTimeZone.Contains("UTC")) return "UTC";
            return osTimeZone;
        }

        /// <summary>
        /// Dialog cu timezone-urile din Europa — utilizatorul alege ce e corect pentru serverul PostgreSQL.
        /// </summary>
        private string CereTimezoneEuropean(string detectat)
        {
            // A modal dialog owned by this form. The using disposes it once ShowDialog returns.
            using var form = new Form { Text = "Timezone server PostgreSQL", Size = new Size(460, 220), StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false };
            var lbl = new Label { Text = $"Serverul nu este in Romania (detectat: {detectat}).\nAlegeti timezone-ul corect pentru serverul PostgreSQL:", Location = new Point(15, 15), Size = new Size(420, 45), AutoSize = false };
            var cb = new ComboBox { Location = new Point(15, 70), Size = new Size(410, 25), DropDownStyle = ComboBoxStyle.DropDownList };
            cb.Items.AddRange(TimezoneEuropene);
            // Preselects the detected zone if it is in TimezoneEuropene. Otherwise the first entry
            // is selected.
            var idx = Array.IndexOf(TimezoneEuropene, detectat); cb.SelectedIndex = idx >= 0 ? idx : 0;
            var btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(240, 120), Size = new Size(90, 30) };
            var btnCancel = new Button { Text = "Anuleaza", DialogResult = DialogResult.Cancel, Location = new Point(340, 120), Size = new Size(90, 30) };
            form.Controls.AddRange(new Control[] { lbl, cb, btnOK, btnCancel });
            form.AcceptButton = btnOK; form.CancelButton = btnCancel;
            // OK with a selection returns the chosen entry. Cancel or closing the dialog returns
            // the detected zone.
            return (form.ShowDialog(this) == DialogResult.OK && cb.SelectedItem != null) ? cb.SelectedItem.ToString()! : detectat;
        }

        /// <summary>
        /// Converts a setting value to the setting's own unit so it can be compared with
        /// pg_settings limits. It returns false only for an empty value or a number that cannot be
        /// parsed.
        /// </summary>
        private bool ParseMemoryValue(string value, string pgUnit, out double result)
        {
            result = 0;
            if (string.IsNullOrEmpty(value)) return false;

            string numStr = "";
            string unitSuffix = "";
            foreach (var c in value)
            {
                // Digits, '.' and '-' form the number, and letters form the suffix. Every other
                // character, such as a space, is dropped, so "64 MB" reads as 64 and MB.
                if (char.IsDigit(c) || c == '.' || c == '-') numStr += c;
                else if (char.IsLetter(c)) unitSuffix += c;
            }
            if (!double.TryParse(numStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var num)) return false;

            double valueInKb = num;
            switch (unitSuffix.ToUpper())
            {
                case "KB": valueInKb = num; break;
                case "MB": valueInKb = num * 1024; break;
                case "GB": valueInKb = num * 1024 * 1024; break;
                case "TB": valueInKb = num * 1024 * 1024 * 1024; break;
                // A time suffix is turned into milliseconds, then into the setting's time unit.
                case "MS": case "S": case "MIN": case "H": case "D":
                    // Example: "5min" gives 300000 ms. For a setting in seconds that is divided by
                    // 1000, giving 300.
                    var ms = num * unitSuffix.ToUpper() switch { "MS" => 1, "S" => 1000, "MIN" => 60000, "H" => 3600000, _ => 86400000 };
                    result = ms / (pgUnit switch { "ms" => 1, "min" => 60000, _ => 1000 });
                    return true;
                default:
                    // With no recognised suffix the number is taken as already in the setting's
                    // unit. For kB, MB and 8kB it goes through kB and back unchanged, and any
                    // other unit returns it directly.
                    if (pgUnit == "kB") valueInKb = num;
                    else if (pgUnit == "MB") valueInKb = num * 1024;
                    else if (pgUnit == "8kB") valueInKb = num * 8;
                    else if (pgUnit == "s" || pgUnit == "ms" || pgUnit == "min") { result = num; return true; }
                    else { result = num; return true; }
                    break;
            }

            // kB values are converted into the target unit. Example: 8192 kB gives 8 MB or 1024
            // pages of 8kB.
            switch (pgUnit)
            {
                case "kB": result = valueInKb; break;
                case "MB": result = valueInKb / 1024; break;
                case "8kB": result = valueInKb / 8; break;
                // A size suffix on a setting whose unit is not kB, MB or 8kB keeps the bare
                // number.
                default: result = num; break;
            }
            return true;
        }

        /// <summary>
        /// Converts to MB for the memory estimate. A value without a suffix is in the setting's
        /// unit (8kB pages, kB or MB), and "512kB" gives 0.5. Returns 0 on an empty or unparseable
        /// value.
        /// </summary>
        private double ParseToMB(string value, string pgUnit)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            string numStr = "", unit = "";
            foreach (var c in value)
            {
                if (char.IsDigit(c) || c == '.' || c == '-') numStr += c;
                else if (char.IsLetter(c)) unit += c;
            }
            if (!double.TryParse(numStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var num)) return 0;
            // Example: "4GB" gives 4096. A bare "16384" with unit 8kB gives 16384 / 128 = 128 MB.
            // A bare number with no known unit is taken as MB.
            return unit.ToUpper() switch { "KB" => num / 1024, "MB" => num, "GB" => num * 1024, "TB" => num * 1024 * 1024, _ => pgUnit switch { "8kB" => num / 128, "kB" => num / 1024, _ => num } };
        }
        #endregion
    }
}
