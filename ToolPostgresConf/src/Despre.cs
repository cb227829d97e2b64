namespace ToolPostgresConf
{
    /// <summary>
    /// The "Despre" (About) window of the Help menu.
    /// </summary>
    public class Despre : Form
    {
        public Despre()
        {
            Text = "Despre";
            Size = new Size(420, 220);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            var lblTitlu = new Label { Text = "Parametri PostgreSQL", Font = new Font(Font.FontFamily, 12, FontStyle.Bold), Location = new Point(20, 20), AutoSize = true };
            // The explicit line breaks give three lines, which the 60-pixel height is sized to
            // hold.
            var lblDescriere = new Label
            {
                Text = "Configurarea și monitorizarea serverelor PostgreSQL:\ngenerare postgresql.conf, validare, interogări de diagnostic,\ncompactare tabele și indecși.",
                Location = new Point(20, 55),
                Size = new Size(370, 60)
            };
            // Because DialogResult is set, clicking OK closes the dialog when it is shown modally,
            // with no click handler.
            var btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(300, 135), Size = new Size(90, 30) };
            Controls.AddRange(new Control[] { lblTitlu, lblDescriere, btnOK });
            // Enter and Esc both act as OK.
            AcceptButton = btnOK;
            CancelButton = btnOK;
        }
    }
}
