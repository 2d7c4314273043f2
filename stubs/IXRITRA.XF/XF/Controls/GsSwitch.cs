// Stand-in for the maker's IXRITRA.XF.Controls.GsSwitch, GsSwitchCell and GsCheckBox (IXRITRA.XF library):
// a Xamarin.Forms Switch, a table cell holding a text and a switch, and a switch with its caption.
using System;
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsSwitch : Switch
    {
    }

    /// <summary>Tabellenzeile mit Text und Schalter; der Schalter ist über <see cref="Switch"/> erreichbar.</summary>
    public class GsSwitchCell : ViewCell
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(GsSwitchCell), null,
                propertyChanged: (b, o, n) => ((GsSwitchCell)b).Label.Text = (string)n);

        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(GsSwitchCell), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((GsSwitchCell)b).Switch.IsToggled = (bool)n);

        public GsSwitchCell()
        {
            Label = new GsLabel(NamedSize.Medium) { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            Switch = new GsSwitch { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };
            Switch.Toggled += (s, e) => IsToggled = e.Value;
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 0),
                Children = { Label, Switch },
            };
        }

        public GsLabel Label { get; }

        public GsSwitch Switch { get; }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }
    }

    /// <summary>Ankreuzfeld: ein Schalter (<see cref="checkBox"/>) mit Beschriftung (<see cref="lblBezeichnung"/>).</summary>
    public class GsCheckBox : ContentView
    {
        public readonly GsSwitch checkBox;
        public readonly GsLabel lblBezeichnung;

        public event EventHandler<ToggledEventArgs> Checked_Changed;

        public GsCheckBox()
        {
            checkBox = new GsSwitch { VerticalOptions = LayoutOptions.Center };
            lblBezeichnung = new GsLabel(NamedSize.Medium) { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            checkBox.Toggled += (s, e) => Checked_Changed?.Invoke(this, e);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { checkBox, lblBezeichnung },
            };
        }

        public bool IsChecked
        {
            get => checkBox.IsToggled;
            set => checkBox.IsToggled = value;
        }

        public string Text
        {
            get => lblBezeichnung.Text;
            set => lblBezeichnung.Text = value;
        }
    }
}
