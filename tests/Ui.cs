using System.Reflection;
using System.Runtime.ExceptionServices;
using ToolPostgresConf;
using Timer = System.Windows.Forms.Timer;

/// <summary>Drives the program's windows the way a user does, on a thread of their own.</summary>
internal static class Ui
{
    // Mono binds WinForms' synchronization context to the first UI thread, so every window of
    // the tests lives on one thread, as in the program.
    private static readonly System.Collections.Concurrent.BlockingCollection<Action> work = new();
    private static readonly Thread uiThread = StartUiThread();

    private static Thread StartUiThread()
    {
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            foreach (var item in work.GetConsumingEnumerable()) item();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return thread;
    }

    /// <summary>Runs the body on the UI thread; the windows it opened are closed afterwards.</summary>
    internal static void Run(Action body)
    {
        Exception? error = null;
        using var done = new ManualResetEventSlim();
        work.Add(() =>
        {
            try { body(); }
            catch (Exception ex) { error = ex; }
            finally
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
                done.Set();
            }
        });
        done.Wait();
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    /// <summary>The main window as the program starts it, logged in when a password is given.</summary>
    internal static FormPrincipala Start(Dialogs dialogs, string? password = null, string? schema = null)
    {
        // Each test is a fresh start of the program, which begins disconnected.
        Flags.EsteConectat = false;
        var form = new FormPrincipala();
        form.Show();
        Application.DoEvents();
        dialogs.Seen.Clear();
        if (password != null)
        {
            Get<TextBox>(form, "tBParola").Text = password;
            Get<TextBox>(form, "tBUtilizator").Text = Db.User;
            Get<ComboBox>(form, "tBPort").Text = Db.Port.ToString();
            Click(form, "btnLogare");
            if (schema != null) Get<ComboBox>(form, "comboBoxFirme").SelectedItem = schema;
        }
        return form;
    }

    internal static T Get<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

    internal static void Click(Control root, string name)
    {
        Get<Button>(root, name).PerformClick();
        Application.DoEvents();
    }

    internal static void Menu(Form form, string name)
    {
        IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items) =>
            items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(Items(i.DropDownItems)));
        Items(form.Controls.OfType<MenuStrip>().Single().Items).Single(i => i.Name == name).PerformClick();
        Application.DoEvents();
    }

    internal static DataGridView Grid(FormPrincipala form) => Get<DataGridView>(form, "dataGridViewProcese");

    internal static List<string[]> Rows(DataGridView grid) =>
        grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
            .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString() ?? "").ToArray()).ToList();

    /// <summary>A user's click on a grid cell: the grid raises CellClick and, on a button, CellContentClick.</summary>
    internal static void ClickCell(DataGridView grid, int column, int row)
    {
        var args = new DataGridViewCellEventArgs(column, row);
        foreach (var name in new[] { "OnCellClick", "OnCellContentClick" })
            typeof(DataGridView).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(grid, new object[] { args });
        Application.DoEvents();
    }

    internal static void ClickHeader(DataGridView grid, int column)
    {
        var args = new DataGridViewCellMouseEventArgs(column, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(grid, new object[] { args });
        Application.DoEvents();
    }

    internal static int Column(DataGridView grid, string name) => grid.Columns[name].Index;

    internal static int RowWith(DataGridView grid, int column, string value) =>
        grid.Rows.Cast<DataGridViewRow>().First(r => r.Cells[column].Value?.ToString() == value).Index;

    /// <summary>Pumps messages until the condition holds, so async handlers can finish.</summary>
    internal static void WaitUntil(Func<bool> condition, int seconds = 120, Func<string>? shown = null)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) throw new TimeoutException("The window did not reach the expected state: " + shown?.Invoke());
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    internal static object? Field(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.GetValue(target);

    internal static object? Call(object target, string name, params object?[] args) =>
        target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(target, args);
}

/// <summary>
/// Answers each modal dialog the handlers open, in order: a DialogResult closes a message box or
/// window with it, a string is the path a file or folder dialog returns, an Action gets the
/// window and must close it. Unexpected dialogs get OK. Every dialog's caption and text are kept.
/// </summary>
internal sealed class Dialogs : IDisposable
{
    public readonly List<string> Seen = new();
    private readonly Queue<object> answers = new();
    private readonly HashSet<Form> handled = new();
    private readonly Timer timer;

    public Dialogs() => timer = Watch();

    /// <summary>A timer does not fire again while its own Tick runs, so a window driven from an
    /// answer gets a second timer for the dialogs it opens.</summary>
    private Timer Watch()
    {
        var watch = new Timer { Interval = 50 };
        watch.Tick += (s, e) => Answer();
        watch.Start();
        return watch;
    }

    public Dialogs Then(params object[] next)
    {
        foreach (var answer in next) answers.Enqueue(answer);
        return this;
    }

    public string Last => Seen.Count > 0 ? Seen[Seen.Count - 1] : "";

    private void Answer()
    {
        foreach (var form in Application.OpenForms.Cast<Form>().ToList())
        {
            if (!form.Modal || !form.Visible || handled.Contains(form)) continue;
            handled.Add(form);
            string text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form) as string
                          ?? string.Join(" | ", All(form).Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t)));
            Seen.Add(form.Text + ": " + text);
            object answer = answers.Count > 0 ? answers.Dequeue() : DialogResult.OK;
            switch (answer)
            {
                case DialogResult result:
                    form.DialogResult = result;
                    break;
                case string path:
                    FillPath(form, path);
                    break;
                case Action<Form> act:
                    using (Watch()) act(form);
                    break;
            }
            return;
        }
    }

    private static IEnumerable<Control> All(Control root) =>
        root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>Mono's folder dialog: its tree's selected path, then OK. Mono's file dialog: the file
    /// name box, then its Open/Save button.</summary>
    private static void FillPath(Form form, string path)
    {
        var tree = All(form).OfType<TreeView>().FirstOrDefault();
        if (tree != null)
        {
            tree.GetType().GetProperty("SelectedPath")!.SetValue(tree, path);
            All(form).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            return;
        }
        var box = All(form).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
        box.Text = path;
        All(form).OfType<Button>().First(b => b.Text.Contains("Save") || b.Text.Contains("Open")).PerformClick();
    }

    public void Dispose() => timer.Dispose();
}
