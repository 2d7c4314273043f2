/*
 * Builds a page titled from a text constant, data-bound to the manager's Instanz, with a toolbar
 * control that receives this page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JallaTia.Forms.Auftrag
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class frmAuftragPostIt : Controls.GsDORRENIXContentPage
  {
    ctrlAuftragToolbar toolbar;

    public frmAuftragPostIt()
    {
      InitializeComponent();

      this.Title = Konstanten.Texte.Titel_PostIt;

      this.BindingContext = Manager.DORRENIXAuftragsprojektmanager.Instanz;

      //Toolbar
      toolbar = new ctrlAuftragToolbar(this);
      // Runs last, after InitializeComponent and binding, so the page is fully set up when the
      // toolbar adds its items.
      toolbar.SetToolbarItems();
    }
  }
}
