// Stand-in for Plugin.SimpleAudioPlayer (Android build: MediaPlayer over the app's assets). This device has no
// loudspeaker: a sound loads and "plays" without anything being heard.
using System;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(string fileName);

        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        static readonly Lazy<ISimpleAudioPlayer> player = new Lazy<ISimpleAudioPlayer>(() => new StummerPlayer());

        public static ISimpleAudioPlayer Current => player.Value;

        class StummerPlayer : ISimpleAudioPlayer
        {
            public bool Load(string fileName)
            {
                return true;
            }

            public void Play() { }
        }
    }
}
