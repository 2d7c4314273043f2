/*
 * Holds the loaded data in static members and loads it from a data folder. Datenladen stores the
 * folder path, removes week-old log files and trash folders, opens the LiteDB database and loads
 * the free and program parameters, migrating older JSON parameter files into them. It then reads
 * every job file from the folder's subfolders. Each job's coordinate is converted to geographic,
 * the list is sorted by internal job number and its first entry becomes the active job. Addresses
 * are read separately by AdressenLaden, and members that build paths from Datenpfad rely on
 * Datenladen having set it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb;
using IXRITRA.Logging;
using IXRITRA.Logging.Sinks;
using LiteDB;
using System.IO;
using System.Runtime.InteropServices;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Adresse;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Freieparameter;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung.JsonDB;
using Serilog.Context;

namespace JallaTia.Data
{
    public class DATEN
    {
        /// <summary>
        /// Logger tagged with DATEN as its source context; every method here logs through it except
        /// DatenbankLaden's catch branch.
        /// </summary>
        [NonSerialized]
        internal static readonly Serilog.ILogger log = Serilog.Log.ForContext<DATEN>();

        /// <summary>
        /// Datenladen replaces this at the end with a new sorted list, so a reference taken before
        /// a reload keeps pointing at the earlier list object.
        /// </summary>
        public static List<DORRENIX_Auftrag> alleAufträge { get; set; } = new List<DORRENIX_Auftrag>();
        /// <summary>
        /// Filled only by AdressenLaden, which reads the file only while this list is null or
        /// empty.
        /// </summary>
        public static List<DORRENIX_Adresse> Adressen { get; set; } = new List<DORRENIX_Adresse>();
        /// <summary>
        /// Reset to null when Datenladen reloads the jobs from an existing folder, then set to the
        /// first job in sorted order; it stays null when the list ends up empty.
        /// </summary>
        public static DORRENIX_Auftrag AktiverAuftrag { get; set; }

        /// <summary>
        /// Programmparameter aus der Datenbank.
        /// </summary>
        public static DORRENIX_Programmparameter Programmparameter { get; set; }

        /// <summary>
        /// Freie Parameter aus der Datenbank.
        /// </summary>
        public static DORRENIX_Freieparameter FreieParameter { get; set; }

        /// <summary>
        /// Written by Datenladen and read through Datenpfad; null until Datenladen runs.
        /// </summary>
        public static string _DatenPfad;

        /// <summary>
        /// Lädt die Adressen aus dem Speicher, wird zum Lauzzeitstart nicht mehr benötigt.
        /// </summary>
        /// <param name="mitSplash">mit SplashNachricht</param>
        public static void AdressenLaden(bool mitSplash)
        {
            try
            {
                // A non-empty list is never reloaded, and without a data path or without the file
                // the list is left as it is.
                if (_DatenPfad != null && (Adressen == null || !Adressen.Any()))
                {
                    string file = Path.Combine(_DatenPfad, "Adressen.dorrenix");
                    if (File.Exists(file))
                    {
                        var data = File.ReadAllBytes(file);
                        Adressen = JsonDatenSpeicherung.FromByte<List<DORRENIX_Adresse>>(ref data);
                    }
                }
            }
            catch (Exception ex)
            {
                // Read or parse errors are logged with an empty message, and Adressen keeps its
                // previous value.
                log.Error(ex, "");
            }
        }

        /// <summary>
        /// Das DORRENIX-Datenverzeichnis.
        /// </summary>
        public static string Datenpfad => _DatenPfad;

        /// <summary>
        /// Migriert die alte Programmparameter-Datei, falls vorhanden.
        /// </summary>        
        static void ProgrammparameterJsonDateiMigirieren()
        {
            string ParameterPfad = Path.Combine(DATEN.Datenpfad, "Parameter", "Programmparameter.json");
            // The file exists only in older data folders; once migrated it is deleted, so later
            // calls do nothing.
            if (File.Exists(ParameterPfad))
            {
                log.Debug("ParameterPfad {pfad}", ParameterPfad);
                var data = File.ReadAllBytes(ParameterPfad);
                log.Debug("Length: {ln}", data.Length);
                log.Debug("lade DORRENIX_Programmparameter");
                Programmparameter = JsonDatenSpeicherung.FromByte<DORRENIX_Programmparameter>(ref data);
                // Speichern runs before File.Delete, so if saving throws, the JSON file is kept
                // and the migration runs again on the next load; the exception ends in
                // DatenbankLaden's catch.
                Programmparameter.Speichern();
                File.Delete(ParameterPfad);
                // The Parameter folder is removed only when the migrated file was its last file.
                if (Directory.GetFiles(Path.GetDirectoryName(ParameterPfad)).Length == 0)
                    Directory.Delete(Path.GetDirectoryName(ParameterPfad));
                // This flag is set after Speichern, so at this point it changes only the in-memory
                // parameters.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    Programmparameter.DEBUG.DebugForceJallaTiaServerExtern = true;
                }
            }
            
        }

        /// <summary>
        /// Migriert die alte Freie-Parameter-Datei, falls vorhanden.
        /// </summary>        
        static void FreieParameterJsonDateiMigirieren()
        {
            // Needs FreieParameter to be non-null, which DatenbankLaden ensures before calling
            // this; each entry of the old file is passed to SetWert one key at a time.
            string ParameterPfad = Path.Combine(Datenpfad, "Parameter", "Freieparameter.json");
            if (File.Exists(ParameterPfad))
            {
                var data = File.ReadAllBytes(ParameterPfad);
                var freieParameter = JsonDatenSpeicherung.FromByte<Dictionary<eSchalter, object>>(ref data);
                foreach (var item in freieParameter)
                {
                    FreieParameter.SetWert(item.Key, item.Value);
                }
                // The file is deleted only after every entry was set, so a failure part-way keeps
                // it for the next load.
                File.Delete(ParameterPfad);
            }         
        }

        /// <summary>
        /// DB im Datenverzeichnis
        /// </summary>
        public static GsLiteDatabase Datenbank { get; private set; }
        /// <summary>
        /// Öffnet die LiteDb im Datenverzeichnis.
        /// </summary>
        public static void DatenbankLaden()
        {
            try
            {
                // A new database object is created on every call, at Datenpfad/Datenbank.liteDB;
                // with no data path, Path.Combine throws and the catch below logs it.
                Datenbank = new GsLiteDatabase(new ConnectionString { Filename = Path.Combine(Datenpfad, "Datenbank.liteDB") });
                // FreieParameter is created only once and then reused, so repeated calls load into
                // the same instance.
                if(FreieParameter == null)
                {
                    FreieParameter = new DORRENIX_Freieparameter();
                }
                FreieParameter.Datenladen(DATEN.Datenbank);

                Programmparameter = DORRENIX_Programmparameter.Datenladen();
                // Programmparameter may come back null; then the mail sink name and the log
                // properties are left unchanged.
                if (Programmparameter != null)
                {
                    GsEmailSink.Kunde.Name = Programmparameter.Lizenz?.Lizenznehmer;
                    // The handles PushProperty returns are not disposed, so the properties stay on
                    // the current log context; "-" is pushed when no version or licence is set.
                    if (Programmparameter.GEORGVersion != null)
                        LogContext.PushProperty("GEORG-Version", Programmparameter.GEORGVersion);
                    else
                        LogContext.PushProperty("GEORG-Version", "-");
                    if (Programmparameter.Lizenz != null)
                        LogContext.PushProperty("Kunde", Programmparameter.Lizenz.Lizenznehmer);
                    else
                        LogContext.PushProperty("Kunde", "-");
                }
                // The migrations run after the database values are loaded: old free-parameter
                // entries are set on top of them, and an old program-parameter file replaces
                // Programmparameter entirely.
                FreieParameterJsonDateiMigirieren();
                ProgrammparameterJsonDateiMigirieren();
            }
            catch (Exception ex)
            {
                // Any failure, a migration included, is logged and the remaining steps are
                // skipped.
                SerilogExtension.Logger.Error(ex, "Fehler Datenbank laden oder erneut öffnen");
            }
        }

        /// <summary>
        /// Pfad zur Programmparameter-Datei.
        /// </summary>
        /// <returns></returns>
        public static string GetProgrammparameterPfad()
        {
            // Same location that ProgrammparameterJsonDateiMigirieren reads and deletes.
            return System.IO.Path.Combine(DATEN.Datenpfad, "Parameter", "Programmparameter.json");
        }

        /// <summary>
        /// Pfad zur Logger-Datei.
        /// </summary>
        /// <returns></returns>
        public static string GetLogPfad()
        {
            // Returns null when no data path is set; otherwise the Log folder is created if
            // missing and its path is returned.
            if (string.IsNullOrWhiteSpace(DATEN.Datenpfad))
                return null;
            string logPfad = System.IO.Path.Combine(DATEN.Datenpfad, "Log");
            if (!System.IO.Directory.Exists(logPfad))
                System.IO.Directory.CreateDirectory(logPfad);

            return logPfad;
        }

        /// <summary>
        /// Leert Papierkorb und Logdateien, die älter als eine Woche sind.
        /// </summary>
        static void PapierkorbUndLogDateienLeeren()
        {
            string logPfad = System.IO.Path.Combine(DATEN.Datenpfad, "Log");
            if (!Directory.Exists(logPfad))
                Directory.CreateDirectory(logPfad);


            // On platforms other than Windows, an empty .nomedia file is created once in the data
            // folder.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var nomediaDatei = Path.Combine(Datenpfad, ".nomedia");
                if (!File.Exists(nomediaDatei))
                    File.Create(nomediaDatei).Dispose();
            }            
            // A file is removed when its UTC creation time is more than 7 days ago: one created 8
            // days ago gives 8 > 7 and is deleted, while exactly 7.0 days is kept. Access or IO
            // errors are logged with the path, and the loop goes on.
            foreach (var datei in Directory.EnumerateFiles(logPfad, "*.*"))
            {
                try
                {
                    DateTime timestamp = File.GetCreationTimeUtc(datei);

                    if (DateTime.UtcNow.Subtract(timestamp).TotalDays > 7)
                    {
                        File.Delete(datei);
                    }
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                {
                    log.Error(ex, datei);
                }
            }

            // Only subfolders of Papierkorb are checked, each deleted with its contents under the
            // same 7-day rule; files lying directly in Papierkorb are not touched.
            var papierkorb = Path.Combine(Datenpfad, "Papierkorb");
            if (!Directory.Exists(papierkorb))
                Directory.CreateDirectory(papierkorb);
            if (Directory.Exists(papierkorb))
                foreach (var datei in Directory.EnumerateDirectories(papierkorb))
                {
                    try
                    {
                        DateTime timestamp = Directory.GetCreationTimeUtc(datei);

                        if (DateTime.UtcNow.Subtract(timestamp).TotalDays > 7)
                        {
                            Directory.Delete(datei, true);
                        }
                    }
                    catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
                    {
                        log.Error(ex, datei);
                    }
                }
        }

        /// <summary>
        /// Lädt die Daten aus dem angegebenen Datenpfad.
        /// </summary>
        /// <param name="DatenPfad"></param>
        public static void Datenladen(string DatenPfad)
        {
            // The path is stored before the existence check, so Datenpfad is set even for a
            // missing folder; then nothing is reloaded, and the previous job list is only
            // re-sorted below.
            _DatenPfad = DatenPfad;
            if (Directory.Exists(DatenPfad))
            {
                // Cleanup runs before the database is opened, and both run before the job files
                // are read.
                PapierkorbUndLogDateienLeeren();
                DatenbankLaden();

                log.Debug("Suche DORRENIX-Dateien");
                List<string> alleDorrenixDateien = new();
                // Only .dorrenix files one level below the data folder are found; files directly in it
                // are not.
                foreach (var unterverzeichnis in Directory.EnumerateDirectories(DatenPfad))
                {
                    try
                    {
                        // A subfolder that cannot be read is logged and skipped.
                        foreach (var datei in Directory.EnumerateFiles(unterverzeichnis, "*.dorrenix"))
                        {
                            alleDorrenixDateien.Add(datei);
                        }
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Error(ex, unterverzeichnis);
                    }
                }
                alleAufträge.Clear();
                AktiverAuftrag = null;
                foreach (string datei in alleDorrenixDateien)
                {
                    // Adressen.dorrenix is excluded by name, case-insensitive, because it holds
                    // addresses, not a job.
                    if (Path.GetFileNameWithoutExtension(datei).ToLower() != "adressen")
                    {
                        try
                        {
                            log.Debug("Lade-Datei {datei}", datei);
                            byte[] data = File.ReadAllBytes(datei);
                            // A read or parse failure logs the file and skips only that job.
                            DORRENIX_Auftrag dorrenixAuftrag = JsonDatenSpeicherung.FromByte<DORRENIX_Auftrag>(ref data);
                            try
                            {
                                // Jobs are kept in geographic coordinates; if conversion fails,
                                // the job is still added with its original coordinate.
                                if (dorrenixAuftrag.Koordinate != null && dorrenixAuftrag.Koordinate.Koordinatensystem != JallaTia.Data.Datenhaltung.Koordinate.KoordSystem.Geogr)
                                {
                                    log.Debug("konvertiere Auftragskoordinate nach GEOGR");
                                    dorrenixAuftrag.Koordinate = dorrenixAuftrag.Koordinate.ConvertKoordinate(JallaTia.Data.Datenhaltung.Koordinate.KoordSystem.Geogr);
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex, "Auftrag Laden, Koordinaten problem: " + datei);
                            }





                            alleAufträge.Add(dorrenixAuftrag);

                        }
                        catch (Exception ex)
                        {
                            log.Error(ex, "Auftrag Laden: " + datei);
                        }
                    }
                }
            }

            log.Debug("geladenen Aufträge {itms}", String.Join(", ", alleAufträge.Select(x => x.Auftragsnummer).ToArray()));
            // OrderBy is stable, so jobs with equal AuftragsnummerIntern keep their load order.
            alleAufträge = alleAufträge.OrderBy(x => x.AuftragsnummerIntern).ToList();
            if (alleAufträge.Any())
                AktiverAuftrag = alleAufträge.First();

            log.Debug("Stop");
        }
    }
}
