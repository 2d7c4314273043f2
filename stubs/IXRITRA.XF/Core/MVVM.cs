// Stand-in for the maker's MVVM base class (IXRITRA.Funktionen.MVVM.gsBindableBase).
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXRITRA.Funktionen.MVVM
{
    public partial class gsBindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T speicher, T wert, [CallerMemberName] string eigenschaft = null)
        {
            if (EqualityComparer<T>.Default.Equals(speicher, wert))
                return false;
            speicher = wert;
            RaisePropertyChanged(eigenschaft);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string eigenschaft = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(eigenschaft));
    }
}
