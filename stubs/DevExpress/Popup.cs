// Stand-in for DevExpress.XamarinForms.Popup.DXPopup: a ContentView placed in the page's layout that is visible
// only while IsOpen (the popup convention of the headless screen for popups inside the page tree).
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Popup
{
    public enum PopupVerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum PopupHorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public class DXPopup : ContentView
    {
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(DXPopup), false, BindingMode.TwoWay,
                propertyChanged: (b, alt, neu) => ((DXPopup)b).IsVisible = (bool)neu);

        public static readonly BindableProperty AllowScrimProperty =
            BindableProperty.Create(nameof(AllowScrim), typeof(bool), typeof(DXPopup), true);

        public static readonly BindableProperty VerticalAlignmentProperty =
            BindableProperty.Create(nameof(VerticalAlignment), typeof(PopupVerticalAlignment), typeof(DXPopup), PopupVerticalAlignment.Center);

        public static readonly BindableProperty HorizontalAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalAlignment), typeof(PopupHorizontalAlignment), typeof(DXPopup), PopupHorizontalAlignment.Center);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(DXPopup), default(CornerRadius));

        public DXPopup()
        {
            IsVisible = false;
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool AllowScrim
        {
            get => (bool)GetValue(AllowScrimProperty);
            set => SetValue(AllowScrimProperty, value);
        }

        public PopupVerticalAlignment VerticalAlignment
        {
            get => (PopupVerticalAlignment)GetValue(VerticalAlignmentProperty);
            set => SetValue(VerticalAlignmentProperty, value);
        }

        public PopupHorizontalAlignment HorizontalAlignment
        {
            get => (PopupHorizontalAlignment)GetValue(HorizontalAlignmentProperty);
            set => SetValue(HorizontalAlignmentProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
