/*
 * Holds address loaders together with a group heading string; as an ObservableCollection it raises
 * change notifications when loaders are added or removed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JallaTia.Forms.Adressverwaltung
{
    public class AdressLaderGruppe : ObservableCollection<AdressNachlader>
    {
        public string Gruppe { get; set; }

        /// <summary>
        /// Leaves Gruppe null until it is set.
        /// </summary>
        public AdressLaderGruppe()
        {
        }

        public AdressLaderGruppe(string Gruppe)
        {
            this.Gruppe = Gruppe;
        }

        /// <summary>
        /// The group starts with the given address loaders.
        /// </summary>
        public AdressLaderGruppe(string Gruppe, List<AdressNachlader> Adressen) : base(Adressen)
        {
            this.Gruppe = Gruppe;
        }
    }
}
