// Stands in for Xamarin.Forms' Android platform entry points: Forms.Init / SetFlags and FormsAppCompatActivity
// (TabLayoutResource, ToolbarResource, LoadApplication and the activity lifecycle it forwards to the Application).
using System;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.Systemressourcen))]

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void SetFlags(params string[] flags)
        {
            Device.SetFlags(flags);
        }

        /// <summary>Sets the headless platform: platform services on the main loop, the device facts, the idiom.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            var schleife = Hauptschleife.Aktuelle ?? Hauptschleife.ImHintergrund();
            Device.PlatformServices = new Plattformdienste(schleife);
            Device.Info = new Geräteinfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Application _App;
        bool _Gestartet;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        // The app loads in OnCreate, before the activity resumes; OnResume then starts it.
        protected void LoadApplication(Application application)
        {
            _App = application;
            Plattform.Laden(application);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_App == null)
                return;
            if (_Gestartet)
                _App.SendResume();
            else
                _App.SendStart();
            _Gestartet = true;
        }

        protected override void OnPause()
        {
            _App?.SendSleep();
            base.OnPause();
        }

        public override void OnBackPressed()
        {
            var plattform = Plattform.Aktuelle;
            if (plattform == null)
            {
                base.OnBackPressed();
                return;
            }
            _ = ZurückAsync(plattform);
        }

        async System.Threading.Tasks.Task ZurückAsync(Plattform plattform)
        {
            if (!await plattform.Zurück())
                Console.WriteLine("[Gerät] Zurück: die App geht in den Hintergrund");
        }
    }
}
