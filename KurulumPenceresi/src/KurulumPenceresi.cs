/*
 * Runs a one-click Windows Forms installer. The Kur button starts a background thread that copies
 * an embedded zip resource to a new temp folder, extracts it, and finds kur.ps1 at the root or one
 * level down. It then runs that script through Windows PowerShell with its output redirected. Each
 * stdout line is stored under a lock and echoed to the hidden details log, and bracketed step
 * markers move the progress bar. The script's exit code picks the outcome: 0 is success, 2 is
 * success with a launch warning, and anything else is failure. After success the same button
 * launches the installed program.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;

/// <summary>
/// Pencereli kurulum sihirbazı — tek tıklama.
/// </summary>
internal sealed class KurulumPenceresi : Form
{
    /// <summary>
    /// Dark palette shared by the form and its controls; Vurgu fills the primary button, and Zemin
    /// doubles as that button's text colour.
    /// </summary>
    private static readonly Color Zemin = ColorTranslator.FromHtml("#0d1420");
    private static readonly Color Yuzey = ColorTranslator.FromHtml("#111c2e");
    private static readonly Color Metin = ColorTranslator.FromHtml("#e6edf7");
    private static readonly Color Metin2 = ColorTranslator.FromHtml("#9fb0c8");
    private static readonly Color Vurgu = ColorTranslator.FromHtml("#0ea5e9");

    private readonly Label _baslik = new Label();
    private readonly Label _altBaslik = new Label();
    private readonly Label _aciklama = new Label();
    private readonly Label _hedefEtiket = new Label();
    private readonly Label _durum = new Label();
    private readonly ProgressBar _ilerleme = new ProgressBar();
    private readonly TextBox _gunluk = new TextBox();
    private readonly Button _kur = new Button();
    private readonly Button _kapat = new Button();
    private readonly CheckBox _ayrinti = new CheckBox();

    /// <summary>
    /// Starts as the folder chosen by the admin check and can be replaced by a path the script
    /// prints (see SatiriIsle); UygulamayiBaslat looks here for the executable.
    /// </summary>
    private string _hedefKlasor = "";
    /// <summary>
    /// Set only on success; it switches the Kur button from installing to launching.
    /// </summary>
    private bool _bitti = false;
    /// <summary>
    /// Stdout lines of the latest script run, cleared at each run. They are written from the
    /// process output callback and read by SatirlarDan, so every access takes _satirKilidi.
    /// </summary>
    private readonly List<string> _betikSatirlari = new List<string>();
    private readonly object _satirKilidi = new object();

    internal KurulumPenceresi()
    {
        // Admins install to a fixed folder on C:, others to a per-user folder under
        // LocalApplicationData; the same check later adds -Tasinabilir to the script arguments.
        bool yonetici = YoneticiMi();
        _hedefKlasor = yonetici
            ? @"C:\NORVABEX-Nesting"
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NORVABEX-Nesting");

        Text = "SELMEBEX Nesting Kurulumu";
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ClientSize = new Size(560, 300);
        BackColor = Zemin;
        Font = new Font("Segoe UI", 9f);
        // A failed icon extraction is ignored, so the form still opens with the default icon.
        try { Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location); } catch { }

        _baslik.Text = "SELMEBEX NESTING";
        _baslik.Font = new Font("Segoe UI", 15f, FontStyle.Bold);
        _baslik.ForeColor = Metin;
        _baslik.SetBounds(24, 20, 400, 30);

        _altBaslik.Text = "Sac levha yerleşim optimizasyonu · " + Surum();
        _altBaslik.ForeColor = Metin2;
        _altBaslik.SetBounds(26, 52, 400, 20);

        _aciklama.Text = "Kurulum tek adımdır. Mevcut bir kurulum varsa lisansınız, iş geçmişiniz ve artık sac rafınız KORUNUR.";
        _aciklama.ForeColor = Metin2;
        _aciklama.SetBounds(26, 84, 505, 36);

        _hedefEtiket.Text = "Kurulum klasörü:  " + _hedefKlasor + (yonetici ? "   (yönetici — açılışta otomatik başlar)" : "   (taşınabilir)");
        _hedefEtiket.ForeColor = Metin2;
        _hedefEtiket.SetBounds(26, 126, 505, 20);

        _durum.Text = "Kurmaya hazır.";
        _durum.ForeColor = Metin;
        _durum.SetBounds(26, 156, 505, 20);

        _ilerleme.SetBounds(26, 180, 505, 8);
        _ilerleme.Style = ProgressBarStyle.Continuous;

        _ayrinti.Text = "Ayrıntıları göster";
        _ayrinti.ForeColor = Metin2;
        _ayrinti.SetBounds(26, 200, 150, 22);
        _ayrinti.CheckedChanged += (s, e) => AyrintiyiAyarla(_ayrinti.Checked);

        _gunluk.SetBounds(26, 226, 505, 150);
        _gunluk.Multiline = true;
        _gunluk.ReadOnly = true;
        _gunluk.ScrollBars = ScrollBars.Vertical;
        _gunluk.BackColor = Yuzey;
        _gunluk.ForeColor = Metin2;
        _gunluk.BorderStyle = BorderStyle.FixedSingle;
        _gunluk.Font = new Font("Consolas", 8f);
        // The log starts hidden; AyrintiyiAyarla shows it and grows the window to make room.
        _gunluk.Visible = false;

        _kur.Text = "Kur";
        _kur.SetBounds(350, 244, 88, 30);
        _kur.BackColor = Vurgu;
        _kur.ForeColor = Zemin;
        _kur.FlatStyle = FlatStyle.Flat;
        _kur.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        _kur.Click += Kur_Click;

        _kapat.Text = "Vazgeç";
        _kapat.SetBounds(446, 244, 88, 30);
        _kapat.BackColor = Yuzey;
        _kapat.ForeColor = Metin;
        _kapat.FlatStyle = FlatStyle.Flat;
        _kapat.Click += (s, e) => Close();

        Controls.AddRange(new Control[] {
            _baslik, _altBaslik, _aciklama, _hedefEtiket,
            _durum, _ilerleme, _ayrinti, _gunluk, _kur, _kapat
        });
        // Enter triggers Kur and Escape triggers Vazgeç.
        AcceptButton = _kur;
        CancelButton = _kapat;
        _kur.TabIndex = 0; _kapat.TabIndex = 1;
    }

    /// <summary>
    /// Heights 300 and 390 differ by 90, the same shift given to the button row (244 to 334), so
    /// the buttons sit just below the 100-pixel log spanning 226 to 326.
    /// </summary>
    private void AyrintiyiAyarla(bool acik)
    {
        _gunluk.Visible = acik;
        // Ayrıntı açılınca pencere aşağı büyür; düğmeler alta taşınır.
        ClientSize = new Size(560, acik ? 390 : 300);
        int dugmeSatiri = acik ? 334 : 244;
        _kur.Top = dugmeSatiri; _kapat.Top = dugmeSatiri;
        _gunluk.Top = 226; _gunluk.Height = 100;
    }

    /// <summary>
    /// Returns false instead of throwing if the identity cannot be checked, which selects the
    /// per-user folder and portable mode.
    /// </summary>
    private static bool YoneticiMi()
    {
        try
        {
            using (WindowsIdentity kimlik = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(kimlik).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
        catch { return false; }
    }

    /// <summary>
    /// Yields for example "v1.2.0" from the executable's product version, or an empty string when
    /// it is missing or unreadable, so the subtitle simply ends after the separator.
    /// </summary>
    private static string Surum()
    {
        try
        {
            FileVersionInfo bilgi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return string.IsNullOrEmpty(bilgi.ProductVersion) ? "" : "v" + bilgi.ProductVersion;
        }
        catch { return ""; }
    }

    // Arka plan iş parçacığının arayüze dokunmasını önler.
    private void Yaz(string satir)
    {
        // BeginInvoke queues the line without blocking the worker, and queued calls run on the UI
        // thread in the order they were posted.
        if (InvokeRequired) { BeginInvoke(new Action<string>(Yaz), satir); return; }
        _gunluk.AppendText(satir + Environment.NewLine);
    }

    private void Durum(string metin, int yuzde)
    {
        if (InvokeRequired) { BeginInvoke(new Action<string, int>(Durum), metin, yuzde); return; }
        _durum.Text = metin;
        // Clamped because ProgressBar.Value throws outside 0..100; for example, a step marker
        // [8/9] gives 50 + 8 * 7 = 106, which becomes 100.
        _ilerleme.Value = Math.Max(0, Math.Min(100, yuzde));
    }

    private void Kur_Click(object gonderen, EventArgs e)
    {
        // After a successful install the same button launches the program instead of installing
        // again.
        if (_bitti) { UygulamayiBaslat(); return; }
        // Both buttons stay disabled until Bitir re-enables them; IsBackground keeps the worker
        // from holding the process open once the form closes.
        _kur.Enabled = false;
        _kapat.Enabled = false;
        new Thread(Calistir) { IsBackground = true }.Start();
    }

    private void Calistir()
    {
        // A random 8-hex-digit suffix gives each run its own temp folder, which the finally block
        // deletes whatever the outcome.
        string gecici = Path.Combine(Path.GetTempPath(), "norvabex-setup-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        try
        {
            Durum("Dosyalar açılıyor…", 10);
            Directory.CreateDirectory(gecici);
            string paketDosyasi = Path.Combine(gecici, "paket.zip");

            // The resource must be embedded under the exact name paket.zip; a null stream ends the
            // run as a failure before anything is extracted.
            using (Stream kaynak = Assembly.GetExecutingAssembly().GetManifestResourceStream("paket.zip"))
            {
                if (kaynak == null)
                {
                    Bitir(false, "Kurulum paketi bu dosyanın içinde bulunamadı.\n\nSetup dosyası bozuk olabilir; yeniden indirin.");
                    return;
                }
                using (FileStream cikis = File.Create(paketDosyasi))
                    kaynak.CopyTo(cikis);
            }
            Yaz("paket açıldı: " + paketDosyasi);

            Durum("Dosyalar hazırlanıyor…", 30);
            // Extracts into the same folder that holds paket.zip; if an entry already exists
            // there, ExtractToDirectory throws and the catch reports a failure.
            ZipFile.ExtractToDirectory(paketDosyasi, gecici);

            // Önce kökte, sonra alt dizinlerde ara.
            string kurYolu = KurBetiginiBul(gecici);
            if (kurYolu == null)
            {
                Bitir(false, "Paket içinde kurulum betiği (kur.ps1) bulunamadı.");
                return;
            }
            Yaz("kurulum betiği: " + kurYolu);

            Durum("Kuruluyor…", 50);
            int kod = BetigiCalistir(kurYolu);

            // Exit code 2 is treated as installed but not launched: it counts as success, with a
            // warning quoting the script's last UYARI: block.
            if (kod == 2)
            {
                Durum("Tamamlandı — uygulama başlatılamadı.", 100);
                Bitir(true, null, "Kurulum tamamlandı, ama program başlatılamadı:\n\n"
                    + (SatirlarDan("UYARI:") ?? "(ayrıntılara bakın)")
                    + "\n\nMasaüstündeki kısayoldan açmayı deneyin. Açılmazsa bir güvenlik yazılımı engelliyor olabilir: Windows Güvenliği > Virüs ve tehdit koruması > Koruma geçmişi'nde \"NORVABEX Nesting.exe\"yi arayın.");
                return;
            }
            // Any other nonzero code is a failure, quoting the last DURDURULDU block or, if none
            // exists, the raw exit code.
            if (kod != 0)
            {
                Bitir(false, "Kurulum tamamlanamadı.\n\n"
                    + (SatirlarDan("DURDURULDU") ?? "Beklenmeyen bir hata oldu (çıkış kodu " + kod + ").")
                    + "\n\nAyrıntılar için 'Ayrıntıları göster' kutusuna bakın.");
                return;
            }

            Durum("Tamamlandı.", 100);
            Bitir(true, null);
        }
        catch (Exception ex)
        {
            // The full exception goes to the log, while the dialog shows only its message.
            Yaz("HATA: " + ex);
            Bitir(false, "Kurulum sırasında beklenmeyen bir hata oldu:\n\n" + ex.Message);
        }
        finally
        {
            // Cleanup errors are swallowed so they never replace the outcome already reported.
            try { if (Directory.Exists(gecici)) Directory.Delete(gecici, true); } catch { }
        }
    }

    /// <summary>
    /// Checks only the root and its immediate subfolders and returns the first match in
    /// GetDirectories order, or null if there is none.
    /// </summary>
    private static string KurBetiginiBul(string klasor)
    {
        string kokte = Path.Combine(klasor, "kur.ps1");
        if (File.Exists(kokte)) return kokte;
        foreach (string alt in Directory.GetDirectories(klasor))
        {
            string aday = Path.Combine(alt, "kur.ps1");
            if (File.Exists(aday)) return aday;
        }
        return null;
    }

    // Betik çıktısında eşleme yaparken yalnızca aksansız sabit parçalar
    // (köşeli ayraçlar, "DURDURULDU", "UYARI:") kullanılır.
    private int BetigiCalistir(string kurYolu)
    {
        // -ExecutionPolicy Bypass lets the script run regardless of the configured policy; the
        // path is quoted so folders with spaces survive.
        string argumanlar =
            "-NoProfile -ExecutionPolicy Bypass -File \"" + kurYolu + "\"" +
            (YoneticiMi() ? "" : " -Tasinabilir");

        // Clearing here keeps SatirlarDan from matching lines left over from an earlier attempt
        // after Yeniden dene.
        lock (_satirKilidi) { _betikSatirlari.Clear(); }

        ProcessStartInfo bilgi = new ProcessStartInfo();
        // Windows PowerShell is addressed by its full path under the system directory rather than
        // looked up on PATH.
        bilgi.FileName = Path.Combine(Environment.SystemDirectory, @"WindowsPowerShell\v1.0\powershell.exe");
        bilgi.Arguments = argumanlar;
        // The script runs from its own folder, so relative paths inside it resolve against the
        // extracted package.
        bilgi.WorkingDirectory = Path.GetDirectoryName(kurYolu);
        bilgi.UseShellExecute = false;
        bilgi.CreateNoWindow = true;
        bilgi.RedirectStandardOutput = true;
        bilgi.RedirectStandardError = true;

        using (Process surec = new Process())
        {
            surec.StartInfo = bilgi;
            surec.OutputDataReceived += (o, a) => { if (a.Data != null) SatiriIsle(a.Data); };
            // Stderr lines only reach the log, prefixed with "! ", and are not stored, so
            // SatirlarDan never matches them.
            surec.ErrorDataReceived += (o, a) => { if (a.Data != null) Yaz("! " + a.Data); };
            surec.Start();
            // Reading both streams asynchronously keeps the child from stalling on a full pipe.
            // The parameterless WaitForExit also waits for the redirected streams to end, so every
            // line is stored before the exit code is returned.
            surec.BeginOutputReadLine();
            surec.BeginErrorReadLine();
            surec.WaitForExit();
            return surec.ExitCode;
        }
    }

    // Öneki taşıyan son satırı ve onu izleyen girintili satırları
    // (toplam en çok 8 satır) birleştirip döndürür.
    private string SatirlarDan(string onek)
    {
        lock (_satirKilidi)
        {
            // For example, the lines "DURDURULDU: x", "   a", "   b", "next" yield "DURDURULDU:
            // x\na\nb". A continuation line must start with three spaces, and matching uses the
            // last line with the prefix.
            int bas = _betikSatirlari.FindLastIndex(s => s.TrimStart().StartsWith(onek, StringComparison.Ordinal));
            if (bas < 0) return null;
            var sonuc = new List<string> { _betikSatirlari[bas].Trim() };
            for (int i = bas + 1; i < _betikSatirlari.Count && sonuc.Count < 8; i++)
            {
                string s = _betikSatirlari[i];
                if (!s.StartsWith("   ", StringComparison.Ordinal)) break;
                sonuc.Add(s.Trim());
            }
            return string.Join("\n", sonuc);
        }
    }

    private void SatiriIsle(string satir)
    {
        lock (_satirKilidi) { _betikSatirlari.Add(satir); }
        Yaz(satir);

        // "[3/6] Program dosyalari kuruluyor" -> yüzde ~50-100 (Calistir'da 50 verilir)
        int koseliAc = satir.IndexOf("[", StringComparison.Ordinal);
        // For example, in "  [3/6] Program..." the bracket is at index 2 and the slash at 4, so
        // digit 3 gives 50 + 3 * 7 = 71% and the status text runs from the bracket to the end.
        // Only a single digit before the slash is read.
        if (koseliAc >= 0 && satir.Length > koseliAc + 3 && satir[koseliAc + 2] == '/')
        {
            int pay;
            if (Int32.TryParse(satir.Substring(koseliAc + 1, 1), out pay))
                Durum(satir.Substring(koseliAc).Trim(), 50 + pay * 7);
        }
        // The match ignores case and can occur anywhere in the line, so any line containing the
        // word is treated as a folder report.
        if (satir.IndexOf("Klasor", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // "Klasor ======== : C:\..." gibi bir satır gelirse yolu yakala.
            int ikiNokta = satir.IndexOf(':');
            // Takes everything after the first colon, so "Klasor ==== : C:\X" yields "C:\X" and
            // the drive colon stays.
            if (ikiNokta > 0) _hedefKlasor = satir.Substring(ikiNokta + 1).Trim();
        }
    }

    /// <summary>
    /// Convenience overload for outcomes without a warning.
    /// </summary>
    private void Bitir(bool basarili, string hataMesaji)
    {
        Bitir(basarili, hataMesaji, null);
    }

    private void Bitir(bool basarili, string hataMesaji, string uyari)
    {
        // Marshals to the UI thread, because the worker calls Bitir directly.
        if (InvokeRequired) { BeginInvoke(new Action<bool, string, string>(Bitir), basarili, hataMesaji, uyari); return; }
        _kapat.Enabled = true;
        if (basarili)
        {
            _bitti = true;
            _durum.Text = uyari == null ? "Kurulum tamamlandı." : "Kurulum tamamlandı — uygulama başlatılamadı.";
            _aciklama.Text = "SELMEBEX Nesting kuruldu. Masaüstündeki kısayoldan ya da aşağıdaki düğmeyle açabilirsiniz.";
            _kur.Text = "Başlat";
            _kur.Enabled = true;
            _kapat.Text = "Kapat";
            if (uyari != null)
            {
                // Ticking the box runs AyrintiyiAyarla, so the log is visible behind the warning
                // dialog.
                _ayrinti.Checked = true;
                MessageBox.Show(uyari, "SELMEBEX Nesting Kurulumu", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return;
        }
        _durum.Text = "Kurulum başarısız.";
        _kur.Text = "Yeniden dene";
        _kur.Enabled = true;
        // Opening the details on failure shows the script output that led to the error.
        _ayrinti.Checked = true;
        MessageBox.Show(hataMesaji, "SELMEBEX Nesting Kurulumu", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    private void UygulamayiBaslat()
    {
        try
        {
            string exe = Path.Combine(_hedefKlasor, "NORVABEX Nesting.exe");
            // When the executable is absent from the target folder, a local web address is opened
            // instead.
            if (File.Exists(exe)) Process.Start(exe);
            else Process.Start("http://localhost:8000");
            // The form closes only if starting succeeded; a failure keeps it open and shows the
            // warning.
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Uygulama başlatılamadı:\n\n" + ex.Message, "SELMEBEX Nesting", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new KurulumPenceresi());
    }
}
