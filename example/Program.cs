/*
 * Builds a 900 by 700 form with a docked Tern under a one-item menu, then runs it. Checking the
 * menu item turns the Tern's print preview on, and unchecking it turns preview off.
 */
using System;
using System.Windows.Forms;
using CalvoTia.TE;

namespace TernExample
{
    /// Puts a Tern on a form and loads the RTF file named on the command line.
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Form form = new Form();
            form.Text = "TE Edit Control";
            form.Width = 900;
            form.Height = 700;

            Tern tern = new Tern();
            tern.Dock = DockStyle.Fill;
            form.Controls.Add(tern);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem preview = new ToolStripMenuItem("Print Preview");
            preview.CheckOnClick = true;
            preview.CheckedChanged += (sender, ev) => tern.TerPrintPreview(preview.Checked);
            menu.Items.Add(preview);
            form.Controls.Add(menu);
            form.MainMenuStrip = menu;

            // The file named by the first argument goes in only on the form's Load event, once the
            // Tern is already on the form.
            if (args.Length > 0)
                form.Load += (sender, ev) => tern.TerInsertRtfFile(args[0], -1, -1, false);

            Application.Run(form);
        }
    }
}
