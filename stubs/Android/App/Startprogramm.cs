// Stands in for what Android does at an app's launch: it creates the [Application] class and the launcher activity
// ([Activity(MainLauncher = true)]) with its Intent, runs OnCreate and OnResume, then the main loop with the screen.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public static class Startprogramm
    {
        /// <summary>Launches the app in the given assembly; arguments: --extra NAME=VALUE (the launch intent's extras).</summary>
        public static int Starten(Assembly app, string[] args)
        {
            var intent = new Intent(Intent.ActionMain);
            for (int i = 0; i < args.Length; i++)
            {
                string extra = args[i] == "--extra" && i + 1 < args.Length ? args[++i]
                    : args[i].StartsWith("--extra=") ? args[i].Substring("--extra=".Length) : null;
                int gleich = extra?.IndexOf('=') ?? -1;
                if (gleich <= 0)
                {
                    Console.Error.WriteLine("Aufruf: [--extra NAME=WERT]...");
                    return 2;
                }
                intent.PutExtra(extra.Substring(0, gleich), extra.Substring(gleich + 1));
            }

            var typen = app.GetTypes();
            var appTyp = typen.First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var aktivitätTyp = typen.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            intent.Component = new ComponentName(aktivitätTyp);

            var schleife = Hauptschleife.Erstellen();
            var bildschirm = new Textbildschirm(schleife);
            bildschirm.EingabeLesen();
            schleife.Posten(() =>
            {
                var anwendung = (Application)Activator.CreateInstance(appTyp, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                anwendung.OnCreate();

                var aktivität = (Activity)Activator.CreateInstance(aktivitätTyp, true);
                aktivität.BasisSetzen(Application.Context);
                Aktivitäten.Aktuelle = aktivität;
                aktivität.LebenszyklusErstellen(intent, null);
                aktivität.LebenszyklusFortsetzen();
            });
            schleife.Laufen();
            return 0;
        }
    }
}
