// Stands in for the Android host's launch of the app: compiled into the app (001), it hands the app's assembly and
// the command line (--extra NAME=VALUE) to the Android stand-in, which starts it as Android would.
namespace JallaTia.Droid
{
    public static class Programm
    {
        public static int Main(string[] args)
        {
            int rc = Android.App.Startprogramm.Starten(typeof(Programm).Assembly, args);
            System.Environment.Exit(rc);
            return rc;
        }
    }
}
