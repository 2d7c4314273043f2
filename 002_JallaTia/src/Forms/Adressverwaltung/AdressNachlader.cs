/*
 * Represents one address list entry whose data may arrive later. Built from an id and a
 * connection, it holds only the Id until Nachladen fetches the address and fills both display
 * lines. Built from an address, it has its data at once and Id is -1. Icon depends on the address
 * kind and Highlight.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using JallaTia.Data.Datenrücktransport;
using IXRITRA.Funktionen.MVVM;
using JallaTia.Data.Datenhaltung.DORRENIX_Adresse;

namespace JallaTia.Forms.Adressverwaltung
{
    public class AdressNachlader : gsBindableBase
    {
        public string Gruppe { get; set; } = "Adresse";

        private string _Bezeichnung1 = string.Empty;
        private string _Bezeichnung2 = string.Empty;

        /// <summary>
        /// The connection is used only by Nachladen. It is null for loaders built from an address,
        /// so Nachladen never fetches for them.
        /// </summary>
        private GEORG_Connect rs;

        /// <summary>
        /// In this form Adresse stays null and both display lines stay empty until Nachladen runs.
        /// </summary>
        public AdressNachlader(int AdrId, GEORG_Connect rs, string Gruppe)
        {
            this.Gruppe = Gruppe;
            Id = AdrId;
            this.rs = rs;
        }

        public AdressNachlader(DORRENIX_Adresse Adresse, string Gruppe)
        {
            Id = -1;
            this.Adresse = Adresse;
            this.Gruppe = Gruppe;
            rs = null;
            // Both display lines are derived from the address, so Adresse and its Anschrift must
            // be non-null here.
            Bezeichnung1 = Adresse.ToString();
            Bezeichnung2 = Adresse.Anschrift.getAnrschriftAlsOneLine();
        }

        public AdressNachlader(DORRENIX_Adresse Adresse, string Bezeichnung1, string Bezeichnung2, string Status, string Gruppe)
            : this(Adresse, Bezeichnung1, Bezeichnung2, Status, Gruppe, false)
        {
        }

        /// <summary>
        /// The caller supplies the display lines and Status; nothing is derived from the address.
        /// </summary>
        public AdressNachlader(DORRENIX_Adresse Adresse, string Bezeichnung1, string Bezeichnung2, string Status, string Gruppe, bool Highlight)
        {
            Id = -1;
            this.Adresse = Adresse;
            rs = null;
            this.Bezeichnung1 = Bezeichnung1;
            this.Bezeichnung2 = Bezeichnung2;
            this.Status = Status;
            this.Gruppe = Gruppe;
            this.Highlight =Highlight;
        }

        public int Id { get; set; }

        public DORRENIX_Adresse Adresse { get; set; }

        public string Status { get; set; }

        public bool Highlight { get; set; }

        public ImageSource Icon
        {
            get
            {
                // With no address, including an id-built loader not yet loaded, no icon is
                // returned. Highlight changes only the legal-person icon, and unknown kinds fall
                // back to the single-person icon.
                if (Adresse != null)
                    switch (Adresse.AdressArt)
                    {
                        case DORRENIX_Adresse.eAdressArt.einPersonenAdresse:
                            return Konstanten.Icons.AdrvEinePerson.Farbig;

                        case DORRENIX_Adresse.eAdressArt.zweiPersonenAdresse:
                            return Konstanten.Icons.AdrvZweiPerson.Farbig;

                        case DORRENIX_Adresse.eAdressArt.juristischePerson:
                            if (Highlight)
                                return Konstanten.Icons.AdrvJuristischePerson_Highlight.Farbig;
                            return Konstanten.Icons.AdrvJuristischePerson.Farbig;

                        default:
                            return Konstanten.Icons.AdrvEinePerson.Farbig;
                    }
                return null;
            }
        }

        public string Bezeichnung1
        {
            get { return _Bezeichnung1; }
            set { SetProperty(ref _Bezeichnung1, value, "Bezeichnung1"); }
        }

        public string Bezeichnung2
        {
            get { return _Bezeichnung2; }
            set { SetProperty(ref _Bezeichnung2, value, "Bezeichnung2"); }
        }

        public async Task Nachladen()
        {
            // Fetches only when no address is present and a connection exists, so a second call
            // after a successful load does nothing.
            if ((Adresse == null) && (rs != null))
            {
                Adresse = await rs.Adressverwaltung.GetAdresseAsync(Id);
                if (Adresse != null)
                {
                    Bezeichnung1 = Adresse.ToString();
                    Bezeichnung2 = Adresse.Anschrift.getAnrschriftAlsOneLine();
                }
                // Raised even when the fetch returns null, because Adresse itself raises no
                // notification and Icon reads it.
                RaisePropertyChanged("Icon");
            }
        }
    }
}
