// Part of the office server stand-in (see Program.cs): the HTTP routes GEORG_Connect calls. Answers are
// JSON written with Newtonsoft.Json (as the client reads them); every route except ping and version needs
// "Authorization: Bearer <token>" of a known user, else 401.
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Fahrtenbuch;
using JallaTia.Data.Datenrücktransport;
using JallaTia.Data.TIM.Zeitkonto;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GeorgServer
{
    public static class GeorgRouten
    {
        const string V1 = "api/dorrenix/v1/", V2 = "api/dorrenix/v2/", V3 = "api/dorrenix/v3/", V4 = "api/dorrenix/v4/", V5 = "api/dorrenix/v5/";

        static IResult Json(object o) => o == null ? Results.NotFound() : Results.Text(JsonConvert.SerializeObject(o, GeorgSpeicher.JsonEinstellungen), "application/json");

        static async Task<T> Lesen<T>(HttpContext c)
        {
            using var r = new StreamReader(c.Request.Body);
            return JsonConvert.DeserializeObject<T>(await r.ReadToEndAsync(), GeorgSpeicher.JsonEinstellungen);
        }

        /// <summary>Order key of a route: "'nr" names an order number, a plain number an AufId.</summary>
        static string Nummer(string schlüssel) => Uri.UnescapeDataString(schlüssel ?? "").TrimStart('\'');

        public static void Anlegen(WebApplication app, GeorgSpeicher s)
        {
            GeorgBenutzer Benutzer(HttpContext c)
            {
                var h = c.Request.Headers.Authorization.ToString();
                return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? s.BenutzerZuToken(h.Substring(7).Trim()) : null;
            }
            // Route that needs a known user.
            Func<HttpContext, Task<IResult>> MitBenutzer(Func<HttpContext, GeorgBenutzer, Task<IResult>> f) =>
                async c => Benutzer(c) is { } b ? await f(c, b) : Results.Unauthorized();
            void Get(string pfad, Func<HttpContext, GeorgBenutzer, Task<IResult>> f) => app.MapGet(pfad, MitBenutzer(f));
            void Post(string pfad, Func<HttpContext, GeorgBenutzer, Task<IResult>> f) => app.MapPost(pfad, MitBenutzer(f));
            void Put(string pfad, Func<HttpContext, GeorgBenutzer, Task<IResult>> f) => app.MapPut(pfad, MitBenutzer(f));
            string R(HttpContext c, string name) => c.Request.RouteValues[name]?.ToString();
            int Id(HttpContext c, string name) => int.TryParse(Nummer(R(c, name)), out var i) ? i : -1;

            // Allgemein
            app.MapGet("api/ping", () => Json("PONG"));
            app.MapGet("api/version", () => Json(s.Version.ToString()));
            Get("api/auth/check", async (c, b) => Json(true));
            Get(V1 + "konfiguration", async (c, b) => Json(s.GetKonfig(b)));

            // Adressen
            Get(V2 + "adressen", async (c, b) => Json(s.AdressenSuchen(c.Request.Query["q"], bool.TryParse(c.Request.Query["privat"], out var p) && p)));
            Get(V2 + "adressen/{id}", async (c, b) => Json(s.GetAdresse(Id(c, "id"))));
            Get(V2 + "adressen/{id}/gruppe", async (c, b) => Json(s.GetAdresseGruppierung(Id(c, "id"))));
            // v1: "adressen/{text}?PrivatAdressen=" searches, "adressen/{id}" fetches one
            Get(V1 + "adressen/{x}", async (c, b) => c.Request.Query.ContainsKey("PrivatAdressen")
                ? Json(s.AdressenSuchen(Nummer(R(c, "x")), bool.TryParse(c.Request.Query["PrivatAdressen"], out var p) && p)) : Json(s.GetAdresse(Id(c, "x"))));

            // Aufträge
            Post(V2 + "Auftrag/exist", async (c, b) => Json(s.GetAuftragExist(await Lesen<List<string>>(c))));
            Get(V2 + "Auftrag/{nr}/koordinate", async (c, b) => Json(s.GetAuftragKoordinate(Nummer(R(c, "nr")))));
            Post(V2 + "Auftrag/{nr}", async (c, b) => Json(s.PostAuftrag(Nummer(R(c, "nr")), await Lesen<DORRENIX_Datenrücktransport_Auftrag>(c), b)));
            Post(V2 + "Auftrag/{nr}/foto", async (c, b) => Json(s.PostAuftragsFoto(Nummer(R(c, "nr")), await Lesen<DORRENIX_Auftrags_Foto>(c), b)));
            Get(V2 + "auftrag/{key}", async (c, b) => R(c, "key").StartsWith("'") || R(c, "key").StartsWith("%27")
                ? Json(s.GetKurzAuftrag(Nummer(R(c, "key")))) : Json(s.GetKurzAuftrag(Id(c, "key"))));
            Get(V3 + "auftrag/{id}/vorschau", async (c, b) => Json(s.GetVorschauAuftrag(Id(c, "id"))));
            Get(V3 + "auftrag/{id}", async (c, b) => Json(s.GetGeorgAuftrag(Id(c, "id"))));
            Post(V3 + "auftrag/{id}/dokex/download", async (c, b) => Json(s.DownloadDokExFile(Id(c, "id"), await Lesen<string>(c))));
            Post(V3 + "auftrag/{id}/dokex/preview", async (c, b) => Json(s.DownloadDokExFile(Id(c, "id"), await Lesen<string>(c))));
            Get(V5 + "auftrag/{id}/sperrinformation", async (c, b) => Json(s.GetSperrinformation(Id(c, "id"))));
            Put(V5 + "Auftrag", async (c, b) => Json(s.UpdateAuftrag(await Lesen<DORRENIX_Auftrag>(c), b)));
            Get(V4 + "auftrag/suchen/{q}", async (c, b) => Json(s.AuftragSuchen(Nummer(R(c, "q")))));

            // Fahrtenbuch
            Get(V1 + "fahrtenbuch", async (c, b) => Json(s.GetFahrzeuge()));
            Post(V1 + "fahrtenbuch", async (c, b) => Json(s.SetFahrzeug(await Lesen<DORRENIX_Fahrzeug>(c))));
            // The logbook licence check stays in force: this stand-in holds no licence and always refuses.
            Get(V1 + "fahrtenbuch/istlizensiert", async (c, b) => Json(false));
            // Plain stand-in of the odometer reading: reads no number from the photo.
            Post(V1 + "fahrtenbuch/tachostandauswerten", async (c, b) =>
            {
                await Lesen<byte[]>(c);
                return Json(0);
            });

            // Filter
            Get(V3 + "auftragsfilter/alle", async (c, b) => Json(s.GetFilter()));
            Get(V3 + "auftragsfilter/{id}/idexecute", async (c, b) => Json(s.FilterAusführen(Id(c, "id"))));
            Get(V3 + "auftragsfilter/volltextfilter/{q}", async (c, b) =>
                Json(s.Volltextfilter(Nummer(R(c, "q")), int.TryParse(c.Request.Query["Limit"], out var l) ? l : 50)));

            // Stundenzettel-Import (transaction)
            Get(V1 + "import", async (c, b) => Json(s.StartTransaktion()));
            Get(V1 + "import/{t}/commit", async (c, b) => Json(s.CommitTransaktion(R(c, "t"), b)));
            Post(V1 + "import/{t}/auftrag", async (c, b) =>
            {
                var d = await Lesen<DORRENIX_Datenrücktransport_Auftrag>(c);
                return Json(s.TransaktionHinzufügen(R(c, "t"), GeorgSpeicher.NummerAus(d), d));
            });
            Post(V1 + "import/{t}/foto", async (c, b) =>
            {
                var f = await Lesen<DORRENIX_Auftrags_Foto>(c);
                return Json(s.TransaktionHinzufügen(R(c, "t"), f?.AuftragsNrIntern, f));
            });

            // Zeitkonto
            Get(V1 + "tim/zeitkonto/{id}", async (c, b) => Json(s.GetAnwesenheit(Id(c, "id"), GeorgSpeicher.DatumLesen(c.Request.Query["Datum"]))));
            Post(V1 + "tim/zeitkonto", async (c, b) => Json(s.AddOrUpdateAnwesenheit(await Lesen<ZeitkontoEintrag>(c))));
        }
    }
}
