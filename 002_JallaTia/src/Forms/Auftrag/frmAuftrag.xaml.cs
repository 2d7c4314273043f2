/*
 * Sets up the orders page: it records itself in a static field, takes its title from the shared
 * text constants, binds to the shared project manager instance and builds its toolbar.
 */
using IXRITRA.Logging;
using JallaTia.Forms.Controls;
using JallaTia.Manager;
using Serilog;
using Xamarin.Forms.Xaml;

namespace JallaTia.Forms.Auftrag
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class frmAuftrag : GsDORRENIXContentPage
    {
        #region Felder

        static readonly ILogger log = Log.ForContext<frmAuftrag>();

        /// <summary>
        /// Holds the page most recently constructed; each new page replaces it.
        /// </summary>
        public static frmAuftrag Instanz;

        #endregion
        #region Eigenschaften
        public ctrlAuftragToolbar toolbar{ get; set; }

        #endregion
        #region Konstruktoren

        public frmAuftrag()
        {
            InitializeComponent();
            log.TraceStart(".ctor");

            Instanz = this;

            Title = Konstanten.Texte.Titel_Aufträge;

            BindingContext = DORRENIXAuftragsprojektmanager.Instanz;

            // The toolbar gets this page, and its items are added only after it is constructed.
            toolbar = new ctrlAuftragToolbar(this);
            toolbar.SetToolbarItems();
            log.TraceStop(".ctor");
        }

        #endregion
        #region Event-Handling

          /// <summary>
          /// Only forwards to the base implementation.
          /// </summary>
          protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

        }


        #endregion
    }
}
