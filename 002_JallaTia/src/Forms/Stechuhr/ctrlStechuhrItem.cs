/*
 * Builds and refreshes one two-row list row that shows a time-line entry: an icon, a title and
 * description, start and stop time pickers with captions, a rotated duration label, an info strip
 * and a colored side strip, all bound to properties of the BindingContext. The constructor only
 * lays out controls and bindings. Update then reads the context as a ZeitstrahlItem and hides or
 * shows controls by kind of row, which is a start row, an end row or an Auftrag row, and fills the
 * info strip for Auftrag rows. Update runs when the binding context changes and whenever the bound
 * item raises evntUpdate. Exceptions in both paths are logged and not rethrown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Serilog;
using JallaTia;

namespace JallaTia.Forms.Stechuhr
{
    public class ctrlStechuhrItem : Grid
    {
        /// <summary>
        /// One logger shared by all rows and tagged with this type, so log entries can be traced to
        /// this control.
        /// </summary>
        readonly static ILogger log = Log.ForContext<ctrlStechuhrItem>();
        IXRITRA.XF.Controls.GsLabel lblText;
        IXRITRA.XF.Controls.GsLabel lblBeschreibung;
        IXRITRA.XF.Controls.GsTimePicker dtStart;
        IXRITRA.XF.Controls.GsTimePicker dtStop;
        IXRITRA.XF.Controls.GsLabel lblDauer;
        IXRITRA.XF.Controls.GsLabel lblStartBez;
        IXRITRA.XF.Controls.GsLabel lblStopBez;
        Xamarin.Forms.StackLayout InfoCtrl;
        Xamarin.Forms.Image img;
        public ctrlStechuhrItem()
        {
            // The columns are a fixed 30 units for the icon, a 75:25 star split of the remaining
            // width for text and times, and a fixed 5 units for the color strip. For example, at a
            // width of 340 the star columns share 305, which gives 228.75 and 76.25.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(75, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5) });
            // Both rows use the default star height, so they split the row height equally.
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition());
            img = new Xamarin.Forms.Image();
            img.SetBinding(Image.SourceProperty, "ImageSource");
            img.HorizontalOptions = LayoutOptions.CenterAndExpand;
            img.VerticalOptions = LayoutOptions.CenterAndExpand;
            Children.Add(img);
            // The icon sits in column 0 and spans both rows, so it stays vertically centered
            // across the whole entry.
            SetRowSpan(img, 2);
            Xamarin.Forms.StackLayout stackView = new StackLayout();
            stackView.Orientation = StackOrientation.Vertical;
            stackView.HorizontalOptions = LayoutOptions.StartAndExpand;
            lblText = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.Normal, NamedSize.Medium);
            lblText.SetBinding(Label.TextProperty, "Text");
            lblText.VerticalOptions = LayoutOptions.End;
            lblText.HorizontalOptions = LayoutOptions.StartAndExpand;
            lblText.VerticalTextAlignment = TextAlignment.End;
            lblText.Margin = new Thickness(0, 5, 0, 0);
            lblText.LineBreakMode = LineBreakMode.TailTruncation;
            stackView.Children.Add(lblText);
            lblBeschreibung = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.SmallFein, NamedSize.Body);
            lblBeschreibung.SetBinding(Label.TextProperty, "Beschreibung");
            lblBeschreibung.VerticalOptions = LayoutOptions.Center;
            lblBeschreibung.VerticalTextAlignment = TextAlignment.Start;
            lblBeschreibung.LineBreakMode = LineBreakMode.TailTruncation;
            stackView.Children.Add(lblBeschreibung);
            Children.Add(stackView);
            Grid.SetColumn(stackView, 1);

            // A label with a height request of 1 and a gradient background acts as a separator
            // line. It is bottom-aligned in row 1 and spans all four columns.
            IXRITRA.XF.Controls.GsLabel boxView = new IXRITRA.XF.Controls.GsLabel();
            boxView.Margin = new Xamarin.Forms.Thickness(5, 0);
            boxView.Background = JallaTia.Konstanten.Farben.Verläufe.AkzentFarbeVerlauf;
            boxView.HeightRequest = 1;
            boxView.HorizontalOptions = LayoutOptions.FillAndExpand;
            boxView.VerticalOptions = LayoutOptions.End;
            Children.Add(boxView);
            Grid.SetRow(boxView, 1);
            Grid.SetColumnSpan(boxView, 4);
            

            // The start picker shares column 2 with the duration label and spans into the narrow
            // strip column. Its caption is placed right-aligned in column 1, so the caption reads
            // directly before the time.
            dtStart = new IXRITRA.XF.Controls.GsTimePicker(IXRITRA.XF.Controls.eFont.SmallFein, NamedSize.Small);
            dtStart.SetBinding(TimePicker.TimeProperty, "StartZeit");
            dtStart.SetBinding(VisualElement.IsVisibleProperty, "MitZeiterfassung");
            dtStart.HorizontalOptions = LayoutOptions.Start;
            dtStart.VerticalOptions = LayoutOptions.End;
            dtStart.SetFont(IXRITRA.XF.Controls.eFont.SmallFein, NamedSize.Small);
            Children.Add(dtStart);
            Grid.SetColumn(dtStart, 2);
            Grid.SetColumnSpan(dtStart, 2);
            lblStartBez = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.SmallFein, NamedSize.Micro);
            lblStartBez.Text = JallaTia.Konstanten.Texte.Beschriftung_Beginn;
            lblStartBez.HorizontalOptions = LayoutOptions.End;
            lblStartBez.VerticalOptions = LayoutOptions.Center;
            lblStartBez.SetBinding(VisualElement.IsVisibleProperty, "MitZeiterfassung");
            Children.Add(lblStartBez);
            Grid.SetColumn(lblStartBez, 1);

            // The duration label spans both rows and columns 2 and 3, so it overlaps both pickers.
            // The 90-degree rotation applies only at render time, and the layout still uses the
            // unrotated size, so the height request and the right margin of 15 set the space it
            // takes.
            lblDauer = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.SmallFein, NamedSize.Micro);
            lblDauer.FontAttributes = FontAttributes.Italic;
            lblDauer.SetBinding(Label.TextProperty, "Dauer");
            lblDauer.SetBinding(VisualElement.IsVisibleProperty, "MitZeiterfassung");
            lblDauer.Rotation = 90;
            lblDauer.Margin = new Thickness(0, 0, 15, 0);
            lblDauer.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblDauer.HorizontalOptions = LayoutOptions.End;
            lblDauer.HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(17);
            lblDauer.LineBreakMode = LineBreakMode.WordWrap;
            Children.Add(lblDauer);
            Grid.SetColumn(lblDauer, 2);
            Grid.SetColumnSpan(lblDauer, 2);
            Grid.SetRowSpan(lblDauer, 2);

            // The stop picker mirrors the start picker, but in row 1.
            dtStop = new IXRITRA.XF.Controls.GsTimePicker(IXRITRA.XF.Controls.eFont.SmallFein, NamedSize.Small);
            dtStop.SetBinding(TimePicker.TimeProperty,"StopZeit");
            dtStop.SetBinding(VisualElement.IsVisibleProperty, "MitZeiterfassung");
            dtStop.HorizontalOptions = LayoutOptions.Start;
            dtStop.VerticalOptions = LayoutOptions.End;
            dtStop.SetFont(IXRITRA.XF.Controls.eFont.SmallFein, NamedSize.Small);
            Children.Add(dtStop);
            Grid.SetColumn(dtStop, 2);
            Grid.SetColumnSpan(dtStop, 2);
            Grid.SetRow(dtStop, 1);

            lblStopBez = new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.SmallFein, NamedSize.Micro);
            lblStopBez.Text = JallaTia.Konstanten.Texte.Beschriftung_Ende;
            lblStopBez.SetBinding(VisualElement.IsVisibleProperty, "MitZeiterfassung");
            lblStopBez.HorizontalOptions = LayoutOptions.End;
            lblStopBez.VerticalOptions = LayoutOptions.Center;
            Children.Add(lblStopBez);
            Grid.SetColumn(lblStopBez, 1);
            Grid.SetRow(lblStopBez, 1);

            // The info strip shares column 1 of row 1 with the stop caption. It stays empty until
            // Update fills it for Auftrag rows.
            InfoCtrl = new StackLayout();
            InfoCtrl.Orientation =StackOrientation.Horizontal;
            Children.Add(InfoCtrl);
            Grid.SetColumn(InfoCtrl, 1);
            Grid.SetRow(InfoCtrl, 1);

            var SichtbarkeitsFrame = new Xamarin.Forms.Frame();
            // The strip color comes from AufArtfarbe through the converter. The fallback applies
            // when the binding path cannot be resolved on the current context.
            SichtbarkeitsFrame.SetBinding(BackgroundColorProperty, new Xamarin.Forms.Binding() { Path = "AufArtfarbe", Mode = BindingMode.OneWay,FallbackValue=System.Drawing.Color.Transparent, Converter=new JallaTia.Converter.ColorConverter(), });
            SichtbarkeitsFrame.Margin = new Xamarin.Forms.Thickness(0,5);
            SichtbarkeitsFrame.VerticalOptions = LayoutOptions.FillAndExpand;
            SichtbarkeitsFrame.HorizontalOptions = LayoutOptions.End;
            // The strip is 5 wide and sits in the 5-unit column across both rows, giving each
            // entry a colored right edge.
            SichtbarkeitsFrame.WidthRequest = 5;
            Grid.SetColumn(SichtbarkeitsFrame, 3);
            Grid.SetRowSpan(SichtbarkeitsFrame, 2);
            Children.Add(SichtbarkeitsFrame);
           
        }

        /// <summary>
        /// Recomputes visibility and the info strip from the current ZeitstrahlItem. It can run
        /// many times for the same item, so every step is written to be repeatable.
        /// </summary>
        public void Update()
        {
            try
            {
                if (InfoCtrl != null)
                {
                    // The strip is cleared first so that repeated updates or a reused row never
                    // pile up photo and material icons.
                    InfoCtrl.Children.Clear();
                }

                // With no context, or with a context of another type, the method only clears the
                // strip and leaves visibility and height unchanged.
                JallaTia.Klassen.Stechuhr.ZeitstrahlItem itmData = this.BindingContext as JallaTia.Klassen.Stechuhr.ZeitstrahlItem;
                if (itmData != null)
                {
                    // Removing before adding keeps exactly one subscription per item. Update is
                    // itself called from that handler, so adding without removing would double the
                    // handlers on every event.
                    itmData.evntUpdate -= Itm_evntUpdate;
                    itmData.evntUpdate += Itm_evntUpdate;
                    // A reused row first gets the visibility its bindings give, then the branches
                    // below hide what their kind of row does not show.
                    dtStart.IsVisible = dtStop.IsVisible = lblStartBez.IsVisible = lblStopBez.IsVisible = lblDauer.IsVisible = itmData.MitZeiterfassung;
                    // The kind of row is chosen by comparing Text with the start and end labels
                    // before looking at Typ. A start row is decided by its text even if its Typ is
                    // Auftrag. Rows that match no branch keep the visibility set above.
                    if (itmData.Text == JallaTia.Klassen.Stechuhr.Stechuhr.constStartBezeichnung)
                    {
                        if (itmData.MitZeiterfassung)
                        {
                            // These assignments set IsVisible directly on controls that also bind
                            // IsVisible to MitZeiterfassung. The binding is one-way, so a direct
                            // set replaces the bound value; each Update sets it again from
                            // MitZeiterfassung above.
                            dtStart.IsVisible = true;
                            dtStop.IsVisible = false; lblStopBez.IsVisible = false;
                            lblDauer.IsVisible = false;
                        }
                        else
                        {
                            // This branch repeats what the assignment above already set for rows
                            // without time tracking.
                            dtStart.IsVisible = false;
                            dtStop.IsVisible = false; lblStopBez.IsVisible = false;
                            lblDauer.IsVisible = false;
                        }

                    }
                    else if (itmData.Text == JallaTia.Klassen.Stechuhr.Stechuhr.constEndeBezeichnung)
                    {
                        if (itmData.MitZeiterfassung)
                        {
                            dtStart.IsVisible = false;
                            // An end row shows only the stop time, so the start caption is hidden
                            // here. The duration keeps the value set above.
                            lblStartBez.IsVisible = false;
                            dtStop.IsVisible = true;
                        }
                        else
                        {
                            dtStart.IsVisible = false;
                            lblStartBez.IsVisible = false;
                            dtStop.IsVisible = false;
                        }
                    }
                    else if (itmData.Typ == JallaTia.Klassen.Stechuhr.ZeitstrahlItem.eTyp.Auftrag)
                    {
                        if (itmData.MitZeiterfassung)
                        {
                            dtStart.IsVisible = true;
                            dtStop.IsVisible = true;
                        }
                        else
                        {
                            dtStart.IsVisible = false;
                            dtStop.IsVisible = false;
                        }
                        // GetAuftrag() is called once per count. If anything in these chains
                        // throws, the catch below logs it and the remaining steps are skipped,
                        // including the height request, and the strip stays partly filled.
                        InfoCtrl.Children.Add(new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.SmallFein, NamedSize.Micro) { Text = itmData.GetAuftrag().GetAnzahlFotos().ToString(), HorizontalOptions = LayoutOptions.Start });
                        InfoCtrl.Children.Add(new Xamarin.Forms.Image() { Source = JallaTia.Konstanten.Icons.Kamera.Farbig, HorizontalOptions = LayoutOptions.Start });
                        InfoCtrl.Children.Add(new IXRITRA.XF.Controls.GsLabel(IXRITRA.XF.Controls.eFont.SmallFein, NamedSize.Micro) { Text = itmData.GetAuftrag().TIM_Stundenzettel.MaterialVerbrauche.GetAnzahlMaterialien().ToString(), HorizontalOptions = LayoutOptions.Start });
                        InfoCtrl.Children.Add(new Xamarin.Forms.Image() { Source = JallaTia.Konstanten.Icons.MaterialVerbrauch.Farbig, HorizontalOptions = LayoutOptions.Start });

                        // The strip layout is set here rather than in the constructor, so only
                        // Auftrag rows get the bottom alignment, the margin and the computed
                        // height.
                        InfoCtrl.HorizontalOptions = LayoutOptions.Start;
                        InfoCtrl.VerticalOptions = LayoutOptions.End;
                        InfoCtrl.HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(5);
                        InfoCtrl.Margin = new Thickness(0, 0, 0, 5);
                    }
                    // Every row with a ZeitstrahlItem context gets the same computed height,
                    // whatever its kind.
                    this.HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(27);
                }
            }
            catch (Exception ex) { log.Error(ex, "CtrlStechuhritm.Update()"); }
}

        /// <summary>
        /// Runs when the bound item signals a change, so the row refreshes without a new binding
        /// context.
        /// </summary>
        private void Itm_evntUpdate(object sender, EventArgs e)
        {
            Update();
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                // The base call passes the new context on to the child controls and applies their
                // bindings first. Update's direct IsVisible settings then come last; in the
                // reverse order, the bound MitZeiterfassung values would overwrite them.
                base.OnBindingContextChanged();
                this.Update();
            }
            catch (Exception ex)
            {
                log.Error(ex, "ctrlStechuhrItem->OnBindingContextChanged");
            }
        }
    }
}
