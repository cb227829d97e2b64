/*
 * Checks the main form without a login: the RAM figures and the ranges derived from them, the OS
 * and RAM choices, the disk speed test, and writing Parametri.txt into a chosen folder. Each test
 * starts the form through Ui.Start with a Dialogs recorder, sets controls directly and reads
 * values back from named controls or from the files written. TempFolder supplies the output
 * folders.
 */
using ToolPostgresConf;
using Xunit;

public class MainWindowTests
{
    /// <summary>A new folder under the home folder, where Mono's folder dialog can select it.</summary>
    internal static string TempFolder()
    {
        // The GUID suffix makes each call create a new, empty folder.
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "pgconf_test_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void Start_fills_ram_ranges_connections_links_and_title()
    {
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs);

            // Total RAM must lie between 512 and 1 << 24 = 16,777,216, and the used figure must
            // equal total minus available exactly.
            long total = long.Parse(Ui.Get<TextBox>(form, "textBoxMemorieRAMTotala").Text);
            long available = long.Parse(Ui.Get<TextBox>(form, "textBoxMemorieRAMDisponibila").Text);
            Assert.InRange(total, 512, 1 << 24);
            Assert.InRange(available, 1, total);
            Assert.Equal(total - available, long.Parse(Ui.Get<TextBox>(form, "textBoxMemorieRAMOcupata").Text));

            var sharedBuffers = Ui.Get<NumericUpDown>(form, "sharedBuffersNumericUpDown");
            Assert.True(sharedBuffers.Minimum > 0 && sharedBuffers.Minimum <= sharedBuffers.Value && sharedBuffers.Value <= sharedBuffers.Maximum);
            Assert.True(sharedBuffers.Maximum < total);
            // The cache size defaults to 75% of total RAM, truncated: a total of 16001 gives
            // (int)(16001 * 0.75) = 12000.
            Assert.Equal((int)(total * 0.75), (int)Ui.Get<NumericUpDown>(form, "effectiveCacheSizeNumericUpDown").Value);

            var maxConnections = Ui.Get<NumericUpDown>(form, "maxConnectionsNumericUpDown");
            Assert.Equal(50, maxConnections.Value);
            // With PgBouncer checked, max connections becomes four per processor clamped to
            // 20..40, plus 10: 2 processors give max(20, 8) = 20, so 30; 16 processors give
            // min(40, 64) = 40, so 50.
            Ui.Get<CheckBox>(form, "chkPgBouncer").Checked = true;
            Assert.Equal(Math.Min(40, Math.Max(20, Environment.ProcessorCount * 4)) + 10, maxConnections.Value);

            Assert.Equal(7, Ui.Get<ListBox>(form, "listBoxLinkuri").Items.Count);
            var now = DateTime.Now;
            // The last version number is the week of the month: days 1–7 give 1, day 8 gives 2 and
            // day 29 gives 5. The middle number adds the month to 12 for each year past 2025.
            Assert.Equal($"Parametri PostgreSQL v0.{(now.Year - 2025) * 12 + now.Month}.{(now.Day - 1) / 7 + 1}", form.Text);
        });
    }

    [Fact]
    public void Ram_and_os_choices_recompute_the_ranges()
    {
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs);
            long total = long.Parse(Ui.Get<TextBox>(form, "textBoxMemorieRAMTotala").Text);
            long available = long.Parse(Ui.Get<TextBox>(form, "textBoxMemorieRAMDisponibila").Text);
            var cache = Ui.Get<NumericUpDown>(form, "effectiveCacheSizeNumericUpDown");

            // Available is checked before total so that checking total is a real change that runs
            // its handler. With total selected the cache range is 50% to 75% of total; switching
            // to available moves the maximum to 75% of available.
            Ui.Get<RadioButton>(form, "rBDisponibilRAM").Checked = true;
            Ui.Get<RadioButton>(form, "rBTotalRAM").Checked = true;
            Assert.Equal((int)(total * 0.5), (int)cache.Minimum);
            Assert.Equal((int)(total * 0.75), (int)cache.Maximum);
            Ui.Get<RadioButton>(form, "rBDisponibilRAM").Checked = true;
            Assert.Equal((int)(available * 0.75), (int)cache.Maximum);

            var io = Ui.Get<TrackBar>(form, "SliderEffectiveIOConcurrency");
            // Linux must enable the I/O concurrency slider at 200, while Windows disables it and
            // sets it to 1.
            Ui.Get<RadioButton>(form, "rBLinux").Checked = true;
            Assert.True(io.Enabled);
            Assert.Equal(200, io.Value);
            Ui.Get<RadioButton>(form, "rBWindows").Checked = true;
            Assert.False(io.Enabled);
            Assert.Equal(1, io.Value);
        });
    }

    [Fact]
    public void Disk_test_measures_the_disk_of_its_test_folder()
    {
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs);
            // Without a login the test expects a not-connected message first, yet the speed, type
            // and size fields must still be filled.
            Ui.Click(form, "btnViteza");

            Assert.Contains("Nu sunteți conectat", dialogs.Seen[0]);
            Assert.EndsWith("/s", Ui.Get<TextBox>(form, "textBoxVitezaScriereDisc").Text);
            Assert.EndsWith("/s", Ui.Get<TextBox>(form, "textBoxVitezaCitireDisc").Text);
            Assert.NotEqual("", Ui.Get<TextBox>(form, "textBoxTipDisc").Text);
            var image = Ui.Get<PictureBox>(form, "pictureBoxDisk").Image;
            Assert.True(image == PGConf.Properties.Resources.SSD || image == PGConf.Properties.Resources.HDD);
            // Of the drives whose name prefixes the temp path, the one with the longest name is
            // the most specific mount point, and its format must appear in the file-system box.
            var drive = DriveInfo.GetDrives().Where(d => Path.GetTempPath().StartsWith(d.Name)).OrderBy(d => d.Name.Length).Last();
            Assert.Equal(drive.DriveFormat, Ui.Get<TextBox>(form, "textBoxSistemFisiere").Text);
            Assert.NotEqual("", Ui.Get<TextBox>(form, "textBoxCapacitateTotala").Text);
            Assert.NotEqual("", Ui.Get<TextBox>(form, "textBoxSpatiuLiber").Text);
            Assert.NotEqual("", Ui.Get<TextBox>(form, "textBoxSpatiuUtilizat").Text);
        });
    }

    [Fact]
    public void Generate_writes_the_parameters_into_the_chosen_folder()
    {
        string folder = TempFolder();
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs);
            dialogs.Then(folder);
            Ui.Click(form, "buttonAlegeFolder");
            // The path handed to the folder dialog must appear in the directory box.
            Assert.Equal(folder, Ui.Get<TextBox>(form, "databaseDirectoryTextBox").Text);

            Ui.Get<RadioButton>(form, "rBLinux").Checked = true;
            Ui.Get<RadioButton>(form, "rBTotalRAM").Checked = true;
            Ui.Get<NumericUpDown>(form, "maxConnectionsNumericUpDown").Value = 120;
            Ui.Get<CheckBox>(form, "checkBoxSynchronousCommit").Checked = false;
            // Clearing the record makes Seen[0] the first message of the generate run, which must
            // be the warning that no disk speed test was run.
            dialogs.Seen.Clear();
            dialogs.Then(DialogResult.No, DialogResult.OK);
            Ui.Click(form, "generateConfigButton");

            Assert.Contains("Testul de viteză disc nu a fost efectuat", dialogs.Seen[0]);
            Assert.Contains("generat cu succes", dialogs.Last);
            string config = File.ReadAllText(Path.Combine(folder, "Parametri.txt"));
            Assert.Contains("max_connections = 120", config);
            // With Linux chosen, the file must set mmap shared memory and fdatasync. Unchecking
            // synchronous commit writes off, and shared_buffers is written in MB from the
            // control's value.
            Assert.Contains("shared_memory_type = mmap", config);
            Assert.Contains("wal_sync_method = fdatasync", config);
            Assert.Contains($"shared_buffers = {Ui.Get<NumericUpDown>(form, "sharedBuffersNumericUpDown").Value}MB", config);
            Assert.Contains("synchronous_commit = off", config);
        });
        Directory.Delete(folder, true);
    }

    [Fact]
    public void Generate_stops_on_an_unreadable_ram_value()
    {
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs);
            Ui.Get<RadioButton>(form, "rBTotalRAM").Checked = true;
            // An empty total-RAM box with total selected must stop generation with the RAM message
            // and leave no Parametri.txt in the folder.
            Ui.Get<TextBox>(form, "textBoxMemorieRAMTotala").Text = "";
            Ui.Get<TextBox>(form, "databaseDirectoryTextBox").Text = TempFolder();
            dialogs.Then(DialogResult.No);
            Ui.Click(form, "generateConfigButton");
            Assert.Contains("Nu s-a putut citi valoarea RAM", dialogs.Last);
            Assert.False(File.Exists(Path.Combine(Ui.Get<TextBox>(form, "databaseDirectoryTextBox").Text, "Parametri.txt")));
        });
    }
}
