// Stand-in for Plugin.XF.AppInstallHelper (Android build: installs an APK through the package installer).
// Installing is a device action: it prints one line, "[Gerät] App installieren: <apk>".
using System;
using System.Threading.Tasks;

namespace Plugin.XF.AppInstallHelper
{
    public static class InstallationHelper
    {
        // The file provider authority is the Android side of handing the APK over; this device needs none.
        public static void Init(string fileProviderAuthority) { }

        // The installer's answers come back as intents on Android; this device answers none.
        public static void OnNewIntent(object intent) { }

        public static Task InstallApkAsync(string apkPath)
        {
            Console.WriteLine($"[Gerät] App installieren: {apkPath}");
            return Task.CompletedTask;
        }
    }
}
