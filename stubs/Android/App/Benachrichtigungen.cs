// Stands in for Android.App's notifications (NotificationManager, NotificationChannel, Notification, PendingIntent)
// and AndroidX.Core.App.NotificationCompat: posted notifications are kept and printed as one device line each.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance { Low = 2 }

    public enum NotificationVisibility { Public = 1 }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, Immutable = 0x04000000 }

    /// <summary>The app creates its channels before it posts on them; the stand-in shows no channel settings.</summary>
    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }

        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
    }

    public class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(Notification notification) { Notification = notification; }
        public Notification Notification { get; }
    }

    /// <summary>The posted notifications of the app.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<int, Notification> _Aktive = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
            lock (_Aktive)
            {
                _Aktive[id] = notification;
            }
            Console.WriteLine($"[Gerät] Benachrichtigung: {notification.Title}: {notification.Text}");
        }

        public void Cancel(int id)
        {
            Notification n;
            lock (_Aktive)
            {
                if (!_Aktive.TryGetValue(id, out n))
                    return;
                _Aktive.Remove(id);
            }
            Console.WriteLine($"[Gerät] Benachrichtigung entfernt: {n.Title}");
        }

        public StatusBarNotification[] GetActiveNotifications()
        {
            lock (_Aktive)
            {
                return _Aktive.Values.Select(n => new StatusBarNotification(n)).ToArray();
            }
        }
    }

    /// <summary>What a tap on a notification would start; nothing taps one on the stand-in device.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent();
    }
}

namespace AndroidX.Core.App
{
    using Android.App;

    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification _N = new Notification();

            public Builder(Context context, string channelId) { }

            public Builder SetContentTitle(string title)
            {
                _N.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _N.Text = text;
                return this;
            }

            // Icon, tap target and ongoing mark are drawn on a real device only.
            public Builder SetSmallIcon(int icon) { return this; }
            public Builder SetContentIntent(PendingIntent intent) { return this; }
            public Builder SetOngoing(bool ongoing) { return this; }

            public Notification Build() => _N;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
