/*
 * A plain settable data holder that pairs two texts, two image sources and two commands with a
 * boolean flag and an untyped payload object; it has no behaviour of its own.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace JallaTia.Forms.Adressverwaltung
{
    public class KommunikationsMittelAuswahl
    {
        public string Bezeichnung1 { get; set; }
        public string Bezeichnung2 { get; set; }

        public ImageSource Icon { get; set; }
        public ImageSource Icon2 { get; set; }
        public bool IncognitoCall { get; set; }

        public ICommand Command { get; set; }
        public ICommand Command2 { get; set; }

        public object Data { get; set; }
    }
}
