/*
 * Builds a demo overview page showing a fixed day timeline of sample jobs under a centred promo
 * image. The constructor registers four placeholder jobs in the global job list and links each
 * timeline entry to one of them through AuftragsnummerIntern. It also saves the debug flag that
 * forces the external server and switches that flag off. The Disappearing handler undoes both
 * changes, so the page must appear and then disappear once for the global state to be restored.
 */
using DevExpress.XamarinForms.Editors;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Forms.Stechuhr;
using JallaTia.Klassen.Stechuhr;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using JallaTia.Data;

using static JallaTia.Konstanten.Farben;

namespace JallaTia.Forms
{
    partial class frmGrafik : ContentPage
    {
        /// <summary>
        /// Holds the flag's value from before construction so that FrmGrafik_Disappearing can put
        /// it back; it is nullable because the flag itself is a bool?.
        /// </summary>
        private bool? debugexternForceState;
        private DORRENIX_Auftrag[] PromoDummys;
        private ObservableCollection<ZeitstrahlItem> Model = new ObservableCollection<ZeitstrahlItem>();
        private Random rnd = new System.Random();
        /// <summary>
        /// Two-digit numbers already handed out by randomAuftragsnummer, so that the entries on
        /// this page get distinct job numbers.
        /// </summary>
        private List<int> aufnrcache = new List<int>();
        private string[] Auftragsarten = new string[] { "Teilung", "Gebäudeeinmessung", "Amtl. Lageplan §17 BauPrüfVO", "Absteckung FEIN", "Grenzanzeige", "topografische Messung" };

        public frmGrafik()
        {
            Disappearing += FrmGrafik_Disappearing;
            debugexternForceState = DATEN.Programmparameter.DEBUG.DebugForceJallaTiaServerExtern;
            DATEN.Programmparameter.DEBUG.DebugForceJallaTiaServerExtern = false;

            this.Title = Konstanten.Texte.Titel_Übersicht;
            ToolbarItems.Add(new ToolbarItem(Konstanten.Texte.TBI_Export, "", () =>
            {
                return;
            }));

            var layout = new AbsoluteLayout();

            PromoDummys = new DORRENIX_Auftrag[]
            {
                new DORRENIX_Auftrag() {AuftragsnummerIntern = "PromoDummy1"},
                new DORRENIX_Auftrag() {AuftragsnummerIntern = "PromoDummy2"},
                new DORRENIX_Auftrag() {AuftragsnummerIntern = "PromoDummy3"},
                new DORRENIX_Auftrag() {AuftragsnummerIntern = "PromoDummy4"},
            };

            // The placeholders must be in the global list while the page is shown, because the
            // timeline items refer to them by AuftragsnummerIntern.
            DATEN.alleAufträge.AddRange(PromoDummys);

            ListView list = new ListView();
            list.ItemTemplate = new DataTemplate(() => { return new ctrlStechuhrItemView(); });
            list.RowHeight = KonstantenUndFunktionen.GrößeBerechnen(30);
            list.ItemsSource = Model;
            try
            {
                // Times are in fractional hours, so 12.3 becomes 12:18 and 13.02 becomes 13:01:12;
                // start and end markers carry only a StartZeit or a StopZeit.
                Model.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.TagesStartStop) { Text = "Start", StartZeit = TimeSpan.FromHours(12.3) });
                Model.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag) { Text = randomAuftragsnummer(), Beschreibung = randomAuftragsart(), TIM_Tätigkeit = randomTimTätigkeit(), StartZeit = TimeSpan.FromHours(12.6), StopZeit = TimeSpan.FromHours(13.02), AuftragsnummerIntern = "PromoDummy1" });
                Model.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag) { Text = randomAuftragsnummer(), Beschreibung = randomAuftragsart(), TIM_Tätigkeit = randomTimTätigkeit(), StartZeit = TimeSpan.FromHours(13.40), StopZeit = TimeSpan.FromHours(15.13), AuftragsnummerIntern = "PromoDummy2" });
                Model.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag) { Text = randomAuftragsnummer(), Beschreibung = randomAuftragsart(), TIM_Tätigkeit = randomTimTätigkeit(), StartZeit = TimeSpan.FromHours(15.20), StopZeit = TimeSpan.FromHours(16.63), AuftragsnummerIntern = "PromoDummy3" });
                Model.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.Auftrag) { Text = randomAuftragsnummer(), Beschreibung = randomAuftragsart(), TIM_Tätigkeit = randomTimTätigkeit(), StartZeit = TimeSpan.FromHours(16.91), StopZeit = TimeSpan.FromHours(17.25), AuftragsnummerIntern = "PromoDummy4" });
                Model.Add(new ZeitstrahlItem(ZeitstrahlItem.eTyp.TagesStartStop) { Text = "Ende", StopZeit = TimeSpan.FromHours(17.50) });
            }
            catch (Exception)
            {
            }
            // With AbsoluteLayoutFlags.All, the bounds (0, 0, 1, 1) make the list fill the whole
            // page.
            layout.Children.Add(list, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            var layout2 = new StackLayout();
            layout2.Padding = 6;
            layout2.Orientation = StackOrientation.Vertical;

            var img = new Image();
            img.Source = Konstanten.Icons.IconDorrenix_Promo_Grafik_Vordergrund;
            img.HorizontalOptions = LayoutOptions.Center;
            img.VerticalOptions = LayoutOptions.Center;
            layout2.Children.Add(img);

            // Proportional position 0.5/0.5 centres the image, and a size of -1 means auto-size,
            // so the image sits over the middle of the list.
            layout.Children.Add(img, new Rectangle(0.5, 0.5, -1, -1), AbsoluteLayoutFlags.PositionProportional);

            Content = layout;
        }

        private void FrmGrafik_Disappearing(object sender, EventArgs e)
        {
            // Removes exactly the instances added in the constructor, leaving other jobs in the
            // global list untouched.
            foreach (DORRENIX_Auftrag auftrag in PromoDummys)
                DATEN.alleAufträge.Remove(auftrag);

            DATEN.Programmparameter.DEBUG.DebugForceJallaTiaServerExtern = debugexternForceState;
            // Unsubscribing here means the cleanup runs only on the first disappearance of this
            // page instance.
            Disappearing -= FrmGrafik_Disappearing;
        }

        private string randomAuftragsnummer()
        {
            // Next(10, 99) returns 10 to 98, so the number is always two digits; the loop redraws
            // until it finds a value not yet in the cache.
            int zahl = rnd.Next(10, 99);
            while (aufnrcache.Contains(zahl))
            {
                zahl = rnd.Next(10, 99);
            }

            aufnrcache.Add(zahl);

            // The number is the two-digit current year ("yy"), then "0", then the drawn value, so
            // a draw of 57 gives the year digits followed by "057".
            return System.DateTime.Now.ToString("yy") + "0" + zahl.ToString();
        }

        private string randomAuftragsart()
        {
            return Auftragsarten[rnd.Next(Auftragsarten.Length - 1)];
        }

        private string randomTimTätigkeit()
        {
            // Picks an entry from the configured TIM activities by random index and returns its
            // string form.
            return DATEN.Programmparameter.TIM.TIMTätigkeiten[rnd.Next(DATEN.Programmparameter.TIM.TIMTätigkeiten.Count - 1)].ToString();
        }
    }
}
