/*
 * Starts the Windows Forms app and runs FormPrincipala as the main window until it closes.
 */
namespace ToolPostgresConf
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, or the call throws.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormPrincipala());
        }
    }
}
