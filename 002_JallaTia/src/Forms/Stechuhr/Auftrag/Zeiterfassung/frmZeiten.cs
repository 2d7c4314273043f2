/*
 * Hosts the time-entry form for the current order below the order header and saves the order
 * whenever the page is left. Each time the page appears, a background task waits 100 ms. It then
 * asks the form, on the main thread, to focus the activity picker if no list activity is selected.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JallaTia.Forms.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using JallaTia.Manager;

namespace JallaTia.Forms.Stechuhr.Auftrag.Zeiterfassung
{
    class frmZeiten : GsDORRENIXContentPage
    {
        FrameZeiterfassung ctrlZeiten;
        
        public frmZeiten()
        {
            Title = Konstanten.Texte.Titel_Zeiterfassung;

            StackLayout frmMain = new StackLayout() { Margin = new Thickness(0, 0, 0, 0) };
            frmMain.Children.Add(new ctrlAuftragHeader(true));
            StackLayout pnlMain = new StackLayout();
            ctrlZeiten = new FrameZeiterfassung();
            pnlMain.Children.Add(ctrlZeiten);
            frmMain.Children.Add(new ScrollView() { Content = pnlMain });

            Content = GsDORRENIXPapierHintergrund.Erstellen(frmMain, true);
            
            BindingContext = DORRENIXStechuhrmanager.AktuellerAuftrag;
            Disappearing += FrmZeiten_Disappearing;
        }

        void FrmZeiten_Disappearing(object sender, EventArgs e)
        {
            DORRENIXStechuhrmanager.AktuellerAuftrag.Speichern();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Fire-and-forget: the wait delays the focus call until after OnAppearing has
            // returned, and the UI call is sent back to the main thread.
            _ = Task.Run(() =>
             {
                 {
                     Thread.Sleep(100);
                     MainThread.BeginInvokeOnMainThread(() => { ctrlZeiten.CheckTätigkeitsEingabe(); });
                 }
             });
        }
    }
}
