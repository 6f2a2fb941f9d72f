// Stand-in for the embedded Python's windowless interpreter python/pythonw.exe, which this
// machine lacks: it hands its arguments on to Debian's python3 and returns its exit code.
using System.Diagnostics;
using System.Linq;

static class Python
{
    static int Main(string[] argumanlar)
    {
        // Mono splits Arguments as a POSIX shell does, so each argument is single-quoted.
        ProcessStartInfo psi = new ProcessStartInfo("python3",
            string.Join(" ", argumanlar.Select(a => "'" + a.Replace("'", "'\\''") + "'")));
        psi.UseShellExecute = false;
        using (Process surec = Process.Start(psi)) {
            surec.WaitForExit();
            return surec.ExitCode;
        }
    }
}
