#nullable disable
using IXRITRA.Logging;
using IXRITRA.XF.Forms.Progress;
using Plugin.NFC;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static JallaTia.KonstantenUndFunktionen;
using static Plugin.NFC.CrossNFC;

namespace JallaTia.Forms.Mitarbeiterzeitkonto
{
#pragma warning disable IDE1006 // Naming Styles
    /// <summary>
    /// Writes one booking link onto an NFC tag. Start returns true once the write was published and
    /// false on cancel, Close or when listening stops. The completion source is set only once, so
    /// an instance serves a single write.
    /// </summary>
    public class NfcTagErsteller
    {
        frmProgress Progress;
        Serilog.ILogger log = Serilog.Log.ForContext<NfcTagErsteller>();
        /// <summary>
        /// Completed by whichever path ends the session first: publish (true), cancel via the
        /// timer, listening stopped, or Close (false). Later paths leave the result as it is.
        /// </summary>
        System.Threading.Tasks.TaskCompletionSource<bool> TaskCompletionSource = new System.Threading.Tasks.TaskCompletionSource<bool>();
        System.Threading.CancellationTokenSource CancellationTokenSource = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// Polls the cancellation token every 100 ms, because frmProgress only receives the token
        /// source and gives no callback.
        /// </summary>
        System.Timers.Timer tmr = new System.Timers.Timer(100);
        public NfcTagErsteller()
        {
            log.TraceStart(".ctor");

            // Replaces the plugin's texts, globally for CrossNFC.Current, with German messages for
            // the system dialogs and errors.
            CrossNFC.Current.SetConfiguration(new Plugin.NFC.NfcConfiguration { Messages = new Plugin.NFC.UserDefinedMessages { NFCSessionInvalidated = "Session ungültig", NFCSessionInvalidatedButton = "OK", NFCWritingNotSupported = "Das Schreiben von NFC-TAGs wird auf diesem Gerät nicht unterstützt", NFCDialogAlertMessage = "Bitte berühen Sie mit Ihrem Handy Ihren NFC-Tag", NFCErrorRead = "Lesefehler. Versuchen Sie es nochmal", NFCErrorEmptyTag = "Dieses Tag ist leer", NFCErrorReadOnlyTag = "Dieses Tag ist nicht beschreibbar", NFCErrorCapacityTag = "Die Kapazität dieses NFC-Tag ist zu gering", NFCErrorMissingTag = "Keine NFC-Tags gefunden", NFCErrorMissingTagInfo = "Keine Informationen auf dem Tag zu schreiben", NFCErrorNotSupportedTag = "Dieser NFC-Tag wird nicht unterstützt", NFCErrorNotCompliantTag = "Dieses Tag ist nicht NDEF-kompatibel", NFCErrorWrite = "Keine Informationen auf dem Tag zu schreiben", NFCSuccessRead = "Lesen erfolgreich", NFCSuccessWrite = "Schreiben erfolgreich", NFCSuccessClear = "Erfolgreich geleert" } });

            // The handler is attached here; Start starts the timer.
            tmr.Elapsed += Tmr_Elapsed;
            Progress = new frmProgress(CancellationTokenSource);
            // Subscribes on the main thread. The matching unsubscribes in CloseIntern run there
            // too, so adds and removes are never interleaved across threads.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
                CrossNFC.Current.OnMessagePublished += Current_OnMessagePublished;
                CrossNFC.Current.OnTagDiscovered += Current_OnTagDiscovered;
                CrossNFC.Current.OnTagListeningStatusChanged += Current_OnTagListeningStatusChanged;
            });
        }

        /// <summary>
        /// Listening can stop from outside, for example when the system NFC dialog is dismissed.
        /// Tearing down here keeps the progress popup from staying open. This path completes
        /// Start's task with false unless it has already completed.
        /// </summary>
        private void Current_OnTagListeningStatusChanged(bool isListening)
        {
            if (isListening == false) { TaskCompletionSource.TrySetResult(false); CloseIntern(); }
        }

        private void Tmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Cancellation completes the task with false before teardown, so Start's caller is
            // never left waiting.
            if (CancellationTokenSource.IsCancellationRequested)
            {
                log.Debug("Abbruch durch CancellationTokenSource");
                TaskCompletionSource.TrySetResult(false);
                CloseIntern();
            }
        }

        /// <summary>
        /// Listening must run before publishing can deliver OnTagDiscovered. Both plugin calls are
        /// queued to the main thread, so the progress popup may show before they take effect.
        /// </summary>
        public async Task<bool> Start()
        {
            log.TraceStart(nameof(Start));
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CrossNFC.Current.StartListening();
                CrossNFC.Current.StartPublishing(false);
            });
            Progress.Titel = "Bitte berühen Sie mit Ihrem Handy Ihren NFC-Tag";
            Progress.Show();
            tmr.Start();
            return await TaskCompletionSource.Task;
        }

        /// <summary>
        /// format is true when the plugin asks to format the tag. Then the tag is cleared instead
        /// of written.
        /// </summary>
        private void Current_OnTagDiscovered(ITagInfo tagInfo, bool format)
        {
            try
            {
                log.TraceStart(nameof(Current_OnTagDiscovered));
                log.Debug("Format {0}", format);
                // The server setting is appended with its trailing slashes removed, so the link is
                // built the same way whatever the setting ends with.
                NFCNdefRecord record =
                new NFCNdefRecord
                {
                    TypeFormat = NFCNdefTypeFormat.Uri,
                    Payload = NFCUtils.EncodeToByteArray("https://nfc-booking.example/?cn=" + Konstanten.Einstellung.JallaTiaServer.TrimEnd('/') + "&toggle=1")
                };
                // Replaces every record on the tag with this single one.
                tagInfo.Records = new[] { record };
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    if (format) { CrossNFC.Current.ClearMessage(tagInfo); } else { CrossNFC.Current.PublishMessage(tagInfo, false); }
                });
            }
            catch (Exception e) { log.Error(e); }
        }

        /// <summary>
        /// Completes with true first, then gives the sound and vibration feedback, then tears down.
        /// </summary>
        private void Current_OnMessagePublished(ITagInfo tagInfo)
        {
            log.TraceStart(nameof(Current_OnMessagePublished));
            TaskCompletionSource.TrySetResult(true);
            Beep();
            Vibration.Vibrate();
            CloseIntern();
        }

        private void Current_OnMessageReceived(ITagInfo tagInfo)
        { //ich will den Tag nicht lesen ?!?
        }

        public void Close()
        {
            log.TraceStart(nameof(Close));
            TaskCompletionSource.TrySetResult(false);
            CloseIntern();
        }

        /// <summary>
        /// Safe to call more than once: the popup and the timer are released only while they are
        /// non-null.
        /// </summary>
        void CloseIntern()
        {
            log.TraceStart(nameof(CloseIntern));
            if (Progress != null) { Progress.Close(); Progress.Dispose(); Progress = null; }
            if (tmr != null) { tmr.Stop(); tmr.Dispose(); tmr = null; }
            // The listening-status handler is not removed, so this instance still reacts to later
            // status changes. CloseIntern is guarded against repeat calls.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CrossNFC.Current.StopPublishing();
                CrossNFC.Current.StopListening();
                CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
                CrossNFC.Current.OnMessagePublished -= Current_OnMessagePublished;
                CrossNFC.Current.OnTagDiscovered -= Current_OnTagDiscovered;
            });
        }
    }
#pragma warning restore IDE1006 // Naming Styles
}
