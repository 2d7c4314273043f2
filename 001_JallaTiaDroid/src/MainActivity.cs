/*
 * Launcher activity that hosts the Xamarin.Forms app. OnCreate initializes NFC, Forms, Essentials
 * and the install helper, then AppStarten loads App on the main thread, connects Play services,
 * creates the notification channel and hands any anruf extra of the launching intent to App for a
 * call. The static Instanz is set early because KonstantenUndFunktionen builds its Play services
 * client and notification manager from it. Resources and AttachBaseContext pin the configuration
 * to defaults with font scale 1.0, so the system font size does not change the layout.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using JallaTia.Klassen;
using Java.IO;
using Plugin.Fingerprint;
using Plugin.XF.AppInstallHelper;
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

namespace JallaTia.Droid
{
    [Activity(
        Label = "GEORG",
        Icon = "@mipmap/ic_launcher",
        RoundIcon = "@mipmap/ic_launcher_round",
        WindowSoftInputMode = SoftInput.AdjustPan,
        Theme = "@style/StartPage",
    MainLauncher = true,
    ConfigurationChanges = ConfigChanges.ScreenSize
                            | ConfigChanges.Orientation)]
    public class MainActivity : IXRITRA.XF.Platform.GoogleAndroid.IxritraMainActivity
    {
        /// <summary>
        /// Built lazily on first access and cached; later reads return the same instance.
        /// </summary>
        Resources _Resources;
        public static MainActivity Instanz;
        public const string PackageInstallAction = "IxritraApkInstaller.InstallPackage";

        /// <summary>
        /// On Lollipop and later, resources come from a configuration context built on a default
        /// configuration, leaving the base resources unchanged; older versions update the base
        /// resources in place. Example: with the system font scale at 1.3, the default
        /// Configuration carries fontScale 1.0, so text is sized as at 1.0.
        /// </summary>
        public override Resources Resources
        {
            get
            {
                if (_Resources == null)
                {
                    Android.Content.Res.Configuration configuration = new Android.Content.Res.Configuration();
                    configuration.SetToDefaults();

                    if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        //Do not alter _resources
                        _Resources = this.CreateConfigurationContext(configuration).Resources;

                        return _Resources;
                    }
                    else
                    {
                        Android.Content.Res.Resources res = base.Resources;

                        res.UpdateConfiguration(configuration, res.DisplayMetrics);

                        _Resources = res;

                        return res;
                    }
                }
                else
                {
                    return _Resources;
                }
            }
        }

        /// <summary>
        /// Handed to the fingerprint plugin's resolver so it can reach this activity.
        /// </summary>
        public Activity activity => this;

        /// <summary>
        /// Instanz is assigned before base.OnCreate and AppStarten so the static helpers can use
        /// it; layout resources are set before base.OnCreate and Forms flags before Forms.Init. An
        /// exception is logged and startup stops at the failing step.
        /// </summary>
        protected async override void OnCreate(Bundle bundle)
        {
            try
            {
                Plugin.NFC.CrossNFC.Init(this);

                MainActivity.Instanz = this;
                // Phones are locked to portrait; other devices keep rotation, which the declared
                // ConfigurationChanges handle without recreating the activity.
                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    RequestedOrientation = ScreenOrientation.Portrait;
                }
                TabLayoutResource = Resource.Layout.Tabbar;
                ToolbarResource = Resource.Layout.Toolbar;
                base.OnCreate(bundle);
                Xamarin.Forms.Forms.SetFlags(new[] { "CarouselView_Experimental", "Brush_Experimental" });
                //Wird für Ixritra mal gebraucht......
                CrossFingerprint.SetCurrentActivityResolver(() => this.activity);
                Xamarin.Forms.Forms.Init(this, bundle);
                Xamarin.Essentials.Platform.Init(this, bundle);

                InstallationHelper.Init("de.ixritra.georg.provider");

                // Switches from the StartPage launch theme to the main theme once Forms is set up.
                SetTheme(Resource.Style.MainTheme);
                AppStarten();


            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "");
            }

        }
        /// <summary>
        /// Passes each new intent to the install helper and the NFC plugin so they can pick out
        /// their own results.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            InstallationHelper.OnNewIntent(intent);
            Plugin.NFC.CrossNFC.OnNewIntent(intent);

            base.OnNewIntent(intent);
        }

        /// <summary>
        /// Handles PackageInstaller status intents: PendingUserAction starts the confirmation
        /// activity carried in the extras, while success and every failure status are only written
        /// to the console. Intents with any other action are ignored.
        /// </summary>
        private void InstallerOnNewIntent(Intent intent)
        {
            var extras = intent.Extras;
            if (PackageInstallAction.Equals(intent.Action))
            {
                var status = extras.GetInt(global::Android.Content.PM.PackageInstaller.ExtraStatus);
                var message = extras.GetString(global::Android.Content.PM.PackageInstaller.ExtraStatusMessage);
                switch (status)
                {
                    case (int)global::Android.Content.PM.PackageInstallStatus.PendingUserAction:
                        Intent confirmIntent = (Intent)extras.Get(Intent.ExtraIntent);
                        Platform.CurrentActivity.StartActivity(confirmIntent);
                        break;
                    case (int)global::Android.Content.PM.PackageInstallStatus.Success:
                        System.Console.WriteLine("Package install success.");
                        break;
                    case (int)global::Android.Content.PM.PackageInstallStatus.FailureBlocked:
                    case (int)global::Android.Content.PM.PackageInstallStatus.FailureConflict:
                    case (int)global::Android.Content.PM.PackageInstallStatus.FailureIncompatible:
                    case (int)global::Android.Content.PM.PackageInstallStatus.FailureInvalid:
                    case (int)global::Android.Content.PM.PackageInstallStatus.FailureStorage:
                    default:
                        System.Console.WriteLine($"Package install failed, {message}");
                        break;
                }
            }
        }

        /// <summary>
        /// Notifies the NFC plugin on each resume, after the base lifecycle step.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            Plugin.NFC.CrossNFC.OnResume();
        }

        /// <summary>
        /// Posts startup to the main thread. The culture is set before LoadApplication so App and
        /// its pages format with German rules, and Play services and the channel follow App
        /// creation. Example: a non-blank anruf extra on the launching intent is passed to
        /// App.Instanz.Telefonieren right after loading.
        /// </summary>
        public void AppStarten()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                //Den Formatter auf DE einstellen da vom Ixritra XAML noch nicht abgedeckt
                // de-DE becomes the default formatting culture for threads that have not set their
                // own.
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");

                LoadApplication(new App());

                KonstantenUndFunktionen.MitPlayServiceVerbinden();
                KonstantenUndFunktionen.BenachrichtigungsKanäleErstellen();

                string anrufen = Intent.GetStringExtra("anruf");
                if (!string.IsNullOrWhiteSpace(anrufen))
                {
                    App.Instanz.Telefonieren(anrufen);
                }
            });
        }

        /// <summary>
        /// Forces font scale 1.0 before the base context attaches, because an override
        /// configuration can only be applied before resources are first used.
        /// </summary>
        protected override void AttachBaseContext(Android.Content.Context @base)
        {
            this.ApplyOverrideConfiguration(new Android.Content.Res.Configuration() { FontScale = 1.0f });
            base.AttachBaseContext(@base);
        }

        /// <summary>
        /// Forwards permission results to Essentials so its pending permission requests complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
