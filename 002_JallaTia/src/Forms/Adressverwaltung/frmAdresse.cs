/*
 * A page whose whole content is a new ctrlAdresse, titled from the Titel_Adresse text constant;
 * callers set its BindingContext.
 */
using Xamarin.Forms;

namespace JallaTia.Forms.Adressverwaltung
{
    public class frmAdresse : ContentPage
    {
        public frmAdresse()
        {
            Title = Konstanten.Texte.Titel_Adresse;
            Content = new ctrlAdresse();
        }
    }
}
