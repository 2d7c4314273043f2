using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JallaTia.Forms.Adressverwaltung
{
    /// <summary>
    /// Named group of address loaders for a grouped list display.
    /// </summary>
    public class AdressLaderGruppe : ObservableCollection<AdressNachlader>
    {
        public string Gruppe { get; set; }

        public AdressLaderGruppe()
        {
        }

        public AdressLaderGruppe(string Gruppe)
        {
            this.Gruppe = Gruppe;
        }

        /// <summary>
        /// The Adressen argument is not added; the group starts empty.
        /// </summary>
        public AdressLaderGruppe(string Gruppe, List<AdressNachlader> Adressen)
        {
            this.Gruppe = Gruppe;
        }
    }
}
