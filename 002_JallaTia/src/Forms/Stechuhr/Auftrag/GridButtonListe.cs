/*
 * Builds the action-button bar for the current time-clock order. When the current entry has no
 * time tracking, the grid holds a single photo button. Otherwise it holds three equal columns with
 * time, photo and material buttons. Each click handler runs its work through the shared
 * JoinableTaskFactory and pushes a page onto the main page's navigation stack. The photo and
 * material handlers stop with an alert on a pseudo order. Each binding-context change recounts
 * photos and materials and rewrites the button captions. The static Instanz field is overwritten
 * on every construction, so it points at the most recently created bar.
 */
using System;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Forms.Controls;
using JallaTia.Forms.GsActionSheet;
using JallaTia.Forms.Stechuhr.Auftrag.Fotos;
using JallaTia.Forms.Stechuhr.Auftrag.Material;
using JallaTia.Forms.Stechuhr.Auftrag.Zeiterfassung;
using JallaTia.Manager;
using IXRITRA.XF.Controls;
using Serilog;
using Xamarin.Forms;

namespace JallaTia.Forms.Stechuhr.Auftrag
{
    internal class GridButtonListe : Grid
    {
        private GsDORRENIXButton btnZeiten;
        private GsDORRENIXButton btnPhoto;
        private GsDORRENIXButton btnMaterial;
        public static GridButtonListe Instanz;

        ILogger log { get; } = Log.ForContext<GridButtonListe>();
        /// <summary>
        /// -1 means the photo count has not been read yet; BeschreibeFotoButton queries the order
        /// only while it holds this value.
        /// </summary>
        int AnzahlPhotos = -1;
        public GridButtonListe()
        {
            Instanz = this;

            if (DORRENIXStechuhrmanager.AktuellerStechuhrEintrag.MitZeiterfassung == false)
            {
                // In this branch btnZeiten and btnMaterial stay null, so later code must check
                // them before use.
                btnPhoto = GetGsButton(Konstanten.Texte.Beschriftung_Foto, Konstanten.Icons.Kamera.Hell, BtnPhoto_Clicked);
                btnPhoto.HorizontalOptions = LayoutOptions.FillAndExpand;
                // FillAndExpand overrides the Center alignment set by GetGsButton, so the lone
                // button spans the bar.
                btnPhoto.FontSize = GsControls.GetNamedSize(NamedSize.Subtitle, typeof(Xamarin.Forms.Button));
                this.Children.Add(btnPhoto);
            }
            else
            {
                // Three equal star columns and one row give columns 0, 1 and 2 for the time, photo
                // and material buttons.
                this.ColumnDefinitions.Add(new ColumnDefinition());
                this.ColumnDefinitions.Add(new ColumnDefinition());
                this.ColumnDefinitions.Add(new ColumnDefinition());
                this.RowDefinitions.Add(new RowDefinition());



                btnZeiten = GetGsButton(Konstanten.Texte.Beschriftung_Zeiten, Konstanten.Icons.Alarm.Hell, BtnZeiten_Clicked);
                btnZeiten.FontSize = 10;

                btnPhoto = GetGsButton(Konstanten.Texte.Beschriftung_Foto, Konstanten.Icons.Kamera.Hell, BtnPhoto_Clicked);
                btnPhoto.FontSize = 10;

                btnMaterial = GetGsButton(Konstanten.Texte.Beschriftung_Material, Konstanten.Icons.MaterialVerbrauch.Hell, BtnMaterial_Clicked);
                btnMaterial.FontSize = 10;



                this.Children.Add(btnZeiten, 0,0);
                this.Children.Add(btnPhoto, 1, 0);
                this.Children.Add(btnMaterial, 2, 0);
            }

            // The bar height is fixed in both layouts and does not depend on the button count.
            this.HeightRequest = Konstanten.Größen.GroßerButton;

        }

