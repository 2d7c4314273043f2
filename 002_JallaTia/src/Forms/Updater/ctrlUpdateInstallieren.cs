/*
 * Shows a popup offering an available update, with one button that skips it and one that installs
 * it. The constructor builds the labels and buttons into a grid inside a scroll view within the
 * frame pnlMain, and wires both buttons to their handlers. Skipping turns off automatic update
 * checks on the shared updater object and closes the popup. Installing either launches a separate
 * updater app, when that app is installed, or runs the updater's own download-and-install, and
 * then closes. The updater passed in is the only link to the update logic, and both handlers use
 * it.
 */
using DevExpress.XamarinForms.Editors;
using JallaTia.Forms.Controls;
using IXRITRA.Logging;
using IXRITRA.XF;
using IXRITRA.XF.Controls;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.Klassen.Updater;
using Serilog;
using System;
using Xamarin.Forms;

namespace JallaTia.Forms.Updater
{
    class ctrlUpdateInstallieren : GsPopup
    {
        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="updateInfo">Informationen über das Update</param>
        internal ctrlUpdateInstallieren(ApkUpdater apkUpdater, ApkUpdateInfo updateInfo) : base(16, 16)
        {
            this.logger.TraceStart(".ctor");
            // Popup-Umrandungsabstand anpassen
            this.Margin = new Thickness(5);
            _apkUpdater = apkUpdater;
            _updateInfo = updateInfo;

            //abstände einstellen
            this.pnlMain.Padding = new Thickness(5, 5, 5, 0);
            this.CornerRadius = 5;

            this.pnlMain.BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe;

            // Grid erstellen
            Grid pnlText = new Grid();

            // Zeilen erstellen
            pnlText.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Überschrift
            // Rows 1 and 2 get no child in this constructor, so their auto height has no content
            // to fit.
            pnlText.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pnlText.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pnlText.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Text
            pnlText.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Hint
            pnlText.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Verschiebenbutton
            pnlText.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Abstand
            
            // Überschrift erstellen
            this.lblÜberschrift = GsLabel.ÜberschriftErstellen("Update vorhanden");
            pnlText.Children.Add(this.lblÜberschrift);

            this.lblUpdateInfo1 = new GsLabel
            {
                TextColor = Konstanten.Farben.TextKontrast,
                Text = $"Möchten Sie das Update auf Version {updateInfo.neueVersion.versionName} installieren?",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                Margin = new Thickness(Konstanten.Größen.Spacing, 0, Konstanten.Größen.Spacing, 0),
            };
            // Column 0, row 3: the question goes into the row marked as text, after the two empty
            // rows.
            pnlText.Children.Add(this.lblUpdateInfo1, 0, 3);

            this.lblUpdateInfo2 = new GsLabel
            {
                TextColor = Konstanten.Farben.TextKontrast,
                Text = $"Nach erfolgreichem Update müssen Sie GEOmobile selber neu starten!",
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                FontAttributes = FontAttributes.Italic,
                Margin = new Thickness(Konstanten.Größen.Spacing, 0, Konstanten.Größen.Spacing, 0),
            };
            pnlText.Children.Add(this.lblUpdateInfo2, 0, 4);

            // This button skips the update for now; its handler also switches off automatic update
            // checks.
            this.btnUpdateVerschieben = new GsDORRENIXButton
            {
                BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe2,
                TextColor = Konstanten.Farben.TextKontrast,
                Text = $"Update nicht installieren",
                HeightRequest = Konstanten.Größen.GroßerButton,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(Konstanten.Größen.Spacing, 20, Konstanten.Größen.Spacing, 0)
            };
            this.btnUpdateVerschieben.Clicked += this.BtnUpdateVerschieben_Clicked;
            pnlText.Children.Add(this.btnUpdateVerschieben, 0, 5);

            this.btnUpdateInstallieren = new GsDORRENIXButton(Konstanten.Farben.GrüneFarbe)
            {
                TextColor = Konstanten.Farben.TextKontrast,
                Text = $"Update herunterladen und installieren",
                HeightRequest = Konstanten.Größen.GroßerButton,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(Konstanten.Größen.Spacing, 0, Konstanten.Größen.Spacing, 20)
            };
            // Pressing this button leaves the choice between the external updater app and the
            // built-in download to the handler.
            this.btnUpdateInstallieren.Clicked += this.BtnUpdateInstallieren_Clicked;
            
            pnlText.Children.Add(this.btnUpdateInstallieren, 0, 7);

            // ScrollView
            this.pnlMain.Content = new ScrollView
            {
                Content = pnlText,
            };
            
            // Inhalt setzen
            this.Content = pnlMain;
        }

        /// <summary>
        /// The flag is set on the updater object, not on this popup, so the choice outlives the
        /// popup after Close.
        /// </summary>
        private void BtnUpdateVerschieben_Clicked(object sender, EventArgs e)
        {
            this.logger.TraceStart(nameof(this.BtnUpdateVerschieben_Clicked));
            _apkUpdater.AutomatischUpdatePrüfung = false;
            this.Close();
        }



        /// <summary>
        /// The handler is async void, so the try/catch is what keeps an exception from escaping
        /// after the await. An exception from either branch is logged and skips Close, which leaves
        /// the popup open so the user can choose again.
        /// </summary>
        private async void BtnUpdateInstallieren_Clicked(object sender, EventArgs e)
        {
            this.logger.TraceStart(nameof(this.BtnUpdateInstallieren_Clicked));
            try
            {
                // Überprüfen, ob Updater installiert ist,
                if (Betriebssystem.IstAnwendungInstalliert("de.ixritra.ixritra_apps_updater"))
                {
                    // Updater starten
                    Betriebssystem.AnwendungStarten("de.ixritra.ixritra_apps_updater");
                }
                else
                {
                    // update automatisch runterladen + installieren

                    await _apkUpdater.UpdateInstallierenAsync();
                }
                this.Close();


            }
            catch (Exception x)
            {
                this.logger.Error(x);
            }



        }

        private Serilog.ILogger logger = Serilog.Log.ForContext<ctrlUpdateInstallieren>();
        private GsDORRENIXButton btnUpdateVerschieben;
        private GsDORRENIXButton btnUpdateInstallieren;
        private ApkUpdater _apkUpdater;
        private ApkUpdateInfo _updateInfo;
        private GsFrame pnlMain = new GsFrame();
        private GsLabel lblÜberschrift;
        private GsLabel lblUpdateInfo1;
        private GsLabel lblUpdateInfo2;
    }


}
