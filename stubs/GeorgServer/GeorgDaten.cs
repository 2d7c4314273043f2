// Part of the office server stand-in (see Program.cs): the shape of the data file (daten.json) it reads
// at start. Orders, addresses, filters, vehicles and time-account entries are written in the shapes of
// the client's own classes (003), so what the client reads is exactly what the file holds.
using JallaTia.Data.Datenhaltung.DORRENIX_Adresse;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Fahrtenbuch;
using JallaTia.Data.Datenhaltung.DORRENIX_Filter;
using JallaTia.Data.TIM.Zeitkonto;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace GeorgServer
{
    public class GeorgDaten
    {
        /// <summary>Version the server reports (api/version, INeutralKanal.VersionAsync).</summary>
        public string Version { get; set; }

        /// <summary>Users: also the employees of the time account (their ID is the MitarbeiterId).</summary>
        public List<GeorgBenutzer> Benutzer { get; set; } = new();

        /// <summary>The configuration every user gets at setup, in the shape of DORRENIX_Programmparameter.</summary>
        public JObject Konfiguration { get; set; } = new();

        public List<GeorgAuftragEintrag> Aufträge { get; set; } = new();

        public List<GeorgFilter> Filter { get; set; } = new();

        public List<DORRENIX_Adresse> Adressen { get; set; } = new();

        /// <summary>Address ID of a group head (e.g. an institution) -> IDs of the contacts grouped under it.</summary>
        public Dictionary<int, List<int>> Adressgruppen { get; set; } = new();

        public List<ZeitkontoEintrag> Anwesenheiten { get; set; } = new();

        /// <summary>Attendance given by time of day ("07:30"): placed on the day the server starts, so today's time account shows them.</summary>
        public List<GeorgAnwesenheitHeute> AnwesenheitenHeute { get; set; } = new();

        public List<DORRENIX_Fahrzeug> Fahrzeuge { get; set; } = new();
    }

    public class GeorgBenutzer
    {
        public int ID { get; set; }
        public string Login { get; set; } = "";
        public string Echtername { get; set; } = "";
        public string Passwort { get; set; } = "";
        public string Token { get; set; } = "";
        public bool Administrator { get; set; }
        /// <summary>Name of the computer shown when this user holds an order's lock.</summary>
        public string Rechner { get; set; } = "";
    }

    public class GeorgAnwesenheitHeute
    {
        public int BenutzerId { get; set; }
        public TimeSpan Start { get; set; }
        public TimeSpan? Ende { get; set; }
        public eZeitArt Tätigkeit { get; set; }
        public int Pause { get; set; }
    }

    public class GeorgAuftragEintrag
    {
        public DORRENIX_Auftrag Auftrag { get; set; }
        /// <summary>Lock of the order in the office: null = free.</summary>
        public GeorgSperre Sperre { get; set; }
    }

    public class GeorgSperre
    {
        public int GesperrtVon { get; set; }
        public DateTime GesperrtDatum { get; set; }
    }

    /// <summary>A stored order filter and what it selects.</summary>
    public class GeorgFilter
    {
        public int ID { get; set; }
        public string Bezeichnung { get; set; } = "";
        public string Ordner { get; set; } = "";
        public bool Favorit { get; set; }
        /// <summary>Only orders whose first order type has this name (null = any).</summary>
        public string Auftragsart { get; set; }
        /// <summary>true = only finished orders, false = only open ones, null = both.</summary>
        public bool? Erledigt { get; set; }
        /// <summary>Only orders whose text holds every word of this (null = any).</summary>
        public string Suchtext { get; set; }
    }
}