        /// <summary>
        /// Creates a button with caption and icon, subscribes the given handler, and applies the
        /// shared colours and 25-unit corner radius. Callers may change alignment and font size
        /// afterwards.
        /// </summary>
        private GsDORRENIXButton GetGsButton(string Name, ImageSource Icon, EventHandler Clicked)
        {
            var button = new GsDORRENIXButton()
            {
                Text = Name,
                Icon = Icon,
            };
            button.Clicked += Clicked;

            button.HorizontalOptions = LayoutOptions.Center;
            button.HeightRequest = KonstantenUndFunktionen.GrößeBerechnen(25);

            button.BackgroundColor = Konstanten.Farben.PrimaryColor;
            button.TextColor = Konstanten.Farben.TextKontrast;
            button.CornerRadius = 25;

            return button;
        }
        /// <summary>
        /// The count is refreshed before the base call, so captions match the new context.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            FotosZählen();
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Photos are not allowed on a pseudo order. For other orders, this handler opens the
        /// gallery with that order's photos.
        /// </summary>
        private void BtnPhoto_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (DORRENIXStechuhrmanager.AktuellerAuftrag.PseudoAuftrag)
                {
                    await Application.Current.MainPage.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeinFotoInPseudoauftrag, Konstanten.Texte.Dialoge_OK);
                    return;
                }

                var items = DORRENIXStechuhrmanager.AktuellerAuftrag.GetFotos();
                log.Debug("Fotogalerie zeigen");

                // The gallery is created without arguments, so its photo list must be set on this
                // static property before the page is pushed.
                frmGalleryEssentials.FotoItms = items;
                
                await Application.Current.MainPage.Navigation.PushAsync(new frmGalleryEssentials(), false);
            });

        }
        /// <summary>
        /// Resetting the cache to -1 forces BeschreibeFotoButton to query the order again instead
        /// of reusing the previous count.
        /// </summary>
        public void FotosZählen()
        {
            AnzahlPhotos = -1;
            BeschreibeFotoButton();

          
        }

        private void BtnMaterial_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                if (DORRENIXStechuhrmanager.AktuellerAuftrag.PseudoAuftrag)
                {
                    await Shell.Current.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_KeinMateriaInPseudoauftrag, Konstanten.Texte.Dialoge_OK);
                    return;
                }

                

                log.Debug("BtnMaterial_Clicked");
                await Application.Current.MainPage.Navigation.PushAsync(new frmMaterial(), false);
            });
            

        }

        /// <summary>
        /// Unlike the photo and material handlers, this one has no pseudo-order check and always
        /// opens the times page.
        /// </summary>
        private void BtnZeiten_Clicked(object sender, EventArgs e)
        {
            Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                log.Debug("BtnZeiten_Clicked");
                await Application.Current.MainPage.Navigation.PushAsync(new frmZeiten(), false);
            });
        }
        /// <summary>
        /// Updates both captions from counts taken from the current order. For example, with 3
        /// photos the photo button reads Beschriftung_Fotos followed by " (3)"; with 0 photos, or
        /// after a failed query, it shows the label without a number. Text changes are queued to
        /// the main thread.
        /// </summary>
        private void BeschreibeFotoButton()
        {
            if (AnzahlPhotos == -1) //Nur wenn nicht schon vorher während der Berechung das Event nochmals dran kommt
            {
                try
                {
                    AnzahlPhotos = DORRENIXStechuhrmanager.AktuellerAuftrag.GetAnzahlFotos();
                }
                catch (Exception ex)
                {
                    log.Error(ex, "BeschreibeFotoButton");
                    AnzahlPhotos = 0;
                }
            }

            if (AnzahlPhotos > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The plural caption replaces the singular one set at construction, so the
                    // label changes after the first count.
                    btnPhoto.Text = Konstanten.Texte.Beschriftung_Fotos + " (" + AnzahlPhotos.ToString() + ")";
                });

            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btnPhoto.Text = Konstanten.Texte.Beschriftung_Fotos;
                });

            }


            // The material button exists only in the three-button layout. Its count is read fresh
            // on every call, with no cache.
            if (btnMaterial != null)
            {
                var Anz = DORRENIXStechuhrmanager.AktuellerAuftrag.TIM_Stundenzettel.MaterialVerbrauche.GetAnzahlMaterialien();
                if (Anz > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btnMaterial.Text = Konstanten.Texte.Beschriftung_Material + " (" + Anz.ToString() + ")";
                    });

                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btnMaterial.Text = Konstanten.Texte.Beschriftung_Material;
                    });

                }
            }

        }
    }
}
