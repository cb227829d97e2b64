/*
 * Builds a text report that checks the PostgreSQL settings on the form when the validate button is
 * clicked. It goes section by section through RAM, disk, connections, free space, WAL,
 * temp_buffers and the save path, reading the controls directly and appending every finding to one
 * StringBuilder. Two counters, one for errors and one for warnings, decide the closing summary and
 * the dialog icon. The report is shown modally in FormValidareRaport, after which a one-line count
 * is written through AdaugaInJurnal. An exception in any section outside the free-space block
 * stops the report and shows a message box instead, and Dispose releases the designer's components
 * container.
 */
using System.Text;

namespace ToolPostgresConf
{
    public partial class FormPrincipala : Form
    {
        /// <summary>
        /// Validează toți parametrii configurați înainte de a genera fișierul postgresql.conf
        /// </summary>
        private void btnValidareParametri_Click(object sender, EventArgs e)
        {
            // A parse failure anywhere below, such as a non-numeric RAM text box passed to
            // long.Parse, jumps to the outer catch, so either the whole report is shown or none of
            // it is.
            try
            {
                StringBuilder raport = new StringBuilder();
                raport.AppendLine("═══════════════════════════════════════════════════════");
                raport.AppendLine("    RAPORT VALIDARE PARAMETRI POSTGRESQL");
                raport.AppendLine("═══════════════════════════════════════════════════════\n");

                // Errors force the Error icon and the "correct before generating" summary, while
                // warnings only produce the Warning icon.
                int erori = 0;
                int avertismente = 0;

                // 1. VALIDARE MEMORIE RAM
                raport.AppendLine("📊 MEMORIE RAM:");
                // The result is in MB and is the base for every percentage and threshold below; a
                // value of 0 does not throw in the double divisions and only prints Infinity or
                // NaN percentages.
                long ramSelectata = 0;
                if (rBTotalRAM.Checked)
                {
                    ramSelectata = long.Parse(textBoxMemorieRAMTotala.Text);
                    raport.AppendLine($"   ✓ Utilizare: RAM Total ({ramSelectata} MB)");
                }
                else
                {
                    ramSelectata = long.Parse(textBoxMemorieRAMDisponibila.Text);
                    raport.AppendLine($"   ✓ Utilizare: RAM Disponibil ({ramSelectata} MB)");
                }

                // Validare shared_buffers
                int sbValue = (int)sharedBuffersNumericUpDown.Value;
                double sbPercent = ((double)sbValue / ramSelectata) * 100;
                (int minSb, int defSb, int maxSb) sbRange = ComputeSharedBuffersRange(ramSelectata);
                int sbMaxAbsolute = sbRange.maxSb;

                if (sbValue < sbRange.minSb)
                {
                    avertismente++;
                    raport.AppendLine($"   ⚠\uFE0F shared_buffers = {sbValue}MB ({sbPercent:F1}%) - SUB recomandat");
                    raport.AppendLine($"      Recomandat tier: {sbRange.minSb}-{sbMaxAbsolute} MB (default {sbRange.defSb} MB)");
                }
                else if (sbValue > sbMaxAbsolute)
                {
                    erori++;
                    raport.AppendLine($"   ❌ shared_buffers = {sbValue}MB ({sbPercent:F1}%) - PESTE CAP ABSOLUT!");
                    raport.AppendLine($"      Maximum tier-based: {sbMaxAbsolute} MB");
                    // 65536 MB is 64 GB, the point at which the extra note switches from the
                    // general cap message to the regression message.
                    if (sbValue > 65536)
                    {
                        raport.AppendLine("      ATENTIE: >64GB = REGRESIE dovedita pe TPROC-C (EDB benchmark 2024). Clock sweep 3-20s/scan.");
                    }
                    else
                    {
                        raport.AppendLine("      EDB benchmark: peak 48GB, regresie incepe la 64GB. >40% RAM dubleaza cu OS pagecache.");
                    }
                }
                else if (sbValue <= sbRange.defSb)
                {
                    raport.AppendLine($"   ✅ shared_buffers = {sbValue}MB ({sbPercent:F1}%) - In interval recomandat");
                    raport.AppendLine($"      Tier range: {sbRange.minSb}-{sbMaxAbsolute} MB, default {sbRange.defSb} MB");
                }
                else
                {
                    raport.AppendLine($"   ✓ shared_buffers = {sbValue}MB ({sbPercent:F1}%) - Peste default, sub cap");
                    raport.AppendLine($"      Acceptabil pentru working set mare. Monitorizati cache hit ratio (>95%).");
                }

                // Validare effective_cache_size
                int ecsValue = (int)effectiveCacheSizeNumericUpDown.Value;
                double ecsPercent = ((double)ecsValue / ramSelectata) * 100;
                // Only the lower bound is enforced; with 16384 MB RAM anything under 8192 MB
                // warns, and the 75% upper figure appears only in the recommendation text.
                if (ecsValue < ramSelectata * 0.5)
                {
                    avertismente++;
                    raport.AppendLine($"   ⚠\uFE0F effective_cache_size = {ecsValue}MB ({ecsPercent:F1}%)");
                    raport.AppendLine($"      Recomandat: 50-75% din RAM ({ramSelectata * 0.5:F0}-{ramSelectata * 0.75:F0} MB)");
                }
                else
                {
                    raport.AppendLine($"   ✓ effective_cache_size = {ecsValue}MB ({ecsPercent:F1}%) - OK");
                }

                // 2. VALIDARE SISTEM DE OPERARE ȘI DISC
                raport.AppendLine("\n💻 SISTEM DE OPERARE ȘI DISC:");
                string osSelectat = rBWindows.Checked ? "Windows" : "Linux";
                raport.AppendLine($"   ✓ Sistem de operare: {osSelectat}");

                // A completed disk test takes priority; otherwise the typed description is
                // upper-cased and searched for "SSD", "NVME" or "SOLID", so "Samsung nvme" and
                // "Solid State" both count as fast.
                bool discPerformant = discTestat ? discEsteSSD :
                    (textBoxTipDisc.Text.ToUpper().Contains("SSD") ||
                     textBoxTipDisc.Text.ToUpper().Contains("NVME") ||
                     textBoxTipDisc.Text.ToUpper().Contains("SOLID"));

                raport.AppendLine($"   ✓ Tip disc: {textBoxTipDisc.Text}");
                raport.AppendLine($"   ✓ Clasificare: {(discPerformant ? "SSD/NVMe (rapid)" : "HDD (standard)")}");

                // Calculăm valori pentru alte parametri bazate pe tip disc
                int effectiveIoConcurrency;
                // effective_io_concurrency is derived here from the OS and disk class rather than
                // read from a control, and it is reported without affecting either counter.
                if (rBWindows.Checked)
                    effectiveIoConcurrency = 0;
                else
                {
                    effectiveIoConcurrency = discPerformant ? 200 : 4;
                }
                raport.AppendLine($"   ✓ effective_io_concurrency: {effectiveIoConcurrency}{(rBWindows.Checked ? " (PG 14-17; pe PG 18+ se poate seta > 0)" : "")}");

                // random_page_cost is likewise only derived and printed, with 1.1 for fast disks
                // and 4.0 otherwise.
                double randomPageCost = discPerformant ? 1.1 : 4.0;
                if (discPerformant)
                {
                    raport.AppendLine($"   ✓ random_page_cost: {randomPageCost} (optim pentru SSD - acces rapid aleatoriu)");
                }
                else
                {
                    raport.AppendLine($"   ✓ random_page_cost: {randomPageCost} (optim pentru HDD - default PostgreSQL)");
                }

                // 3. VALIDARE CONEXIUNI ȘI QUERY PARAMETERS
                raport.AppendLine("\n🔌 CONEXIUNI:");
                int maxConn = (int)maxConnectionsNumericUpDown.Value;
                // Both bounds only add warnings, and values from 20 to 500 inclusive pass
                // silently.
                if (maxConn < 20)
                {
                    avertismente++;
                    raport.AppendLine($"   ⚠\uFE0F max_connections = {maxConn} (poate fi insuficient)");
                }
                else if (maxConn > 500)
                {
                    avertismente++;
                    raport.AppendLine($"   ⚠\uFE0F max_connections = {maxConn} (foarte mare, verificați necesitatea)");
                    raport.AppendLine($"      Fiecare conexiune consumă ~10MB RAM");
                }
                else
                {
                    raport.AppendLine($"   ✓ max_connections = {maxConn} - OK");
                }

                // Validare work_mem (calculat)
                int workMemCalc = (int)((ramSelectata - sbValue) / (maxConn * 3));
                // Below 4 MB counts as an error and above 2047 MB only as a warning, because
                // larger values are reported as capped rather than rejected.
                if (workMemCalc < 4)
                {
                    erori++;
                    raport.AppendLine($"   ❌ work_mem calculat = {workMemCalc}MB (PREA MIC!)");
                    raport.AppendLine($"      Reduceți max_connections sau măriți RAM disponibil");
                }
                else if (workMemCalc > 2047)
                {
                    raport.AppendLine($"   ⚠\uFE0F work_mem calculat = {workMemCalc}MB (va fi limitat la 2047MB)");
                    avertismente++;
                }
                else
                {
                    raport.AppendLine($"   ✓ work_mem calculat = {workMemCalc}MB - OK");
                }

                // 4. VALIDARE SPAȚIU DISC
                raport.AppendLine("\n💾 SPAȚIU DISC:");
                // The whole disk-space section, including the free-space check, is skipped when
                // the capacity text is empty, even if the free-space box holds text.
                if (!string.IsNullOrEmpty(textBoxCapacitateTotala.Text))
                {
                    raport.AppendLine($"   ✓ Capacitate totală: {textBoxCapacitateTotala.Text}");
                    raport.AppendLine($"   ✓ Spațiu liber: {textBoxSpatiuLiber.Text}");
                    raport.AppendLine($"   ✓ Spațiu utilizat: {textBoxSpatiuUtilizat.Text}");

                    // Verificare spațiu liber minim (recomandare 50GB+ pentru DB mici)
                    try
                    {
                        // The text is FormatDiskSize's, e.g. "75.26 GB" in the current culture,
                        // and is turned into GB.
                        var parti = textBoxSpatiuLiber.Text.Split(' ');
                        // The number is multiplied by a unit factor, so "1.5 TB" becomes 1536,
                        // "512 MB" becomes 0.5 and an unknown unit gives 0, which then falls into
                        // the critical branch. Text without a space leaves no second part, and the
                        // resulting index exception is absorbed by the catch below.
                        double spatiuLiber = Math.Round(double.Parse(parti[0], System.Globalization.CultureInfo.CurrentCulture) * parti[1] switch { "TB" => 1024, "GB" => 1, "MB" => 1.0 / 1024, _ => 0 }, 2);
                        // Under 10 GB is an error, 10 to under 50 GB is a warning, and 50 GB or
                        // more adds no line.
                        if (spatiuLiber < 10)
                        {
                            erori++;
                            raport.AppendLine($"   ❌ ATENȚIE: Spațiu liber CRITIC ({spatiuLiber} GB)!");
                            raport.AppendLine($"      PostgreSQL necesită spațiu pentru WAL, temp files și creștere bază");
                        }
                        else if (spatiuLiber < 50)
                        {
                            avertismente++;
                            raport.AppendLine($"   ⚠\uFE0F Spațiu liber redus ({spatiuLiber} GB)");
                        }
                    }
                    catch
                    {
                        // Nu blochează validarea dacă parsing-ul eșuează
                    }
                }

                // 5. VALIDARE WAL (Write-Ahead Log)
                raport.AppendLine("\n📝 WRITE-AHEAD LOG (WAL):");
                int maxWal = SliderMaxWalSize.Value;
                int minWal = SliderMinWalSize.Value;
                // Only the ordering of the two sliders is checked, so equal values pass.
                if (minWal > maxWal)
                {
                    erori++;
                    raport.AppendLine($"   ❌ min_wal_size ({minWal}MB) > max_wal_size ({maxWal}MB)!");
                }
                else
                {
                    raport.AppendLine($"   ✓ min_wal_size = {minWal}MB");
                    raport.AppendLine($"   ✓ max_wal_size = {maxWal}MB");
                }

                // 6. VALIDARE TEMP_BUFFERS
                int tempBuff = SliderTempBuffer.Value;
                int maxConex = (int)maxConnectionsNumericUpDown.Value;

                // temp_buffers se alocă PER CONEXIUNE, nu total!
                long impactTotalTempBuffers = (long)tempBuff * maxConex;
                double percentRAM = ((double)impactTotalTempBuffers / ramSelectata) * 100;

                raport.AppendLine($"   Valoare curentă: temp_buffers = {tempBuff}MB");
                // The branches below form an else-if chain, so the first match wins: a value under
                // 8 MB only warns about being too small, even if its total impact would exceed 10%
                // of RAM.
                raport.AppendLine($"   Impact total: {tempBuff}MB × {maxConex} conexiuni = {impactTotalTempBuffers}MB ({percentRAM:F1}% din RAM)");

                // Validare bazată pe impact total
                if (tempBuff < 8)
                {
                    avertismente++;
                    raport.AppendLine($"   ⚠\uFE0F PREA MIC: Minim recomandat 8MB pentru operații temporare eficiente");
                }
                else if (impactTotalTempBuffers > ramSelectata * 0.10)
                {
                    // Impact total > 10% RAM = PERICOL!
                    erori++;
                    raport.AppendLine($"   ❌ PERICOL: Impactul total ({impactTotalTempBuffers}MB) depășește 10% din RAM!");
                    raport.AppendLine($"      temp_buffers se multiplică cu numărul de conexiuni active");
                    // The suggested per-connection ceiling is 10% of RAM divided by the connection
                    // count, truncated; for example, 32768 × 0.10 / 200 = 16.38, which prints as
                    // 16 MB.
                    raport.AppendLine($"      Maxim recomandat: {(long)(ramSelectata * 0.10 / maxConex)}MB per conexiune");
                    raport.AppendLine($"      SAU reduceți max_connections pentru a permite temp_buffers mai mare");
                }
                else if (impactTotalTempBuffers > ramSelectata * 0.05)
                {
                    // Impact total 5-10% RAM = ATENȚIE
                    avertismente++;
                    raport.AppendLine($"   ⚠\uFE0F ATENȚIE: Impactul total ({impactTotalTempBuffers}MB) este ridicat ({percentRAM:F1}% din RAM)");
                    raport.AppendLine($"      Recomandat: <= 5% din RAM pentru temp_buffers total");
                    // The suggestion uses the same formula at 5%; with the same inputs, 8.19
                    // prints as 8 MB.
                    raport.AppendLine($"      Sugestie: {(long)(ramSelectata * 0.05 / maxConex)}MB per conexiune");
                }
                else if (tempBuff > 32 && maxConex > 50)
                {
                    // Per-connection OK dar foarte multe conexiuni
                    avertismente++;
                    // This branch is reached only when the total is already within 5% of RAM, so
                    // it flags a high per-connection value rather than a high total.
                    raport.AppendLine($"   ⚠\uFE0F Pentru {maxConex} conexiuni, recomandat <= 32MB");
                    raport.AppendLine($"      Valori mari se multiplică rapid cu multe conexiuni active");
                }
                else if (tempBuff < 16 && maxConex < 50)
                {
                    // VALOARE BUNĂ: <16MB cu <50 conexiuni = OK!
                    raport.AppendLine($"   ✓ temp_buffers = {tempBuff}MB - ACCEPTABIL");
                    // This branch is reached for 8 to 15 MB with fewer than 50 connections and
                    // counts as neither a warning nor an error.
                    raport.AppendLine($"      Pentru {maxConex} conexiuni, puteți crește la 16-24MB pentru mai multă performanță");
                }
                else
                {
                    // This branch catches every remaining case, for example 24 MB with 100
                    // connections when the total stays at or under 5%, and also 33 MB or more with
                    // exactly 50 connections.
                    raport.AppendLine($"   ✅ temp_buffers = {tempBuff}MB - OPTIM pentru {maxConex} conexiuni!");
                }

                // 7. VALIDARE CALE SALVARE
                raport.AppendLine("\n📁 FIȘIER CONFIGURARE:");
                // An empty path and a path that does not exist are both counted as errors;
                // Directory.Exists also returns false for a directory the process cannot access.
                if (string.IsNullOrEmpty(databaseDirectoryTextBox.Text))
                {
                    erori++;
                    raport.AppendLine($"   ❌ Nu este specificată calea pentru salvare!");
                }
                else if (!System.IO.Directory.Exists(databaseDirectoryTextBox.Text))
                {
                    erori++;
                    raport.AppendLine($"   ❌ Directorul nu există: {databaseDirectoryTextBox.Text}");
                }
                else
                {
                    raport.AppendLine($"   ✓ Cale salvare: {databaseDirectoryTextBox.Text}");
                }

                // RAPORT FINAL
                raport.AppendLine("\n═══════════════════════════════════════════════════════");
                raport.AppendLine("    REZUMAT VALIDARE");
                raport.AppendLine("═══════════════════════════════════════════════════════");

                // The positive message appears only when both counters are zero, and the error and
                // warning blocks can appear together.
                if (erori == 0 && avertismente == 0)
                {
                    raport.AppendLine("\n✅ EXCELENT! Toți parametrii sunt configurați corect.");
                    raport.AppendLine("   Puteți genera fișierul de configurare cu încredere.");
                }
                else
                {
                    if (erori > 0)
                    {
                        raport.AppendLine($"\n❌ ERORI CRITICE: {erori}");
                        raport.AppendLine($"   Corectați erorile înainte de a genera configurația!");
                    }
                    if (avertismente > 0)
                    {
                        raport.AppendLine($"\n⚠\uFE0F AVERTISMENTE: {avertismente}");
                        raport.AppendLine($"   Verificați recomandările pentru optimizare.");
                    }
                }

                raport.AppendLine("\n═══════════════════════════════════════════════════════");

                // The icon reflects the worst category found, with any error taking precedence
                // over warnings.
                MessageBoxIcon icon = erori > 0 ? MessageBoxIcon.Error :
                                      avertismente > 0 ? MessageBoxIcon.Warning :
                                      MessageBoxIcon.Information;

                // The using block disposes the dialog once ShowDialog returns, so the report stays
                // modal to this form until it is closed.
                using (FormValidareRaport rap = new FormValidareRaport(raport.ToString(), icon))
                {
                    rap.ShowDialog(this);
                }

                // The log entry is written only after the dialog closes and only when validation
                // reached this point without an exception.
                AdaugaInJurnal($"Validare parametri: {erori} erori, {avertismente} avertismente");
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and no counts are logged in this case.
                MessageBox.Show($"Eroare la validarea parametrilor:\n{ex.Message}",
                    "Eroare Validare", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void tBPort_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The components container holds the designer-created components and is released only on
        /// explicit disposal, before the base class disposes the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
