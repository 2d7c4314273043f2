/*
 * Shows one bound address record as a card with up to three name lines, floating buttons for
 * calling, texting and mailing, and a list of tappable entries for the location, each phone number
 * and each email. The constructor builds the three buttons in code and hooks
 * BindingContextChanged, and that handler does all the filling, so nothing address-specific
 * appears until a context is set. The button handlers read the bound address again on each tap.
 * They use a single matching entry directly or ask the user through an action sheet, then hand the
 * choice to Call, SMS or Mail, which open the platform dialer, messaging or email composer through
 * Xamarin.Essentials.
 */
using JallaTia.Data.Datenhaltung;
using DORRENIX_Adresse = JallaTia.Data.Datenhaltung.DORRENIX_Adresse;

using IXRITRA.Logging;
using IXRITRA.XF.Controls;

using Serilog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JallaTia.Forms.Adressverwaltung
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ctrlAdresse : ContentView
    {
        /// <summary>
        /// Logger tagged with this type; the three button handlers use it to record the exceptions
        /// they catch.
        /// </summary>
        private static readonly ILogger log = Log.ForContext<ctrlAdresse>();

        /// <summary>
        /// Created in the constructor rather than in XAML. The binding handler sets their
        /// visibility per address and then reuses fabCall.IsVisible and fabMail.IsVisible to decide
        /// whether numbers and emails go into the list.
        /// </summary>
        private GsFloatingActionButton fabCall;
        private GsFloatingActionButton fabSMS;
        private GsFloatingActionButton fabMail;

        public ctrlAdresse()
        {
            InitializeComponent();

            fabCall = new GsFloatingActionButton(Konstanten.Icons.Telefon.Hell, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorBright);
            fabSMS = new GsFloatingActionButton(Konstanten.Icons.SMS.Hell, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorBright);
            fabMail = new GsFloatingActionButton(Konstanten.Icons.Mail.Hell, Konstanten.Farben.PrimaryColor, Konstanten.Farben.DetailColorBright);

            // Fixed heights: 75 for the panel and 56 for the call button; the SMS and mail buttons
            // get no explicit height here.
            pnlFabs.HeightRequest = 75;
            fabCall.HeightRequest = 56;
            fabCall.Clicked += FabCall_Clicked;
            fabSMS.Clicked += FabSMS_Clicked;
            fabMail.Clicked += FabMail_Clicked;

            // The order of adding sets the order inside pnlFabs: call, SMS, mail.
            pnlFabs.Children.Add(fabCall);
            pnlFabs.Children.Add(fabSMS);
            pnlFabs.Children.Add(fabMail);

            // Subscribed after the buttons exist, because the handler sets their visibility.
            BindingContextChanged += CtrlAdresse_BindingContextChanged;
        }


        private void FabMail_Clicked(object sender, EventArgs e)
        {
            try
            {
                // BindingContext must be a DORRENIX_Adresse here, because the "as" cast is followed
                // directly by a member access. Any failure is caught and logged below.
                List<DORRENIX_Adresse.DORRENIX_Adresse_EmailAdresse> emails = (BindingContext as DORRENIX_Adresse.DORRENIX_Adresse).EmailAdresse.ToList();
                // With no emails the tap does nothing; with exactly one the composer opens at once
                // without a dialog.
                if (emails.Any())
                {
                    if (emails.Count == 1)
                    {
                        Mail(emails[0].EMailAdresse);
                    }
                    else
                    {
                        // For two or more addresses each one becomes a button of the action sheet.
                        // The continuation is scheduled on the synchronization context captured
                        // when the tap is handled, so Mail runs back on that context after the
                        // user picks.
                        Shell.Current.CurrentPage.DisplayActionSheet(Konstanten.Texte.Beschriftung_EmailText, Konstanten.Texte.Dialoge_Abbruch, null, emails.Select(x => x.EMailAdresse).ToArray()).ContinueWith(x =>
                        {
                            // Skips a blank result and the cancel button's text, so that no empty
                            // or cancelled address or number is passed on.
                            if (!string.IsNullOrWhiteSpace(x.Result) && x.Result != Konstanten.Texte.Dialoge_Abbruch)
                            {
                                Mail(x.Result);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
            }
            catch (Exception exp) { log.Error(exp); }
        }

        private void FabSMS_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only entries whose istHandyNummer returns true are offered. For example, an
                // address with two numbers of which one qualifies texts that one directly without
                // a dialog.
                List<DORRENIX_Adresse.DORRENIX_Adresse_TelekommunikationsMittel> smslist = (BindingContext as DORRENIX_Adresse.DORRENIX_Adresse).Telekommunikation.Where(x => x.istHandyNummer()).ToList();
                if (smslist.Any())
                {
                    if (smslist.Count == 1)
                    {
                        SMS(smslist[0].Nummer);
                    }
                    else
                    {
                        // Uses the phone caption as the sheet title; selection and cancel handling
                        // match the email handler.
                        Shell.Current.CurrentPage.DisplayActionSheet(Konstanten.Texte.Beschriftung_TelefonText, Konstanten.Texte.Dialoge_Abbruch, null, smslist.Select(x => x.Nummer).ToArray()).ContinueWith(x =>
                        {
                            if (!string.IsNullOrWhiteSpace(x.Result) && x.Result != Konstanten.Texte.Dialoge_Abbruch)
                            {
                                SMS(x.Result);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
            }
            catch (Exception exp) { log.Error(exp); }
        }

        private void FabCall_Clicked(object sender, EventArgs e)
        {
            try
            {
                DORRENIX_Adresse.DORRENIX_Adresse adr = BindingContext as DORRENIX_Adresse.DORRENIX_Adresse;
                // Unlike the SMS handler, every telecommunication entry is offered here, not just
                // those passing istHandyNummer.
                if (adr.Telekommunikation.Any())
                {
                    if (adr.Telekommunikation.Count == 1)
                    {
                        Call(adr.Telekommunikation[0].Nummer);
                    }
                    else
                    {
                        Shell.Current.CurrentPage.DisplayActionSheet(Konstanten.Texte.Beschriftung_TelefonText, Konstanten.Texte.Dialoge_Abbruch, null, adr.Telekommunikation.Select(x => x.Nummer).ToArray()).ContinueWith(x =>
                        {
                            if (!string.IsNullOrWhiteSpace(x.Result) && x.Result != Konstanten.Texte.Dialoge_Abbruch)
                            {
                                Call(x.Result);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
            }
            catch (Exception exp) { log.Error(exp); }
        }

        /// <summary>
        /// For hosts that show a single address; delegates to OhneHintergrundAnsicht on the
        /// background control.
        /// </summary>
        public void SetSingleView()
        {
            ctrlHintergrund.OhneHintergrundAnsicht();
        }

        /// <summary>
        /// Fills the three name labels, the action buttons and the selection list from the bound
        /// address. A null BindingContext returns early and leaves the previous content in place.
        /// Any other context is cast with "as", so it must be a DORRENIX_Adresse.
        /// </summary>
        private void CtrlAdresse_BindingContextChanged(object sender, EventArgs e)
        {
            DORRENIX_Adresse.DORRENIX_Adresse adr;
            if (BindingContext != null)
            {
                adr = BindingContext as DORRENIX_Adresse.DORRENIX_Adresse;

                // Collects the display lines in order; entries 0, 1 and 2 go to lblBezeichnung1, 2
                // and 3 below. Each branch adds at most three entries.
                List<string> BezeichungsListe = new List<string>();
                switch (adr.AdressArt)
                {
                    // Example: with an extra contact and a job, the list becomes contact, person
                    // name, job, so the contact takes the large first line and the name moves to
                    // the grey second line. Without a contact the name is first and the job
                    // second. Underscores in the contact and the name become spaces.
                    case DORRENIX_Adresse.DORRENIX_Adresse.eAdressArt.einPersonenAdresse:
                        lblBezeichnung1.SetFont(eFont.LabelBold, NamedSize.Medium);
                        if (!string.IsNullOrWhiteSpace(adr.ZusätzlicherAnsprechPartner))
                        {
                            lblBezeichnung2.SetFont(eFont.LabelBold, NamedSize.Body);
                            lblBezeichnung2.TextColor = Konstanten.Farben.GraueFarbe;
                            BezeichungsListe.Add(adr.ZusätzlicherAnsprechPartner.Replace("_" , " "));
                        }
                        BezeichungsListe.Add(adr.natürlichePerson1.EinzeiligeSchreibweise2.Replace("_", " "));
                        if (!string.IsNullOrWhiteSpace(adr.natürlichePerson1.Beruf))
                        {
                            BezeichungsListe.Add(adr.natürlichePerson1.Beruf);
                        }
                        break;
                    // With an extra contact the contact is the large first line and both names
                    // follow in grey. Without one, the two names fill lines one and two and line
                    // three is hidden.
                    case DORRENIX_Adresse.DORRENIX_Adresse.eAdressArt.zweiPersonenAdresse:
                        if (!string.IsNullOrWhiteSpace(adr.ZusätzlicherAnsprechPartner))
                        {
                            lblBezeichnung1.SetFont(eFont.LabelBold, NamedSize.Medium);
                            BezeichungsListe.Add(adr.ZusätzlicherAnsprechPartner);

                            lblBezeichnung2.SetFont(eFont.LabelBold, NamedSize.Body);
                            lblBezeichnung2.TextColor = Konstanten.Farben.GraueFarbe;
                            lblBezeichnung3.SetFont(eFont.LabelBold, NamedSize.Body);
                            lblBezeichnung3.TextColor = Konstanten.Farben.GraueFarbe;
                        }
                        else
                        {
                            lblBezeichnung2.SetFont(eFont.LabelBold, NamedSize.Medium);
                            lblBezeichnung3.SetFont(eFont.LabelBold, NamedSize.Medium);
                        }

                        DORRENIX_Adresse.DORRENIX_Adresse.DORRENIX_Adresse_natürlichePerson NP1, NP2;
                        // Orders the pair: if the first person's Anrede is exactly "Frau", that
                        // person is listed first; otherwise the second person is listed first,
                        // whatever their own Anrede. For example, first Herr and second Frau gives
                        // second, then first.
                        if (adr.natürlichePerson1.Anrede == "Frau")
                        {
                            NP1 = adr.natürlichePerson1;
                            NP2 = adr.natürlichePerson2;
                        }
                        else
                        {
                            NP1 = adr.natürlichePerson2;
                            NP2 = adr.natürlichePerson1;
                        }

                        BezeichungsListe.Add(NP1.EinzeiligeSchreibweise2);
                        BezeichungsListe.Add(NP2.EinzeiligeSchreibweise2);
                        break;
                    case DORRENIX_Adresse.DORRENIX_Adresse.eAdressArt.juristischePerson:
                    case DORRENIX_Adresse.DORRENIX_Adresse.eAdressArt.AnsprechpartnerInstitution:
                        // Both institution kinds share this branch. When GetNatürlichePerson
                        // yields a non-blank name, it becomes the large first line and the
                        // institution names move down in grey.
                        string TempNP1 = adr.JuristischePerson.GetNatürlichePerson();
                        if (!string.IsNullOrWhiteSpace(TempNP1))
                        {
                            lblBezeichnung1.SetFont(eFont.LabelBold, NamedSize.Medium);
                            BezeichungsListe.Add(TempNP1);

                            lblBezeichnung2.SetFont(eFont.LabelBold, NamedSize.Body);
                            lblBezeichnung2.TextColor = Konstanten.Farben.GraueFarbe;
                            lblBezeichnung3.SetFont(eFont.LabelBold, NamedSize.Body);
                            lblBezeichnung3.TextColor = Konstanten.Farben.GraueFarbe;
                        }

                        BezeichungsListe.Add(adr.JuristischePerson.Bezeichnung1);
                        // The second institution name is added only when it is non-blank and
                        // differs from the contact name, so the same text is not shown twice.
                        if (!string.IsNullOrWhiteSpace(adr.JuristischePerson.Bezeichnung2.Trim()) && adr.JuristischePerson.Bezeichnung2 != TempNP1)
                        {
                            BezeichungsListe.Add(adr.JuristischePerson.Bezeichnung2);
                        }
                        break;
                    default:
                        break;
                }
                // One entry fills only the first line and hides the other two; two entries hide
                // only the third line.
                if (BezeichungsListe.Count >= 1)
                {
                    lblBezeichnung1.Text = BezeichungsListe[0];
                }
                if (BezeichungsListe.Count >= 2)
                {
                    lblBezeichnung2.Text = BezeichungsListe[1];
                }
                else
                {
                    lblBezeichnung2.IsVisible = false;
                }
                if (BezeichungsListe.Count >= 3)
                {
                    lblBezeichnung3.Text = BezeichungsListe[2];
                }
                else
                {
                    lblBezeichnung3.IsVisible = false;
                }

                // Call needs any number, mail needs any email, and SMS needs at least one number
                // passing istHandyNummer.
                fabCall.IsVisible = adr.Telekommunikation.Any();
                fabMail.IsVisible = adr.EmailAdresse.Any();
                fabSMS.IsVisible = (adr.Telekommunikation.Where(x => x.istHandyNummer())).Any();

                List<KommunikationsMittelAuswahl> liste = new List<KommunikationsMittelAuswahl>();

                // The location entry is added first, for every address, ahead of any numbers or
                // emails.
                liste.Add(new KommunikationsMittelAuswahl
                {
                    Command = new Command(async () =>
                    {
                        // Builds a placemark from street plus house number and postcode plus town,
                        // with the country fixed to Germany. It then opens the platform map app
                        // labelled with the one-line address.
                        DORRENIX_Adresse.DORRENIX_Adresse_Anschrift anschrift = adr.Anschrift;
                        Placemark placemark = new Placemark
                        {
                            CountryName = "Germany",
                            Thoroughfare = anschrift.Straße + " " + anschrift.Hausnummer,
                            Locality = anschrift.PLZ + " " + anschrift.Ort
                        };

                        MapLaunchOptions options = new MapLaunchOptions { Name = anschrift.getAnrschriftAlsOneLine() };
                        await Map.OpenAsync(placemark, options);
                    }),
                    Icon = Konstanten.Icons.Lage.Farbig,
                    Bezeichnung1 = Konstanten.Texte.Beschriftung_LageText,
                    Bezeichnung2 = adr.Anschrift.getAnrschriftAlsOneLine(),
                    Data = adr.Anschrift
                });

                if (fabCall.IsVisible)
                {
                    // One entry per number. Each lambda captures its own itm, because foreach
                    // declares a fresh variable on each pass, so every tap uses its own number.
                    // Command dials the prepared number, and Command2, the incognito action, dials
                    // it with the fixed prefix passed first.
                    foreach (DORRENIX_Adresse.DORRENIX_Adresse_TelekommunikationsMittel itm in adr.Telekommunikation)
                    {
                        liste.Add(new KommunikationsMittelAuswahl
                        {
                            Command = new Command(() =>
                            {
                                KonstantenUndFunktionen.TelefonnummerWählen(IXRITRA.Funktionen.Telefonie.TelefonnummerAufbereiten(itm.Nummer, true));
                            }),
                            Icon = Konstanten.Icons.Telefon.Farbig,
                            Icon2 = Konstanten.Icons.Incognito.Farbig,
                            IncognitoCall = true,
                            Command2 = new Command(() => { KonstantenUndFunktionen.TelefonnummerWählen("#31#", IXRITRA.Funktionen.Telefonie.TelefonnummerAufbereiten(itm.Nummer, true)); }),
                            Bezeichnung1 = Konstanten.Texte.Beschriftung_TelefonText,
                            Bezeichnung2 = itm.GetEinzeiligeSchreibweise(),
                            Data = itm
                        });
                    }
                }

                // One entry per email, each opening the composer for its own captured address.
                if (fabMail.IsVisible)
                {
                    foreach (DORRENIX_Adresse.DORRENIX_Adresse_EmailAdresse itm in adr.EmailAdresse)
                    {
                        liste.Add(new KommunikationsMittelAuswahl
                        {
                            Command = new Command(() => Mail(itm.EMailAdresse)),
                            Icon = Konstanten.Icons.Mail.Farbig,
                            Bezeichnung1 = Konstanten.Texte.Beschriftung_EmailText,
                            Bezeichnung2 = itm.EMailAdresse,
                            Data = itm
                        });
                    }
                }
                // Assigning a new list each time the context changes replaces the previous
                // address's entries.
                lstAuswahl.ItemsSource = liste;
            }
        }

        /// <summary>
        /// Opens the dialer with the number exactly as given, without the TelefonnummerAufbereiten
        /// step the list entries apply.
        /// </summary>
        private void Call(string Phone)
        {
            PhoneDialer.Open(Phone);
        }

        /// <summary>
        /// Passes empty subject and body with the single recipient; the composer is started and the
        /// method returns without waiting for it.
        /// </summary>
        private void Mail(string Mail)
        {
            Xamarin.Essentials.Email.ComposeAsync("", "", Mail);
        }

        /// <summary>
        /// Starts a message with an empty body to the given number and returns without waiting for
        /// the composer.
        /// </summary>
        private void SMS(string Phone)
        {
            Sms.ComposeAsync(new SmsMessage("", Phone));
        }
    }
}
