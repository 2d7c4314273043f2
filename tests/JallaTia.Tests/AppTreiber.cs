using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace JallaTia.Tests
{
    /// <summary>
    /// Drives the app as a user would: starts JallaTia.Droid.dll (001, through the Android stand-in's launcher) as a child
    /// process with its own device storage (JALLATIA_HOME), writes screen commands to its standard input and reads its
    /// standard output.
    ///
    ///   using var app = AppTreiber.Starten();                 // temporary JALLATIA_HOME, waits until "#fertig 0"
    ///   using var app = AppTreiber.Starten(home, "--extra", "anruf=0123");   // own folder (kept), launch extras
    ///   string seite = app.Befehl("show");                     // sends one line, returns its output up to "#fertig n"
    ///   app.Befehl("tap Speichern"); app.Befehl("type txtName Max");
    ///   app.WarteAuf("Dialog: Fehler");                        // waits (default 30 s) for a line containing the text,
    ///                                                          // searched from the start of the last command's output
    ///   app.ZeigenBis("Aufträge", "- 250112");                 // "show" until the page contains every text
    ///   app.ZeigenBis(s => !s.Contains("#btnEnde"));           // or until it fits a condition
    ///   app.Befehl("Ja");                                      // an open dialog is answered by the next line (text or number)
    ///   app.Befehl("tap 4711 > Eintrag löschen");              // "A > B": B within the row/group that holds A
    ///   app.Ausgabe                                            // everything the app printed so far
    /// Dispose sends "quit", ends the process if it does not stop, and deletes a temporary JALLATIA_HOME.
    /// Screen lines: "Seite: <Title> [<Type>]", then "  <Type> #<x:Name>: <text>", inputs as ': "<value>" (<placeholder>)',
    /// switches as "= an|aus", list rows as "- text | text", "Symbolleiste: ...", "Flyout: A | B* | C";
    /// dialogs as "Dialog: <Title>", message lines, "  [n] <button>"; device actions as "[Gerät] ...".
    /// </summary>
    public sealed class AppTreiber : IDisposable
    {
        public const string Marke = "#fertig";

        readonly Process _Prozess;
        readonly List<string> _Zeilen = new List<string>();
        readonly bool _HomeLöschen;
        int _Gesendet;
        int _Start;

        AppTreiber(Process prozess, string home, bool homeLöschen)
        {
            _Prozess = prozess;
            Home = home;
            _HomeLöschen = homeLöschen;
        }

        /// <summary>The app's device storage (JALLATIA_HOME).</summary>
        public string Home { get; }

        /// <summary>Everything the app printed so far (standard output and error), one line each.</summary>
        public string Ausgabe
        {
            get { lock (_Zeilen) return string.Join("\n", _Zeilen); }
        }

        /// <summary>Starts the app; home null = a new temporary folder, deleted on Dispose. Waits for the start marker.</summary>
        public static AppTreiber Starten(string home = null, params string[] argumente)
        {
            bool löschen = home == null;
            home ??= Path.Combine(Path.GetTempPath(), "jallatia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            string dll = Path.Combine(AppContext.BaseDirectory, "JallaTia.Droid.dll");
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
                StandardErrorEncoding = System.Text.Encoding.UTF8,
            };
            info.ArgumentList.Add("exec");
            if (!File.Exists(Path.ChangeExtension(dll, ".runtimeconfig.json")))
            {
                // Without its own runtime config the app runs with the test's (same framework, same folder).
                string eigene = Directory.GetFiles(AppContext.BaseDirectory, "*.runtimeconfig.json").First(f => !f.Contains("testhost"));
                info.ArgumentList.Add("--runtimeconfig");
                info.ArgumentList.Add(eigene);
            }
            info.ArgumentList.Add(dll);
            foreach (var a in argumente)
                info.ArgumentList.Add(a);
            info.Environment["JALLATIA_HOME"] = home;
            info.Environment["DOTNET_CLI_TELEMETRY_OPTOUT"] = "1";

            var treiber = new AppTreiber(new Process { StartInfo = info }, home, löschen);
            treiber._Prozess.OutputDataReceived += (s, e) => treiber.Empfangen(e.Data);
            treiber._Prozess.ErrorDataReceived += (s, e) => { if (e.Data != null) treiber.Empfangen("[stderr] " + e.Data); };
            treiber._Prozess.Start();
            treiber._Prozess.BeginOutputReadLine();
            treiber._Prozess.BeginErrorReadLine();
            treiber.WarteAufZeile(z => z == Marke + " 0", 0, 120000, "Start");
            return treiber;
        }

        void Empfangen(string zeile)
        {
            if (zeile == null)
                return;
            lock (_Zeilen)
            {
                _Zeilen.Add(zeile);
                Monitor.PulseAll(_Zeilen);
            }
        }

        /// <summary>Sends one line (a command or a dialog answer) and returns what the app printed for it, without the marker.</summary>
        public string Befehl(string zeile, int timeoutMs = 60000)
        {
            int ab;
            lock (_Zeilen)
            {
                ab = _Zeilen.Count;
            }
            _Start = ab;
            _Gesendet++;
            _Prozess.StandardInput.WriteLine(zeile);
            _Prozess.StandardInput.Flush();
            int ende = WarteAufZeile(z => z == Marke + " " + _Gesendet, ab, timeoutMs, zeile);
            lock (_Zeilen)
            {
                return string.Join("\n", _Zeilen.Skip(ab).Take(ende - ab));
            }
        }

        /// <summary>
        /// Sends "show" until the page contains every text (async work, e.g. loading from the server, list rows that load
        /// one by one); returns the last page.
        /// </summary>
        public string ZeigenBis(params string[] texte)
            => ZeigenBis(seite => texte.All(seite.Contains), string.Join(", ", texte));

        /// <summary>Sends "show" until the page fits, e.g. also lacks a text that has to go; returns the last page.</summary>
        public string ZeigenBis(Func<string, bool> passt, string wofür = "Seite")
        {
            var bis = DateTime.UtcNow.AddMilliseconds(30000);
            while (true)
            {
                string seite = Befehl("show");
                if (passt(seite))
                    return seite;
                if (DateTime.UtcNow > bis)
                    throw new TimeoutException($"\"{wofür}\" nicht erreicht:\n" + seite);
                Thread.Sleep(200);
            }
        }

        /// <summary>Waits for an output line containing the text (from the last command's output on); returns that line.</summary>
        public string WarteAuf(string text, int timeoutMs = 30000)
        {
            int i = WarteAufZeile(z => z.Contains(text), _Start, timeoutMs, text);
            lock (_Zeilen)
            {
                return _Zeilen[i];
            }
        }

        int WarteAufZeile(Func<string, bool> passt, int ab, int timeoutMs, string wofür)
        {
            var bis = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_Zeilen)
            {
                int i = ab;
                while (true)
                {
                    for (; i < _Zeilen.Count; i++)
                        if (passt(_Zeilen[i]))
                            return i;
                    var rest = bis - DateTime.UtcNow;
                    if (rest <= TimeSpan.Zero || _Prozess.HasExited && i >= _Zeilen.Count && !Monitor.Wait(_Zeilen, 200))
                        throw new TimeoutException($"Keine Antwort auf \"{wofür}\". Ausgabe:\n" + string.Join("\n", _Zeilen));
                    Monitor.Wait(_Zeilen, rest < TimeSpan.FromMilliseconds(200) ? rest : TimeSpan.FromMilliseconds(200));
                }
            }
        }

        public void Dispose()
        {
            try
            {
                if (!_Prozess.HasExited)
                {
                    _Prozess.StandardInput.WriteLine("quit");
                    _Prozess.StandardInput.Close();
                    if (!_Prozess.WaitForExit(10000))
                        _Prozess.Kill(true);
                }
            }
            catch (Exception) { }
            _Prozess.Dispose();
            if (_HomeLöschen)
            {
                try { Directory.Delete(Home, true); }
                catch (Exception) { }
            }
        }
    }
}
