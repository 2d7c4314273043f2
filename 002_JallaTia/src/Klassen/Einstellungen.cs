/*
 * Exposes app settings as static properties backed by Xamarin.Essentials Preferences. Each value
 * is stored under its own property name via nameof, so renaming a property changes its key and a
 * value saved earlier is no longer read. Each getter supplies the default returned while nothing
 * is stored yet. Some setters also raise a static event after storing, so subscribers can react to
 * the change at once.
 */
using System;
using Xamarin.Essentials;

namespace JallaTia.Klassen
{
    public class Einstellungen
    {
        public static Boolean FotosVerkleinern
        {
            get
            {
                // Defaults to true, so photos are shrunk until the setting is turned off.
                return Preferences.Get(nameof(FotosVerkleinern), true);
            }
            set
            {
                Preferences.Set(nameof(FotosVerkleinern), value);
            }
        }

        public static string Gerätename
        {
            get
            {
                return Preferences.Get(nameof(Gerätename), string.Empty);
            }
            set
            {
                Preferences.Set(nameof(Gerätename), value);
            }
        }

        public static string LizenzID
        {
            get
            {
                return Preferences.Get(nameof(LizenzID), string.Empty);
            }
            set
            {
                Preferences.Set(nameof(LizenzID), value);
            }
        }

        public static string Benutzername
        {
            get
            {
                return Preferences.Get(nameof(Benutzername), string.Empty);
            }
            set
            {
                Preferences.Set(nameof(Benutzername), value);
            }
        }

        public delegate void NumerischeTastaturBeiAuftragsnummernsucheUpdatedHandler(Boolean e);
        /// <summary>
        /// Raised by the setter below after storing, with the new value.
        /// </summary>
        public static event NumerischeTastaturBeiAuftragsnummernsucheUpdatedHandler NumerischeTastaturBeiAuftragsnummernsucheUpdatedEvent;

        /// <summary>
        /// The setter still stores the value and raises its event; the attribute only makes each
        /// use produce a warning.
        /// </summary>
        [Obsolete("Diese Einstellung ist zurzeit deaktiviert.")]
        public static Boolean NumerischeTastaturBeiAuftragsnummernsuche
        {
            get
            {
                return Preferences.Get(nameof(NumerischeTastaturBeiAuftragsnummernsuche), true);
            }
            set
            {
                Preferences.Set(nameof(NumerischeTastaturBeiAuftragsnummernsuche), value);
                NumerischeTastaturBeiAuftragsnummernsucheUpdatedEvent?.Invoke(value);
            }
        }



        public static Boolean GPSBerechtigungAbgefragt
        {
            get
            {
                // Defaults to false, so on a fresh install the GPS permission counts as not yet
                // requested.
                return Preferences.Get(nameof(GPSBerechtigungAbgefragt), false);
            }
            set
            {
                Preferences.Set(nameof(GPSBerechtigungAbgefragt), value);
            }
        }

        public delegate void GPSTrackerVerwendenUpdatedHandler(Boolean e);
        /// <summary>
        /// Raised by both GPS setters below, each time with the value of GPSTrackerVerwenden.
        /// </summary>
        public static event GPSTrackerVerwendenUpdatedHandler GPSTrackerVerwendenUpdatedEvent;
        public static Boolean GPSTrackerVerwenden
        {
            get
            {
                return Preferences.Get(nameof(GPSTrackerVerwenden), true);
            }
            set
            {
                Preferences.Set(nameof(GPSTrackerVerwenden), value);
                GPSTrackerVerwendenUpdatedEvent?.Invoke(value);
            }
        }
        public static Boolean GPSTrackerBerechtigungCheckBeiErstStart
        {
            get
            {
                return Preferences.Get(nameof(GPSTrackerBerechtigungCheckBeiErstStart), true);
            }
            set
            {
                Preferences.Set(nameof(GPSTrackerBerechtigungCheckBeiErstStart), value);
                // Passes GPSTrackerVerwenden rather than this setting's own value, so subscribers
                // get the tracker choice that is current after the change.
                GPSTrackerVerwendenUpdatedEvent?.Invoke(GPSTrackerVerwenden);
            }
        }

        public static Boolean FingerabdruckScanner
        {
            get
            {
                return Preferences.Get(nameof(FingerabdruckScanner), false);
            }
            set
            {
                Preferences.Set(nameof(FingerabdruckScanner), value);
            }
        }

        public static DateTime LetztesOnSleep
        {
            get
            {
                // With nothing stored, each read returns the current time, so a read before the
                // first store yields the moment of that read.
                return Preferences.Get(nameof(LetztesOnSleep), DateTime.Now);
            }
            set
            {
                Preferences.Set(nameof(LetztesOnSleep), value);
            }
        }

        /// <summary>
        /// Adresse des Routenplaner-Dienstes (Google Directions API), an die GoogleMaps
        /// "json?origin=...&amp;destination=..." anhängt.
        /// </summary>
        public static string RoutenplanerAdresse
        {
            get
            {
                // The default is returned only until a value has been stored.
                return Preferences.Get(nameof(RoutenplanerAdresse), "https://maps.googleapis.com/maps/api/directions/");
            }
            set
            {
                Preferences.Set(nameof(RoutenplanerAdresse), value);
            }
        }
    }
}
