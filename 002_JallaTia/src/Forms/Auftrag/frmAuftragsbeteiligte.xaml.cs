/*
 * Shows the participants of the current order from the shared DORRENIXAuftragsprojektmanager
 * instance as a list, and opens an address page when a row is tapped. The list is rebuilt by
 * Anzeigen from three sources: binding to the manager, the manager's "Auftrag" change
 * notifications, and the toolbar's AuftragAktualisiert event. Each rebuild replaces ItemsSource
 * with a new list.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Auftrag_Beteiligter;
using JallaTia.Forms.Adressverwaltung;
using JallaTia.Forms.Controls;
using JallaTia.Manager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JallaTia.Forms.Auftrag
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class frmAuftragsbeteiligte : GsDORRENIXContentPage
  {
    ctrlAuftragToolbar toolbar;
    public frmAuftragsbeteiligte()
    {
      InitializeComponent();

      Title = Konstanten.Texte.Titel_Beteiligte;
      // Must follow InitializeComponent, because setting the context runs OnBindingContextChanged,
      // which already fills lstBeteiligte.
      BindingContext = DORRENIXAuftragsprojektmanager.Instanz;
      lstBeteiligte.RowHeight = 65;

      lstBeteiligte.ItemTapped += LstDokEx_ItemTapped;

      toolbar = new ctrlAuftragToolbar(this);
      toolbar.AuftragAktualisiert += AuftragAktualisiert;
      toolbar.SetToolbarItems();

    }

    private void AuftragAktualisiert(object sender, DORRENIX_Auftrag Auftrag)
    {
      Anzeigen(Auftrag);
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      // Detaches the toolbar handler when the page leaves, so the toolbar no longer refreshes this
      // page.
      toolbar.AuftragAktualisiert -= AuftragAktualisiert;
    }

    private async void LstDokEx_ItemTapped(object sender, ItemTappedEventArgs e)
    {
      if (e.Item != null)
      {
        (sender as ListView).SelectedItem = null;

        AdressNachlader a = (AdressNachlader)e.Item;
        if (a != null)
        {
          await Application.Current.MainPage.Navigation.PushAsync(new frmAdresse()
          {
            BindingContext = a.Adresse
          });
        }
      }
    }

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();
      if (BindingContext != null)
      {
        (BindingContext as DORRENIXAuftragsprojektmanager).PropertyChanged += Auftragsprojektmanager_PropertyChanged;
        // Anzeigen does not check for null, so both the order and its participant collection are
        // checked here first.
        if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag != null && DORRENIXAuftragsprojektmanager.Instanz.Auftrag.Auftragsbeteiligte != null)
        {
          Anzeigen(DORRENIXAuftragsprojektmanager.Instanz.Auftrag);
        }
      }
    }

    private void Auftragsprojektmanager_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a change of the whole order triggers a rebuild; other manager properties are ignored.
      if (e.PropertyName == "Auftrag")
      {
        if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag != null && DORRENIXAuftragsprojektmanager.Instanz.Auftrag.Auftragsbeteiligte != null)
        {
          Anzeigen(DORRENIXAuftragsprojektmanager.Instanz.Auftrag);
        }
        else
        {
          // With no order or no participants, an empty list clears the rows from a previous order.
          lstBeteiligte.ItemsSource = new List<AdressNachlader>();
        }
      }
    }

    public void Anzeigen(DORRENIX_Auftrag Auftrag)
    {
      List<AdressNachlader> adresslist = new List<AdressNachlader>();
      foreach (DORRENIX_Auftrag_Beteiligter Beteiligte in Auftrag.Auftragsbeteiligte)
        adresslist.Add(new AdressNachlader(Beteiligte.Adresse, Beteiligte.Adresse.DORRENIX_Listen_Bezeichnung1(), Beteiligte.Adresse.DORRENIX_Listen_Bezeichnung2(), Beteiligte.StatusAlsText, "Auftragsbeteiligte"));

      lstBeteiligte.ItemsSource = adresslist;
    }
  }
}
