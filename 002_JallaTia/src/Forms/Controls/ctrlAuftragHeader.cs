/*
 * Builds a header strip that shows the current order's number from the binding context, and in the
 * large variant also its order types and a two-row grid of labels. Left and right swipes anywhere
 * on the strip call DORRENIXAuftragsprojektmanager.Instanz to move forward or back through orders.
 * Each time the binding context changes, CheckLabels re-applies colour, size and truncation
 * settings to whichever optional labels were created.
 */
using JallaTia.Manager;
using IXRITRA.XF.Controls;
using Xamarin.Forms;
using Farben = JallaTia.Konstanten.Farben;

namespace JallaTia.Forms.Controls
{
    internal class ctrlAuftragHeader : StackLayout
    {
        private GsLabel lblGEORGAuftragsnummer;
        private GsLabel lblAuftragsarten;

        private GsLabel lbl1;
        private GsLabel lbl2;
        private BoxView bvAuftragsFarbe;

        private SwipeGestureRecognizer SwipeL;
        private SwipeGestureRecognizer SwipeR;

        /// <summary>
        /// Creating the header without arguments gives the large variant, because this delegates to
        /// the bool constructor with true.
        /// </summary>
        public ctrlAuftragHeader() : this(true)
        {
        }

        /// <summary>
        /// A right swipe goes back and a left swipe goes forward through the orders of
        /// DORRENIXAuftragsprojektmanager.Instanz.
        /// </summary>
        private async void Swiped(object sender, SwipedEventArgs e)
        {
            if (e.Direction == SwipeDirection.Right)
            {
                await DORRENIXAuftragsprojektmanager.Instanz.ZurückAsync();
            }
            else if (e.Direction == SwipeDirection.Left)
            {
                await DORRENIXAuftragsprojektmanager.Instanz.WeiterAsync();
            }
        }

        /// <summary>
        /// With GroßeVariante false only the order-number label is built, so lblAuftragsarten, lbl1
        /// and lbl2 stay null; CheckLabels checks each one for null before using it.
        /// </summary>
        public ctrlAuftragHeader(bool GroßeVariante = true)
        {
            lblGEORGAuftragsnummer = new GsLabel();
            lblGEORGAuftragsnummer.SetBinding(GsLabel.TextProperty, "Auftragsnummer");
            lblGEORGAuftragsnummer.TextColor = Farben.Text;
            lblGEORGAuftragsnummer.SetFont(eFont.Roboto_Regular, NamedSize.Title);
            // FontSize is assigned after SetFont, so the fixed size of 40 replaces any size that
            // SetFont picked from NamedSize.Title.
            lblGEORGAuftragsnummer.FontSize = 40;
            lblGEORGAuftragsnummer.FontAttributes = FontAttributes.Bold;
            lblGEORGAuftragsnummer.HorizontalTextAlignment = TextAlignment.Center;
            Children.Add(lblGEORGAuftragsnummer);

            if (GroßeVariante == true)
            {
                this.HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(37);
            }
            else
            {
                this.HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(20);
            }

            // In the large variant this block runs after the one above, so its GrößeBerechnen(40)
            // replaces the 37 set there; the small variant keeps GrößeBerechnen(20).
            if (GroßeVariante == true)
            {
                this.HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(40);

                lblAuftragsarten = new GsLabel(eFont.Roboto_Regular, NamedSize.Large);
                lblAuftragsarten.SetBinding(GsLabel.TextProperty, "AuftragsartenBezeichnung");
                lblAuftragsarten.TextColor = Farben.Text;
                lblAuftragsarten.HorizontalTextAlignment = TextAlignment.Center;
                lblAuftragsarten.LineBreakMode = LineBreakMode.TailTruncation;
                Children.Add(lblAuftragsarten);

                Grid g = new Grid();
                g.Margin = new Thickness(5, 0, 5, 0);
                g.RowDefinitions.Add(new RowDefinition());
                g.RowDefinitions.Add(new RowDefinition());
                {
                    lbl1 = new GsLabel();

                    lbl1.TextColor = Farben.Text;
                    lbl1.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    // lbl1 and lbl2 both bind to the same Wert path, so they show the same text
                    // from the binding context, one per grid row.
                    lbl1.SetBinding(GsLabel.TextProperty, "Wert");
                    g.Children.Add(lbl1, 0, 0);

                    lbl2 = new GsLabel();
                    lbl2.TextColor = Farben.Text;
                    lbl2.SetBinding(GsLabel.TextProperty, "Wert");
                    lbl2.HorizontalOptions = LayoutOptions.CenterAndExpand;

                    g.Children.Add(lbl2, 0, 1);
                }
                Children.Add(g);
            }

            // A SwipeGestureRecognizer handles one direction, so two are registered; both feed
            // Swiped, which branches on e.Direction.
            SwipeL = new SwipeGestureRecognizer();
            SwipeL.Direction = SwipeDirection.Left;
            SwipeL.Swiped += Swiped;
            GestureRecognizers.Add(SwipeL);

            SwipeR = new SwipeGestureRecognizer();
            SwipeR.Direction = SwipeDirection.Right;
            SwipeR.Swiped += Swiped;
            GestureRecognizers.Add(SwipeR);

            // Copies the final HeightRequest, so the layout may not shrink the header below the
            // height chosen for its variant.
            this.MinimumHeightRequest = this.HeightRequest;
        }

        public void CheckLabels()
        {
            if (lblAuftragsarten != null)
            {
                lblAuftragsarten.TextColor = Farben.Text;
                // Replaces the Large size set in the constructor with the Title size and bold
                // text, each time the binding context changes.
                lblAuftragsarten.FontSize = GsControls.GetNamedSize(NamedSize.Title, typeof(Label));
                lblAuftragsarten.FontAttributes = FontAttributes.Bold;
                lblAuftragsarten.HorizontalTextAlignment = TextAlignment.Center;
            }

            if (lbl1 != null)
            {
                lbl1.TextColor = Farben.Text;
                lbl1.LineBreakMode = LineBreakMode.TailTruncation;
            }
            if (lbl2 != null)
            {
                lbl2.TextColor = Farben.Text;
                lbl2.LineBreakMode = LineBreakMode.TailTruncation;
            }
        }

        protected override void OnBindingContextChanged()
        {
            // The base call runs first, so the new binding context is in place before the labels
            // are restyled.
            base.OnBindingContextChanged();
            CheckLabels();
        }
    }
}
