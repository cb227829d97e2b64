/*
 * Exercises the main form's login, generation with server checks, configuration save and load,
 * grid export, information menus, launching outside programs and the exit prompt against the local
 * server. Each test opens the form through Ui.Start with a Dialogs recorder and queues the answers
 * its dialogs need. It then triggers a button or menu item and checks the recorded messages, the
 * control states or the files written. Tests that need a firm call Seed.Firm first, and temporary
 * files get GUID names and are deleted afterwards.
 */
using ToolPostgresConf;
using Xunit;

public class LoginAndMenuTests
{
    [Fact]
    public void Login_lists_the_firms_or_shows_why_it_failed()
    {
        Seed.Firm();
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            // A wrong password must leave the failure message, the unchecked icon and a disabled
            // Interogari group; correcting the password and logging in again must flip all three
            // and list the seeded firm.
            var form = Ui.Start(dialogs, password: "not-the-password");
            Assert.Contains("Conectare eșuată", dialogs.Last);
            Assert.Same(PGConf.Properties.Resources.uncheck, Ui.Get<PictureBox>(form, "pictureBoxLogare").Image);
            Assert.False(Ui.Get<GroupBox>(form, "Interogari").Enabled);

            Ui.Get<TextBox>(form, "tBParola").Text = Db.Password;
            Ui.Click(form, "btnLogare");
            Assert.Same(PGConf.Properties.Resources.check, Ui.Get<PictureBox>(form, "pictureBoxLogare").Image);
            Assert.Contains(Seed.Firma, Ui.Get<ComboBox>(form, "comboBoxFirme").Items.Cast<string>());
            // The group is expected to be enabled because Seed.Firm gave the firm an npart table.
            Assert.True(Ui.Get<GroupBox>(form, "Interogari").Enabled);
        });
    }

    [Fact]
    public void A_password_with_separators_logs_in_and_queries()
    {
        // The role's password contains a semicolon and an equals sign, the separators of a
        // connection string, so the login must keep them intact; dropping the role first lets
        // reruns recreate it.
        Db.Exec("DROP ROLE IF EXISTS pgconf_punct; CREATE ROLE pgconf_punct LOGIN PASSWORD 'a;b=c'");
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs);
            Ui.Get<TextBox>(form, "tBUtilizator").Text = "pgconf_punct";
            Ui.Get<TextBox>(form, "tBParola").Text = "a;b=c";
            Ui.Get<ComboBox>(form, "tBPort").Text = Db.Port.ToString();
            Ui.Click(form, "btnLogare");
            Assert.Same(PGConf.Properties.Resources.check, Ui.Get<PictureBox>(form, "pictureBoxLogare").Image);
            // Listing settings after login shows that the same credentials also serve later
            // queries, not just the login check.
            Ui.Click(form, "btnSetari");
            Assert.Contains(Ui.Rows(Ui.Grid(form)), r => r[0] == "max_connections");
        });
    }

    [Fact]
    public void Generate_when_logged_in_validates_against_the_server()
    {
        Seed.Firm();
        // TempFolder places the output under the home folder; the folder is removed recursively
        // after the run.
        string folder = MainWindowTests.TempFolder();
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs, Db.Password, Seed.Firma);
            Ui.Get<TextBox>(form, "databaseDirectoryTextBox").Text = folder;
            dialogs.Then(DialogResult.No, DialogResult.Yes, DialogResult.OK);
            Ui.Click(form, "generateConfigButton");

            // The report must list shared_buffers and contain neither NECUNOSCUT nor Sub minimum,
            // which are the markers the test rules out.
            Assert.Contains("Verificare completă", dialogs.Last);
            Assert.True(File.Exists(Path.Combine(folder, "Parametri.txt")));
            string report = File.ReadAllText(Path.Combine(folder, "ValidareParametri.txt"));
            Assert.Contains("shared_buffers", report);
            Assert.DoesNotContain("NECUNOSCUT", report);
            Assert.DoesNotContain("Sub minimum", report);
        });
        Directory.Delete(folder, true);
    }

    [Fact]
    public void Validation_report_opens_in_its_window()
    {
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs);
            // FormatDiskSize is reached through Ui.Call. 100L << 30 and 5L << 30 are 100 and 5 GiB
            // in bytes, and the report must flag the 5 GB of free space as critical.
            Ui.Get<TextBox>(form, "textBoxCapacitateTotala").Text = (string)Ui.Call(form, "FormatDiskSize", 100L << 30)!;
            Ui.Get<TextBox>(form, "textBoxSpatiuLiber").Text = (string)Ui.Call(form, "FormatDiskSize", 5L << 30)!;
            string report = "";
            // The queued Action receives the report window, copies its first TextBox into report
            // for the assertions below and closes the window.
            dialogs.Then(new Action<Form>(window =>
            {
                report = window.Controls.OfType<TextBox>().First().Text;
                window.Close();
            }));
            Ui.Click(form, "btnValidareParametri");
            Assert.Contains("RAPORT VALIDARE PARAMETRI POSTGRESQL", report);
            Assert.Contains("Spațiu liber CRITIC (5 GB)", report);
            Assert.StartsWith("Raport Validare", dialogs.Last);
        });
    }

    [Fact]
    public void Saved_configuration_loads_back()
    {
        Seed.Firm();
        string file = Path.Combine(Path.GetTempPath(), $"cfg_{Guid.NewGuid():N}.pgconf");
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs, Db.Password, Seed.Firma);
            dialogs.Then(file, DialogResult.OK);
            // Saving must write a Firma= line for the current firm. The user and port are then
            // changed so that loading the same file visibly restores the saved values.
            Ui.Menu(form, "salvareConfiguratieToolStripMenuItem");
            Assert.Contains($"Firma={Seed.Firma}", File.ReadAllText(file));

            Ui.Get<TextBox>(form, "tBUtilizator").Text = "altcineva";
            Ui.Get<ComboBox>(form, "tBPort").Text = "6543";
            dialogs.Then(file, DialogResult.OK);
            Ui.Menu(form, "incarcareConfiguratieToolStripMenuItem");
            Assert.Equal(Db.User, Ui.Get<TextBox>(form, "tBUtilizator").Text);
            Assert.Equal(Db.Port.ToString(), Ui.Get<ComboBox>(form, "tBPort").Text);
            Assert.Contains("încărcată cu succes", dialogs.Last);
        });
        File.Delete(file);
    }

    [Fact]
    public void Export_writes_the_grid_as_csv()
    {
        Seed.Firm();
        string file = Path.Combine(Path.GetTempPath(), $"export_{Guid.NewGuid():N}.csv");
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs, Db.Password, Seed.Firma);
            Ui.Click(form, "btnTabeleMari");
            var rows = Ui.Rows(Ui.Grid(form));
            dialogs.Then(file, DialogResult.OK);
            Ui.Menu(form, "exportRezultateToolStripMenuItem");

            var lines = File.ReadAllLines(file);
            // The CSV must hold one header line plus one line per grid row, and its first data
            // line must equal the first row's cells joined with semicolons.
            Assert.Equal(rows.Count + 1, lines.Length);
            Assert.Equal(string.Join(";", rows[0]), lines[1]);
        });
        File.Delete(file);
    }

    [Fact]
    public void Information_menus_show_history_properties_settings_about_and_help()
    {
        Seed.Firm();
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs, Db.Password, Seed.Firma);
            string version = Db.Scalar<string>("SHOW server_version");
            // Clearing the record after login means each of the six menu items below must add
            // exactly one dialog.
            dialogs.Seen.Clear();

            Ui.Menu(form, "istoricConexiuniToolStripMenuItem");
            // The connection history must mention this session's port and user.
            Assert.Contains($"Port: {Db.Port} | User: {Db.User}", dialogs.Last);
            Ui.Menu(form, "proprietatiToolStripMenuItem");
            Assert.Contains($"Versiune PostgreSQL: {version}", dialogs.Last);
            Ui.Menu(form, "configurareToolStripMenuItem");
            Assert.StartsWith("Configurare Aplicatie", dialogs.Last);
            Ui.Menu(form, "setariAplicatieToolStripMenuItem");
            Assert.StartsWith("Setari Aplicatie", dialogs.Last);
            Ui.Menu(form, "despreToolStripMenuItem");
            Assert.StartsWith("Despre", dialogs.Last);
            Ui.Menu(form, "afiseazaAjutorToolStripMenuItem");
            Assert.StartsWith("Ajutor", dialogs.Last);
            Assert.Equal(6, dialogs.Seen.Count);
        });
    }

    [Fact]
    public void Journal_and_links_hand_over_to_other_programs()
    {
        // A stand-in notepad.exe on PATH records what the program hands it.
        string bin = Path.Combine(Path.GetTempPath(), "fakebin_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(bin);
        string launched = Path.Combine(bin, "launched");
        // The script writes its arguments to the launched file and is made executable with chmod.
        // The PATH entry is joined with ':', a Unix-style separator. The finally block restores
        // PATH and deletes the folder.
        File.WriteAllText(Path.Combine(bin, "notepad.exe"), $"#!/bin/sh\necho \"$@\" > '{launched}'\n");
        System.Diagnostics.Process.Start("chmod", $"+x {bin}/notepad.exe")!.WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH")!;
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            Ui.Run(() =>
            {
                using var dialogs = new Dialogs();
                var form = Ui.Start(dialogs, password: "not-the-password");
                Ui.Menu(form, "jurnalActivitateToolStripMenuItem");
                // The launch is waited on until the file appears, and the argument passed must end
                // with the journal log's file name.
                Ui.WaitUntil(() => File.Exists(launched), 20);
                Assert.EndsWith("jurnal_activitate.log", File.ReadAllText(launched).Trim());

                var links = Ui.Get<ListBox>(form, "listBoxLinkuri");
                links.SelectedIndex = 0;
                // The double-click handler is called directly with the first link selected, and
                // the test expects the browser-failure message.
                Ui.Call(form, "LbLinks_DoubleClick", links, EventArgs.Empty);
                Assert.Contains("Nu am putut deschide browserul", dialogs.Last);
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(bin, true);
        }
    }

    [Fact]
    public void Exit_asks_first_and_closes_on_yes()
    {
        Ui.Run(() =>
        {
            using var dialogs = new Dialogs();
            var form = Ui.Start(dialogs);
            // No must leave the form visible. After Yes, the form may disappear only after the
            // click returns, hence the wait.
            dialogs.Then(DialogResult.No);
            Ui.Menu(form, "iesireToolStripMenuItem");
            Assert.True(form.Visible);
            dialogs.Then(DialogResult.Yes);
            Ui.Menu(form, "iesireToolStripMenuItem");
            Ui.WaitUntil(() => !form.Visible, 10);
            Assert.Contains("Sigur doriți", dialogs.Last);
        });
    }
}
