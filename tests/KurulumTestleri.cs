/*
 * Drives the install wizard KurulumPenceresi. One test runs a full install into a temporary
 * SystemDrive and then presses Başlat, and another makes the install folder impossible to create.
 * The rest call private helpers that turn script output into progress, a target folder or a
 * message block, and that find kur.ps1. Private fields and methods are reached by reflection, and
 * a timer records and closes message boxes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class KurulumTestleri
{
    /// <summary>
    /// Runs once before the class's first test. Entries are joined with ':' as on Unix, and the
    /// stubs folder comes first so its commands win over same-named ones later on PATH.
    /// </summary>
    static KurulumTestleri()
    {
        // As the README's start command: the PowerShell stand-in and pwsh on PATH.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(Yardimci.Kok, "stubs") + ":"
            + Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".dotnet", "tools") + ":"
            + Environment.GetEnvironmentVariable("PATH"));
    }

    static T Alan<T>(KurulumPenceresi pencere, string ad)
    {
        // With a wrong field name GetField returns null, and the test fails with
        // NullReferenceException rather than an assertion.
        return (T)typeof(KurulumPenceresi).GetField(ad, Yardimci.Gizli).GetValue(pencere);
    }

    // Runs the wizard with a message loop, SystemDrive pointing at kok, and clicks Kur; once the
    // install has finished, bitince gets the wizard. Returns the texts of the closed dialogs.
    static List<string> Kur(KurulumPenceresi pencere, string kok, Action bitince)
    {
        Environment.SetEnvironmentVariable("SystemDrive", kok);
        Button kur = Alan<Button>(pencere, "_kur");
        // adim goes from 0 to 1 on the first tick by clicking Kur. It goes from 1 to 2 on the
        // first later tick on which _kur is enabled, which marks the end of the install, and at 2
        // the callback does nothing more.
        int adim = 0;
        return Yardimci.DiyaloglarKapanarak(() => Application.Run(pencere), () =>
        {
            if (adim == 0) { adim = 1; kur.PerformClick(); }
            else if (adim == 1 && kur.Enabled) { adim = 2; bitince(); }
        });
    }

    [Fact]
    public void GomuluPaketiKurarVeriyiKorurVeBaslatIleUygulamayiAcar()
    {
        string kok = Yardimci.YeniKlasor();
        string klasor = Path.Combine(kok, "NORVABEX-Nesting");
        Directory.CreateDirectory(Path.Combine(klasor, "veri"));
        File.WriteAllText(Path.Combine(klasor, "veri", "lisans.txt"), "lisans");
        var pencere = new KurulumPenceresi();
        string durum = null, gunluk = null, hedef = null, dugme = null;

        List<string> metinler = Kur(pencere, kok, () =>
        {
            durum = Alan<Label>(pencere, "_durum").Text;
            gunluk = Alan<TextBox>(pencere, "_gunluk").Text;
            hedef = Alan<string>(pencere, "_hedefKlasor");
            dugme = Alan<Button>(pencere, "_kur").Text;
            // A second click on the same button, now labelled Başlat, starts the installed
            // launcher and disposes the window, which ends Application.Run.
            Alan<Button>(pencere, "_kur").PerformClick();
        });

        // PowerShell can't start a Windows .exe here, so step 6 warns and exits 2.
        Assert.Contains("UYARI: Program baslatilamadi.\n", Assert.Single(metinler));
        Assert.Equal("Kurulum tamamlandı — uygulama başlatılamadı.", durum);
        Assert.Contains("[3/6] Program dosyalari kuruluyor", gunluk);
        Assert.Contains("UYARI: Masaustu kisayolu olusturulamadi.", gunluk);
        Assert.Contains("UYARI: Acilista baslatma ayarlanamadi.", gunluk);
        Assert.Equal(klasor, hedef);
        Assert.Equal("Başlat", dugme);
        Assert.True(File.Exists(Path.Combine(klasor, "python", "pythonw.exe")));
        Assert.True(File.Exists(Path.Combine(klasor, "app", "masaustu.py")));
        Assert.Equal("lisans", File.ReadAllText(Path.Combine(klasor, "veri", "lisans.txt")));
        Assert.True(pencere.IsDisposed);
        // Başlat started the installed launcher, which started the app in the install folder.
        string uygulamaGunlugu = Path.Combine(klasor, "veri", "log", "nesting.log");
        Assert.True(Yardimci.DosyayiBekle(uygulamaGunlugu));
    }

    [Fact]
    public void KlasorYapilamazsaDurdurulduBloguylaBasarisizOlur()
    {
        string kok = Yardimci.YeniKlasor();
        // A file with the install folder's name blocks creating that folder, so the script stops
        // at that step.
        File.WriteAllText(Path.Combine(kok, "NORVABEX-Nesting"), "");
        var pencere = new KurulumPenceresi();
        string durum = null, dugme = null;
        bool ayrinti = false;

        List<string> metinler = Kur(pencere, kok, () =>
        {
            durum = Alan<Label>(pencere, "_durum").Text;
            dugme = Alan<Button>(pencere, "_kur").Text;
            ayrinti = Alan<CheckBox>(pencere, "_ayrinti").Checked;
            // Without this, Application.Run would end only when the two-minute limit closes every
            // form.
            pencere.Close();
        });

        Assert.Contains("DURDURULDU: Kurulum yeri olusturulamadi.\n", Assert.Single(metinler));
        Assert.Equal("Kurulum başarısız.", durum);
        Assert.Equal("Yeniden dene", dugme);
        Assert.True(ayrinti);
    }

    [Fact]
    public void BetikSatirlariIlerlemeyeVeKlasoreCevrilir()
    {
        var pencere = new KurulumPenceresi();
        Action<string> isle = satir => Yardimci.Cagir(typeof(KurulumPenceresi), pencere, "SatiriIsle", satir);

        isle("[3/6] Program dosyalari kuruluyor");
        // Step 3 of 6 sets the bar to 71, and a step number past the total is held at 100.
        Assert.Equal(71, Alan<ProgressBar>(pencere, "_ilerleme").Value);
        Assert.Equal("[3/6] Program dosyalari kuruluyor", Alan<Label>(pencere, "_durum").Text);
        isle("[9/6] fazla");
        Assert.Equal(100, Alan<ProgressBar>(pencere, "_ilerleme").Value);

        isle("[1/6] Kurulum klasoru hazirlaniyor");
        // A step-1 line sets the default folder under C:, and a later Klasor line replaces it with
        // the path after ' : '.
        Assert.Equal(@"C:\NORVABEX-Nesting", Alan<string>(pencere, "_hedefKlasor"));
        isle(@"Klasor ======== : D:\Yer\NORVABEX-Nesting");
        Assert.Equal(@"D:\Yer\NORVABEX-Nesting", Alan<string>(pencere, "_hedefKlasor"));
    }

    [Fact]
    public void SonUyariBlogunuEnCokSekizSatirlaAlir()
    {
        var pencere = new KurulumPenceresi();
        var satirlar = Alan<List<string>>(pencere, "_betikSatirlari");
        Func<string, string> blok = onek => (string)Yardimci.Cagir(typeof(KurulumPenceresi), pencere, "SatirlarDan", onek);

        Assert.Null(blok("UYARI:"));
        satirlar.AddRange(new[] { "UYARI: ilk", "   eski", "[6/6] x", "UYARI: son", "   bir", "  iki bosluk", "   uc" });
        // The block is the last line starting with the prefix, followed by the
        // three-space-indented lines after it, trimmed. The two-space line ends the block, so 'uc'
        // is left out, and the earlier UYARI block is ignored.
        Assert.Equal("UYARI: son\nbir", blok("UYARI:"));
        satirlar.AddRange(new[] { "DURDURULDU: dur", "   1", "   2", "   3", "   4", "   5", "   6", "   7", "   8" });
        // The block is cut at eight lines, heading included, so '8' is dropped, and a prefix
        // without the colon still matches.
        Assert.Equal("DURDURULDU: dur\n1\n2\n3\n4\n5\n6\n7", blok("DURDURULDU"));
    }

    [Fact]
    public void KurBetigiOnceKokteSonraBirAltKlasordeAranir()
    {
        Func<string, string> bul = klasor => (string)Yardimci.Cagir(typeof(KurulumPenceresi), null, "KurBetiginiBul", klasor);
        string kok = Yardimci.YeniKlasor();
        string derin = Directory.CreateDirectory(Path.Combine(kok, "a", "b")).FullName;
        File.WriteAllText(Path.Combine(derin, "kur.ps1"), "");
        // A script two levels down is not found, because only the root and its direct subfolders
        // are searched, and the root wins when both hold one.
        Assert.Null(bul(kok));

        File.WriteAllText(Path.Combine(kok, "a", "kur.ps1"), "");
        Assert.Equal(Path.Combine(kok, "a", "kur.ps1"), bul(kok));
        File.WriteAllText(Path.Combine(kok, "kur.ps1"), "");
        Assert.Equal(Path.Combine(kok, "kur.ps1"), bul(kok));
    }
}
