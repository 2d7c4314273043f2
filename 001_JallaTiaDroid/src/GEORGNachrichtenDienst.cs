using Android.App;
using Android.Content;
using Firebase.Messaging;
using Serilog;

namespace JallaTia.Droid
{
    /// <summary>
    /// Receives the push messages of the subscribed topics (user token, license ID). A message with
    /// a name and a number becomes the call notification.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class GEORGNachrichtenDienst : FirebaseMessagingService
    {
        internal static ILogger log = IXRITRA.Logging.SerilogExtension.Logger.ForContext<GEORGNachrichtenDienst>();

        public override void OnMessageReceived(RemoteMessage message)
        {
            GEORGNachrichtenDienst.log.Information("Nachricht empfangen.");
            if (message.Data.TryGetValue("Name", out string Name) && message.Data.TryGetValue("Nummer", out string Nummer))
            {
                JallaTia.KonstantenUndFunktionen.TelefonierenBenachrichtiung(Name, Nummer);
            }
        }
    }
}
