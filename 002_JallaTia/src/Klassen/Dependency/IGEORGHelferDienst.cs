/*
 * Declares platform services that shared code calls for storage paths, APK installation, location,
 * GPS tracking, gallery display, phone calls and screen orientation.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace JallaTia.Klassen.Dependency
{
	public interface IGEORGHelferDienst
	{
		string GetExternalStoragePath();

		Task ApkInstallieren();

		void DateiSystemAktualisieren(string[] Pfad);

		Task<Location> GetLocationAsync();
		void GalleryZeigen(string Pfad);
		void GPSTrackerStarten();
		void GPSTrackerStoppen();
		void TelefonierenBenachrichtiung(string Name, string Nummer);

		void TelefonnummerWählen(string Nummer);

		int GetScreenOrientation();
	}
}
