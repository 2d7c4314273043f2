// Stands in for Android.App's notifications (NotificationManager, NotificationChannel, Notification, PendingIntent)
// and AndroidX.Core.App.NotificationCompat: posted notifications are kept and printed as one device line each.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000,
        Immutable = 0x04000000, Mutable = 0x02000000,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool Ongoing { get; internal set; }
    }

    public class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, Notification notification) { Id = id; Notification = notification; }
        public int Id { get; }
        public Notification Notification { get; }
    }

    /// <summary>Channels and posted notifications of the app.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> _Kanaele = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, Notification> _Aktive = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_Kanaele)
            {
                // An existing channel keeps its importance, as on the device.
                if (!_Kanaele.ContainsKey(channel.Id))
                    _Kanaele[channel.Id] = channel;
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_Kanaele) return _Kanaele.TryGetValue(channelId, out var k) ? k : null;
        }

        public void Notify(int id, Notification notification)
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O && GetNotificationChannel(notification.ChannelId) == null)
            {
                Console.WriteLine($"[Gerät] Benachrichtigung verworfen, kein Kanal {notification.ChannelId}");
                return;
            }
            lock (_Aktive) _Aktive[id] = notification;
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
            lock (_Aktive) return _Aktive.Select(p => new StatusBarNotification(p.Key, p.Value)).ToArray();
        }
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, PendingIntentFlags flags) { Intent = intent; Flags = flags; }

        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S
                && (flags & (PendingIntentFlags.Immutable | PendingIntentFlags.Mutable)) == 0)
                throw new ArgumentException("Targeting S+ requires that one of FLAG_IMMUTABLE or FLAG_MUTABLE be specified");
            return new PendingIntent(intent, flags);
        }

        public void Send() => Aktivitaeten.Starten(Intent);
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

            public Builder(Context context, string channelId) { _N.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { _N.Title = title; return this; }
            public Builder SetContentText(string text) { _N.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { _N.SmallIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _N.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) { _N.Ongoing = ongoing; return this; }

            public Notification Build()
            {
                if (_N.SmallIcon == 0)
                    throw new ArgumentException("Invalid notification (no valid small icon)");
                return _N;
            }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
