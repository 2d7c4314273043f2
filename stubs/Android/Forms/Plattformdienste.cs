// Stands in for the platform services of Xamarin.Forms' Android platform (Device.PlatformServices, Device.Info,
// the animation ticker): headless, on the main loop, no drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class Plattformdienste : IPlatformServices
    {
        readonly Hauptschleife _Schleife;

        public Plattformdienste(Hauptschleife schleife) { _Schleife = schleife; }

        public bool IsInvokeRequired => !_Schleife.IstHauptthread;

        /// <summary>
        /// Always Light in this stub; the real Android platform services report Dark when the
        /// device's night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _Schleife.Posten(action);

        public Ticker CreateTicker() => new Taktgeber(_Schleife);

        /// <summary>The app's assemblies: all loaded ones and, transitively, what the entry assembly references.</summary>
        public Assembly[] GetAssemblies()
        {
            var geladen = new Dictionary<string, Assembly>();
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                geladen[a.GetName().Name] = a;
            var offen = new Stack<Assembly>(geladen.Values);
            var start = Assembly.GetEntryAssembly();
            if (start != null)
                offen.Push(start);
            while (offen.Count > 0)
            {
                var a = offen.Pop();
                foreach (var r in a.GetReferencedAssemblies())
                {
                    if (geladen.ContainsKey(r.Name) || r.Name.StartsWith("System.") || r.Name == "System" || r.Name == "netstandard" || r.Name == "mscorlib")
                        continue;
                    try
                    {
                        var neu = Assembly.Load(r);
                        geladen[r.Name] = neu;
                        offen.Push(neu);
                    }
                    catch (Exception)
                    {
                        geladen[r.Name] = null;
                    }
                }
            }
            return geladen.Values.Where(a => a != null).ToArray();
        }

        // Images from a web address (their download, cache and cache keys): no page of the app shows one.
        public string GetHash(string input) => throw new NotSupportedException();
        /// <summary>
        /// These throw in this stub, while the real Android services compute the hash, download the
        /// stream and open the app's isolated storage.
        /// </summary>
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>Android's text sizes in device-independent units.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => typeof(Button).IsAssignableFrom(targetElementType) || typeof(Label).IsAssignableFrom(targetElementType) ? 14 : 18,
        };

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// This stub only prints the address; the real platform opens it in another app with a view
        /// intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[Gerät] Browser: {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _Schleife.Zeitgeber(interval, callback);

        public void QuitApplication() => _Schleife.Beenden();

        /// <summary>No layout: a view has no native size.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(Size.Zero);
    }

    /// <summary>Screen facts of the stand-in phone (1080 x 2160 pixels, 2.625 pixels per unit).</summary>
    public sealed class Geräteinfo : DeviceInfo
    {
        const double Faktor = 2.625;

        public Geräteinfo() { CurrentOrientation = DeviceOrientation.Portrait; }

        public override Size PixelScreenSize => new Size(1080, 2160);
        public override Size ScaledScreenSize => new Size(1080 / Faktor, 2160 / Faktor);
        public override double ScalingFactor => Faktor;
    }

    /// <summary>The animation ticker: a 16 ms beat on the main loop while animations run.</summary>
    sealed class Taktgeber : Ticker
    {
        readonly Hauptschleife _Schleife;
        Timer _Timer;

        public Taktgeber(Hauptschleife schleife) { _Schleife = schleife; }

        protected override void EnableTimer()
        {
            _Timer ??= new Timer(_ => _Schleife.Posten(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _Timer?.Dispose();
            _Timer = null;
        }
    }
}
