using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The forms share Mono's one WinForms driver, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Yardimci
{
    internal const BindingFlags Gizli = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    // The checkout's root: the tests run from tests/bin/<Configuration>/net48.
    internal static readonly string Kok = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

    internal static object Cagir(Type tur, object nesne, string ad, params object[] argumanlar)
    {
        return tur.GetMethod(ad, Gizli).Invoke(nesne, argumanlar);
    }

    internal static string YeniKlasor()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "norvabex-test-" + Guid.NewGuid().ToString("N"))).FullName;
    }

    // The launcher does not wait for the app, so a file that the app writes is awaited (20 s at most).
    internal static bool DosyayiBekle(string yol)
    {
        for (int i = 0; i < 100 && !File.Exists(yol); i++) System.Threading.Thread.Sleep(200);
        return File.Exists(yol);
    }

    // Runs calistir on this thread while a WinForms timer closes each message box that opens,
    // keeping its text (Mono's message box form holds it in msgbox_text), and otherwise calls
    // adim. After two minutes it closes every open form.
    internal static List<string> DiyaloglarKapanarak(Action calistir, Action adim)
    {
        var metinler = new List<string>();
        Stopwatch sure = Stopwatch.StartNew();
        using (var zamanlayici = new Timer { Interval = 250 })
        {
            zamanlayici.Tick += (s, e) =>
            {
                Form[] acik = Application.OpenForms.Cast<Form>().ToArray();
                Form kutu = acik.FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (kutu != null)
                {
                    metinler.Add((string)kutu.GetType().GetField("msgbox_text", Gizli).GetValue(kutu));
                    kutu.Close();
                }
                else if (sure.Elapsed.TotalMinutes > 2) { foreach (Form f in acik) f.Close(); }
                else if (adim != null) adim();
            };
            zamanlayici.Start();
            calistir();
        }
        return metinler;
    }
}
