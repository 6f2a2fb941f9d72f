/*
 * Runs the built launcher to check three things: the app gets its arguments unchanged; a launcher
 * with no install beside it names both missing files and returns 1; Tirnakla quotes arguments for
 * a Windows command line.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

public class BaslaticiTestleri
{
    [Fact]
    public void ProgramKlasorundenUygulamayiArgumanlariylaBaslatir()
    {
        string program = Path.Combine(Yardimci.Kok, "Baslatici", "bin", "program");
        string gunluk = Path.Combine(program, "veri", "log", "nesting.log");
        File.Delete(gunluk);

        // The four arguments are a backslash-escaped quote, a trailing backslash doubled before
        // its closing quote, a space and an empty string, and each must reach the app whole.
        using (Process surec = Process.Start(Path.Combine(program, "NORVABEX Nesting.exe"), "\"a\\\"b\" \"c\\\\\" \"d e\" \"\""))
        {
            surec.WaitForExit();
            Assert.Equal(0, surec.ExitCode);
        }
        Assert.True(Yardimci.DosyayiBekle(gunluk));
        string[] satirlar = File.ReadAllLines(gunluk);
        // The log's first line is skipped, and the rest list the four arguments in order, indented
        // and bracketed.
        Assert.Equal(new[] { "  [a\"b]", "  [c\\]", "  [d e]", "  []" }, satirlar.Skip(1));
    }

    [Fact]
    public void KurulumEksikseIkiDosyayiDaAdlandirirVeBirDoner()
    {
        // The exe alone in an empty folder, loaded from there so that it finds no install.
        string klasor = Yardimci.YeniKlasor();
        string exe = Path.Combine(klasor, "NORVABEX Nesting.exe");
        File.Copy(typeof(Baslatici).Assembly.Location, exe);
        // Loading from the copied path makes the launcher look for its install beside the copy,
        // not beside the build output.
        MethodInfo main = Assembly.LoadFile(exe).GetType("Baslatici").GetMethod("Main", Yardimci.Gizli);

        object kod = null;
        var metinler = Yardimci.DiyaloglarKapanarak(() => kod = main.Invoke(null, new object[] { new string[0] }), null);

        Assert.Equal(1, kod);
        string metin = Assert.Single(metinler);
        Assert.Contains(Path.Combine(klasor, "python", "pythonw.exe"), metin);
        Assert.Contains(Path.Combine(klasor, "app", "masaustu.py"), metin);
    }

    [Fact]
    public void TirnaklaTersEgikCizgileriYalnizcaTirnaktanOnceIkiler()
    {
        string Tirnakla(string deger) => (string)Yardimci.Cagir(typeof(Baslatici), null, "Tirnakla", deger);
        // For a\"b, the backslash before the quote is doubled and the quote escaped, giving \\\"
        // inside the outer quotes.
        Assert.Equal("\"a\\\\\\\"b\"", Tirnakla("a\\\"b"));
        Assert.Equal("\"C:\\dir\\\\\"", Tirnakla("C:\\dir\\"));
        Assert.Equal("\"a\\b c\"", Tirnakla("a\\b c"));
        Assert.Equal("\"\"", Tirnakla(null));
    }
}
