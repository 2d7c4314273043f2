/*
 * Wraps a content view in a paper-sheet look: a rounded content frame drawn over a 100-unit header
 * band, whose colour is bound to "Farbe" on the binding context. Content is forwarded straight to
 * the inner frame. The frame's margin depends on the device: 25 on tablets and 12 on phones. When
 * TabletSinglePage is on, tablets in landscape get wide side margins. That layout is worked out
 * again when the content is set, when the flag is set and whenever the main display info changes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using JallaTia.Converter;
using IXRITRA.XF.Controls;

namespace JallaTia.Forms.Controls
{
    /// <summary>
    /// A child written inside this control in XAML goes to Content and so into the inner frame, not
    /// into the grid.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class GsDORRENIXPapierHintergrund : Grid
    {
        GsDORRENIXContentFrame pnlBlatt;
        Frame HintergrundHighlight;

        /// <summary>
        /// Reads and writes the inner frame's content, so pnlBlatt must already exist; BuildView in
        /// the parameterless constructor creates it.
        /// </summary>
        public View Content
        {
            get { return pnlBlatt.Content; }
            set
            {
                pnlBlatt.Content = value;

                DoTabletSinglePage();
            }
        }

        private void BuildView()
        {
            BackgroundColor = Konstanten.Farben.ContentPageBackground;
            Margin = new Thickness(0, 0, 0, 0);
                        
            // Both children span both rows. The band is top-aligned with a height of 100, so it
            // sits behind the frame's upper edge.
            this.RowDefinitions.Add(new RowDefinition { Height = 60 });
            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            HintergrundHighlight = new Frame();
            HintergrundHighlight.HeightRequest = 100;            
            HintergrundHighlight.CornerRadius = 0;
            Binding bd = new Binding();
            bd.Path = "Farbe";
            bd.FallbackValue = Konstanten.Farben.ContentPageBackground01;
            bd.Mode = BindingMode.OneWay;
            bd.Converter = new ColorConverter();
            // The colour comes from the "Farbe" property of the binding context, converted by
            // ColorConverter. The fallback colour is used when that value can't be resolved.
            HintergrundHighlight.SetBinding(VisualElement.BackgroundColorProperty, bd);
            HintergrundHighlight.VerticalOptions = LayoutOptions.Start;
            Grid.SetRowSpan(HintergrundHighlight, 2);
            this.Children.Add(HintergrundHighlight);

            pnlBlatt = new GsDORRENIXContentFrame();
            pnlBlatt.CornerRadius = 10;
            if (IXRITRA.XF.Funktionen.Betriebssystem.IstTablet())
            {
                pnlBlatt.Margin = new Thickness(25, 25, 25, 25);
            }
            else
            {
                pnlBlatt.Margin = new Thickness(12, 12, 12, 12);
            }
            
            Grid.SetRowSpan(pnlBlatt, 2);            
            this.Children.Add(pnlBlatt);
        }

        /// <summary>
        /// Flattens the sheet: no corners, no border, no band and no margin. If TabletSinglePage is
        /// on, a later display change on a tablet sets the margin again.
        /// </summary>
        public void OhneHintergrundAnsicht()
        {
            pnlBlatt.CornerRadius = 0;
            pnlBlatt.BorderColor = Color.Transparent;
            HintergrundHighlight.IsVisible = false;
            pnlBlatt.Margin = new Thickness(0, 0, 0, 0);
        }
        public GsDORRENIXPapierHintergrund()
        {
            BuildView();

            // Static event: it holds this control only weakly, so a closed page's control can be
            // collected; the handler removes itself at the first display change after that.
            var schwacheReferenz = new WeakReference<GsDORRENIXPapierHintergrund>(this);
            // Declared as null first so the lambda can refer to itself when it unsubscribes.
            EventHandler<DisplayInfoChangedEventArgs> handler = null;
            handler = (sender, e) =>
            {
                if (schwacheReferenz.TryGetTarget(out var hintergrund))
                    hintergrund.DeviceDisplay_MainDisplayInfoChanged(sender, e);
                else
                    DeviceDisplay.MainDisplayInfoChanged -= handler;
            };
            DeviceDisplay.MainDisplayInfoChanged += handler;
        }

        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            DoTabletSinglePage();
        }

        private void DoTabletSinglePage()
        {
            // Does nothing without content, with the flag off, or on a phone. Example: a tablet in
            // landscape gets margins of 200 left and right and 25 top and bottom; in portrait it
            // gets 25 all round.
            if (Content != null && _TabletSinglePage)
            {
                if (IXRITRA.XF.Funktionen.Betriebssystem.IstTablet())
                {
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        pnlBlatt.Margin = new Thickness(200, 25, 200, 25);
                    }
                    else
                    {
                        pnlBlatt.Margin = new Thickness(25, 25, 25, 25);
                    }
                }
            }

        }

        bool _TabletSinglePage = false;
        public bool TabletSinglePage
        {
            set
            {
                _TabletSinglePage = value;
                DoTabletSinglePage();
            }
            get { return _TabletSinglePage; }
        }
        /// <summary>
        /// Content is set while the flag is still false, so that call changes nothing. Setting the
        /// flag afterwards applies the tablet layout once.
        /// </summary>
        public GsDORRENIXPapierHintergrund(View ContentView, bool TabletSinglePage) : this()
        {
            Content = ContentView;
            this.TabletSinglePage = TabletSinglePage;
        }

        public static GsDORRENIXPapierHintergrund Erstellen(View ContentView, bool TabletSinglePage = false)
        {
            return new GsDORRENIXPapierHintergrund(ContentView, TabletSinglePage);
        }

        /// <summary>
        /// The rectangle (0, 0, 1, 1) with all flags proportional makes the sheet fill the whole
        /// AbsoluteLayout.
        /// </summary>
        public static AbsoluteLayout ErstellenAlsAbsolutLayout(View ContentView, bool TabletSinglePage = false)
        {
            AbsoluteLayout layout = new AbsoluteLayout();

            GsDORRENIXPapierHintergrund ph = new GsDORRENIXPapierHintergrund(ContentView, TabletSinglePage);
            layout.Children.Add(ph, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            return layout;
        }
    }
}
