// Stand-in for DevExpress.XamarinForms.Popup.DXPopup: a ContentView placed in the page's layout that is visible
// only while IsOpen (the popup convention of the headless screen for popups inside the page tree).
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Popup
{
    public enum PopupVerticalAlignment
    {
        Center,
        Bottom
    }

    public enum PopupHorizontalAlignment
    {
        Center,
        Stretch
    }

    public class DXPopup : ContentView
    {
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(DXPopup), false, BindingMode.TwoWay,
                propertyChanged: (b, alt, neu) => ((DXPopup)b).IsVisible = (bool)neu);

        public DXPopup()
        {
            IsVisible = false;
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool AllowScrim { get; set; } = true;

        public PopupVerticalAlignment VerticalAlignment { get; set; } = PopupVerticalAlignment.Center;

        public PopupHorizontalAlignment HorizontalAlignment { get; set; } = PopupHorizontalAlignment.Center;

        public CornerRadius CornerRadius { get; set; }
    }
}
