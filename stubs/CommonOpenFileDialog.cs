// Stand-in for Microsoft.WindowsAPICodePack.Dialogs, which no registry here serves: a folder
// picker over WinForms' FolderBrowserDialog, with only the members that
// FormPrincipala.MeniuSiConexiuni.cs uses.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog : IDisposable
    {
        private readonly FolderBrowserDialog dialog = new();

        public string InitialDirectory { get; set; } = "";

        /// <summary>Always a folder picker; the flag is kept for the callers.</summary>
        public bool IsFolderPicker { get; set; }

        public string FileName => dialog.SelectedPath;

        public CommonFileDialogResult ShowDialog()
        {
            dialog.SelectedPath = InitialDirectory;
            return dialog.ShowDialog() == DialogResult.OK ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }

        public void Dispose() => dialog.Dispose();
    }
}
