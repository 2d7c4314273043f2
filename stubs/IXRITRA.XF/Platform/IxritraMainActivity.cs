// Stands in for the maker's IXRITRA.XF.Platform.GoogleAndroid.IxritraMainActivity: the base activity of the maker's
// Android apps, a Xamarin.Forms AppCompat activity (its lifecycle comes from the Android stand-in).
namespace IXRITRA.XF.Platform.GoogleAndroid
{
    public class IxritraMainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
    }
}
