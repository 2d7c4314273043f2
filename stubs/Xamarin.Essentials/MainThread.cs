// Stand-in for Xamarin.Essentials.MainThread (Android build: the Looper's main thread). It runs on the main loop
// of the platform through Xamarin.Forms' Device (the platform's PlatformServices). Before a platform is set up
// (no PlatformServices) there is no loop, and the action runs at once on the calling thread.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => Device.PlatformServices == null || !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Device.BeginInvokeOnMainThread(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            if (IsMainThread)
            {
                action();
                return Task.CompletedTask;
            }

            var fertig = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    fertig.SetResult(true);
                }
                catch (Exception ex)
                {
                    fertig.SetException(ex);
                }
            });
            return fertig.Task;
        }
    }
}
