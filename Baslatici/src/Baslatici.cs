/*
 * Starts a Python desktop app from the folder that holds this executable. It runs pythonw.exe with
 * the app script, preferring the compiled .pyc and falling back to the .py. If either file is
 * missing, or the process cannot start, it shows an error dialog and returns 1. Otherwise it
 * returns 0 as soon as the process has started, without waiting for it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

// NORVABEX Nesting - Masaustu baslaticisi.
static class Baslatici
{
    const string UygulamaKimligi = "NORVABEX.Nesting.Masaustu.1";

    [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    static extern int SetCurrentProcessExplicitAppUserModelID(string kimlik);

    [STAThread]
    static int Main(string[] argumanlar)
    {
        string kokDizin = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string pythonW = Path.Combine(kokDizin, "python", "pythonw.exe");
        string uygulama = Path.Combine(kokDizin, "app", "masaustu.pyc");

        // The .py is only a fallback, so when both exist the .pyc runs.
        if (!File.Exists(uygulama)) {
            uygulama = Path.Combine(kokDizin, "app", "masaustu.py");
        }

        if (!File.Exists(pythonW) || !File.Exists(uygulama)) {
            Hata("NORVABEX Nesting kurulumu eksik gorunuyor.\n\nBulunamayan dosya:\n"
                 + (File.Exists(pythonW) ? "" : "  " + pythonW + "\n")
                 + (File.Exists(uygulama) ? "" : "  " + uygulama + "\n")
                 + "\nKurulumu tekrar calistirin (KUR.bat).");
            return 1;
        }

        // Any failure here is swallowed so the launch still goes ahead.
        try { SetCurrentProcessExplicitAppUserModelID(UygulamaKimligi); } catch { }

        try {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = pythonW;
            psi.Arguments = "\"" + uygulama + "\"";
            // Each argument is quoted on its own, so arguments with spaces or quotes reach the
            // script unchanged.
            foreach (string s in argumanlar) psi.Arguments += " " + Tirnakla(s);
            psi.WorkingDirectory = kokDizin;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            Process.Start(psi);
        } catch (Exception e) {
            Hata("NORVABEX Nesting baslatilamadi.\n\n" + e.Message + "\n\nGunluk: "
                 + Path.Combine(kokDizin, "veri", "log", "nesting.log"));
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Wraps a value in double quotes for the Windows command line. Backslashes are counted and
    /// written only once the next character is known. Before a quote they are doubled plus one, so
    /// a\"b becomes "a\\\"b". Before anything else they stay as they are. Trailing backslashes are
    /// doubled so the closing quote stays a quote, so C:\d\ becomes "C:\d\\". A null value becomes
    /// "".
    /// </summary>
    static string Tirnakla(string deger)
    {
        StringBuilder sb = new StringBuilder("\"");
        int ters = 0;
        foreach (char ch in deger ?? "") {
            if (ch == '\\') { ters++; continue; }
            sb.Append('\\', ch == '"' ? ters * 2 + 1 : ters);
            ters = 0;
            sb.Append(ch);
        }
        sb.Append('\\', ters * 2).Append('"');
        return sb.ToString();
    }

    static void Hata(string mesaj)
    {
        MessageBox.Show(mesaj, "NORVABEX Nesting", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
