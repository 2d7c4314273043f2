/*
 * Receives the system boot-completed broadcast through an enabled, exported receiver; the
 * OnReceive handler has an empty body and takes no action.
 */
using Android.App;
using Android.Content;

namespace JallaTia.Droid
{
    //Start bei Systemstart = BOOT_COMPLETED
    [BroadcastReceiver(Enabled = true, Exported = true)]
    //http://developer.android.com/reference/android/content/Intent.html#ACTION_BOOT_COMPLETED
    [IntentFilter(new[] { Android.Content.Intent.ActionBootCompleted })]
    class GEORGStartOnBoot : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
        }
    }
}
