// Stand-in for Plugin.NFC (Android build: the phone's NFC adapter). The phone has NFC, switched on. While the app
// listens and publishes, a writable tag is held to the phone: it is "discovered" shortly after publishing starts.
// Writing puts the tag's records into the file Gerätespeicher.Ordner("NFC")/Tag.txt (one record a line:
// type format, MIME type and the payload as UTF-8 text, separated by tabs), where a test can read the tag.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Plugin.NFC
{
    /// <summary>
    /// Only three type formats are here; the plugin's enum also has Empty, Mime, External and
    /// others.
    /// </summary>
    public enum NFCNdefTypeFormat
    {
        WellKnown,
        Uri,
        Unknown
    }

    public class NFCNdefRecord
    {
        public NFCNdefTypeFormat TypeFormat { get; set; }

        public string MimeType { get; set; }

        public byte[] Payload { get; set; }
    }

    /// <summary>
    /// Only a tag's records are kept here; the plugin's tag info also carries its identifier,
    /// serial number and whether it is writable, empty or supported.
    /// </summary>
    public interface ITagInfo
    {
        NFCNdefRecord[] Records { get; set; }
    }

    class TagInfo : ITagInfo
    {
        public NFCNdefRecord[] Records { get; set; } = new NFCNdefRecord[0];
    }

    public static class NFCUtils
    {
        public static byte[] EncodeToByteArray(string text) => Encoding.UTF8.GetBytes(text ?? string.Empty);
    }

    public class UserDefinedMessages
    {
        public string NFCSessionInvalidated { get; set; }
        public string NFCSessionInvalidatedButton { get; set; }
        public string NFCWritingNotSupported { get; set; }
        public string NFCDialogAlertMessage { get; set; }
        public string NFCErrorRead { get; set; }
        public string NFCErrorEmptyTag { get; set; }
        public string NFCErrorReadOnlyTag { get; set; }
        public string NFCErrorCapacityTag { get; set; }
        public string NFCErrorMissingTag { get; set; }
        public string NFCErrorMissingTagInfo { get; set; }
        public string NFCErrorNotSupportedTag { get; set; }
        public string NFCErrorNotCompliantTag { get; set; }
        public string NFCErrorWrite { get; set; }
        public string NFCSuccessRead { get; set; }
        public string NFCSuccessWrite { get; set; }
        public string NFCSuccessClear { get; set; }
    }

    public class NfcConfiguration
    {
        public UserDefinedMessages Messages { get; set; } = new UserDefinedMessages();
    }

    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

    public delegate void NdefMessagePublishedEventHandler(ITagInfo tagInfo);

    public delegate void TagDiscoveredEventHandler(ITagInfo tagInfo, bool format);

    public delegate void TagListeningStatusChangedEventHandler(bool isListening);

    public interface INFC
    {
        bool IsAvailable { get; }
        bool IsEnabled { get; }

        event NdefMessageReceivedEventHandler OnMessageReceived;
        event NdefMessagePublishedEventHandler OnMessagePublished;
        event TagDiscoveredEventHandler OnTagDiscovered;
        event TagListeningStatusChangedEventHandler OnTagListeningStatusChanged;

        void SetConfiguration(NfcConfiguration configuration);
        void StartListening();
        void StopListening();
        void StartPublishing(bool clearMessage = false);
        void StopPublishing();
        void PublishMessage(ITagInfo tagInfo, bool makeReadOnly = false);
        void ClearMessage(ITagInfo tagInfo);
    }

    public static class CrossNFC
    {
        static readonly Lazy<INFC> nfc = new Lazy<INFC>(() => new NfcGerät());

        public static INFC Current => nfc.Value;

        // The activity and its intents are the Android side of the adapter; this device needs neither.
        public static void Init(object activity) { }

        public static void OnNewIntent(object intent) { }

        public static void OnResume() { }
    }

    class NfcGerät : INFC
    {
        readonly object sperre = new object();
        bool hört;
        bool veröffentlicht;
        bool leeren;
        NfcConfiguration konfiguration = new NfcConfiguration();

        /// <summary>
        /// Both answers are fixed here, while the plugin asks the phone's NFC adapter.
        /// </summary>
        public bool IsAvailable => true;

        public bool IsEnabled => true;

        public event NdefMessageReceivedEventHandler OnMessageReceived;
        public event NdefMessagePublishedEventHandler OnMessagePublished;
        public event TagDiscoveredEventHandler OnTagDiscovered;
        public event TagListeningStatusChangedEventHandler OnTagListeningStatusChanged;

        public void SetConfiguration(NfcConfiguration configuration)
        {
            konfiguration = configuration ?? new NfcConfiguration();
        }

        public void StartListening()
        {
            bool geändert;
            lock (sperre)
            {
                geändert = !hört;
                hört = true;
            }
            if (geändert)
                OnTagListeningStatusChanged?.Invoke(true);
            TagAnhalten();
        }

        public void StopListening()
        {
            bool geändert;
            lock (sperre)
            {
                geändert = hört;
                hört = false;
            }
            if (geändert)
                OnTagListeningStatusChanged?.Invoke(false);
        }

        public void StartPublishing(bool clearMessage = false)
        {
            lock (sperre)
            {
                veröffentlicht = true;
                leeren = clearMessage;
            }
            TagAnhalten();
        }

        public void StopPublishing()
        {
            lock (sperre)
                veröffentlicht = false;
        }

        /// <summary>
        /// makeReadOnly is ignored here, while the plugin makes the tag read-only after writing.
        /// </summary>
        public void PublishMessage(ITagInfo tagInfo, bool makeReadOnly = false)
        {
            TagSchreiben(tagInfo?.Records ?? new NFCNdefRecord[0]);
            Console.WriteLine($"[Gerät] NFC-Tag: {konfiguration.Messages?.NFCSuccessWrite ?? "geschrieben"}");
            OnMessagePublished?.Invoke(tagInfo);
        }

        /// <summary>
        /// The given tag only goes to the event here; the one tag file is emptied whichever tag is
        /// passed.
        /// </summary>
        public void ClearMessage(ITagInfo tagInfo)
        {
            TagSchreiben(new NFCNdefRecord[0]);
            Console.WriteLine($"[Gerät] NFC-Tag: {konfiguration.Messages?.NFCSuccessClear ?? "geleert"}");
            OnMessagePublished?.Invoke(tagInfo);
        }

        /// <summary>
        /// The user holds the tag to the phone: a moment after listening and publishing have both started,
        /// the tag is discovered on the main thread.
        /// </summary>
        void TagAnhalten()
        {
            lock (sperre)
            {
                if (!hört || !veröffentlicht)
                    return;
            }
            Task.Run(async () =>
            {
                await Task.Delay(200);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    bool format;
                    lock (sperre)
                    {
                        if (!hört || !veröffentlicht)
                            return;
                        format = leeren;
                    }
                    OnTagDiscovered?.Invoke(TagLesen(), format);
                });
            });
        }

        static string TagDatei => Path.Combine(Gerätespeicher.Ordner("NFC"), "Tag.txt");

        static ITagInfo TagLesen()
        {
            var tag = new TagInfo();
            if (File.Exists(TagDatei))
            {
                tag.Records = File.ReadAllLines(TagDatei, Encoding.UTF8)
                    .Where(z => z.Length > 0)
                    .Select(z => z.Split('\t'))
                    .Select(t => new NFCNdefRecord
                    {
                        TypeFormat = Enum.TryParse(t[0], out NFCNdefTypeFormat f) ? f : NFCNdefTypeFormat.Unknown,
                        MimeType = t.Length > 1 && t[1].Length > 0 ? t[1] : null,
                        Payload = Encoding.UTF8.GetBytes(t.Length > 2 ? t[2] : string.Empty)
                    })
                    .ToArray();
            }
            return tag;
        }

        static void TagSchreiben(NFCNdefRecord[] records)
        {
            var text = new StringBuilder();
            foreach (NFCNdefRecord r in records.Where(r => r != null))
                text.Append(r.TypeFormat).Append('\t').Append(r.MimeType).Append('\t')
                    .Append(Encoding.UTF8.GetString(r.Payload ?? new byte[0])).Append('\n');
            File.WriteAllText(TagDatei, text.ToString(), new UTF8Encoding(false));
        }
    }
}
