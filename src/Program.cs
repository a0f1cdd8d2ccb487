/*
 * Runs the WinForms form as a single instance per session: a named mutex stops a second launch,
 * and exceptions escaping the message loop appear in an error box.
 */
using System;
using System.IO.Compression;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Threading;
using System.Security.Cryptography;

namespace RaltaTia {
    static class Program {
        [STAThread]
        static void Main() {
            bool createdNew;
            // The mutex stays alive for the whole using block, so the name stays taken while the
            // form runs.
            using (Mutex mutex = new Mutex(true, @"Local\QuavolioReturnsLauncher", out createdNew)) {
                // A second copy only informs the user and exits.
                if (!createdNew) {
                    MessageBox.Show("O RaltaTia já está aberto.", "RaltaTia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                try {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new QuavolioForm());
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message, "RaltaTia - erro fatal", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
