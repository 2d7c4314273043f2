using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenrücktransport;
using JallaTia.Klassen.Stechuhr;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>Order detail from the time clock: times, material, photos, companion app (issue 8).</summary>
    public class AuftragsdetailTests
    {
        /// <summary>
        /// A day on the time clock as the program stores it: each order fetched from the server and saved in its folder
        /// (coordinate geographic, as the app keeps it), the timeline (day start, the orders, day end) in the time clock's file.
        /// </summary>
        public static async Task TagAnlegenAsync(Umgebung u, params (string Nr, string Von, string Bis)[] aufträge)
        {
            DATEN.Datenladen(u.Datenpfad);
            var zeitstrahl = new List<ZeitstrahlItem>();
            zeitstrahl.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.TagesStartStop) { Text = Stechuhr.constStartBezeichnung, StartZeit = TimeSpan.Parse("07:00") });
            using var server = new GEORG_Connect(u.Server.HttpAdresse, new HttpClientHandler());
            server.SetUserToken(DATEN.Programmparameter.GeorgOnlineUserToken);
            foreach (var (nr, von, bis) in aufträge)
            {
                var a = await server.Auftragsverwaltung.GetKurzAuftragAsync(nr);
                a.Koordinate = a.Koordinate.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
                await a.SpeichernAsync();
                zeitstrahl.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag)
                {
                    AuftragsnummerIntern = a.AuftragsnummerIntern,
                    Text = a.Auftragsnummer,
                    Beschreibung = a.getPrimärAuftragsart().Bezeichnung,
                    StartZeit = TimeSpan.Parse(von),
                    StopZeit = TimeSpan.Parse(bis),
                });
            }
            zeitstrahl.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.TagesStartStop) { Text = Stechuhr.constEndeBezeichnung, StopZeit = TimeSpan.Parse("16:00") });
            // The time clock's file, which the app takes into its database at start (Stechuhr.Ersteinrichtung).
            File.WriteAllBytes(Path.Combine(u.Datenpfad, "Stechuhr.json"), JallaTia.Data.Datenhaltung.JsonDB.JsonDatenSpeicherung.AsByte(zeitstrahl));
            DATEN.Datenbank.Close();
            DATEN.Programmparameter = null;
        }

        public static void DatenLaden(Umgebung u)
        {
            DATEN.Datenladen(u.Datenpfad);
            DATEN.Datenbank.Close();
        }
    }
}
