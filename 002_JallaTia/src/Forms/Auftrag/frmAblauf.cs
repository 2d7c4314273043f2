/*
 * Shows the Ablaufdaten of the current Auftrag of the DORRENIXAuftragsprojektmanager singleton as
 * a read-only DevExpress grid grouped by Seite. The constructor builds the grid, adds the toolbar
 * and then sets the singleton as binding context. That triggers OnBindingContextChanged, which
 * loads the grid through an AufbereiteteAblaufdatenRepository and subscribes to the singleton's
 * PropertyChanged. Later Auftrag changes then reload or clear the grid through that handler.
 */
using DevExpress.Data;
using DevExpress.XamarinForms.DataGrid;
using JallaTia.Forms.Auftrag.devxModels;
using JallaTia.Forms.Controls;
using JallaTia.Manager;
using IXRITRA.XF.Controls;
using static JallaTia.Konstanten;
using Xamarin.Forms;

namespace JallaTia.Forms.Auftrag
{
    /// <summary>
    /// Auftragsablauf
    /// </summary>
    public class frmAblauf : GsDORRENIXContentPage
    {
        #region Felder

        private GsDORRENIXPapierHintergrund _papierHintergrund;

        private DataGridView _grid;

        private AufbereiteteAblaufdatenRepository _ablaufdatenRepo;

        #endregion

        #region Eigenschaften

        public ctrlAuftragToolbar toolbar { get; set; }

        #endregion

        #region Methoden

        public frmAblauf()
        {
            InitializeComponent();

            toolbar = new ctrlAuftragToolbar(this);
            toolbar.SetToolbarItems();
            // This must follow InitializeComponent, because assigning the context runs
            // OnBindingContextChanged, which writes to _grid.
            BindingContext = DORRENIXAuftragsprojektmanager.Instanz;
        }

        /// <summary>
        /// The paper background binds its own context to the Auftrag property of the inherited
        /// context. With column headers hidden and group collapse turned off, each Seite group
        /// shows as a header row that cannot be collapsed.
        /// </summary>
        private void InitializeComponent()
        {
            _papierHintergrund = new GsDORRENIXPapierHintergrund();

            _papierHintergrund.SetBinding(BindingContextProperty, "Auftrag");

            _grid = new DataGridView {
                Background = new SolidColorBrush(Farben.ContentPageBackground02), //ContentPageBackground02
                IsColumnHeaderVisible = false,
                AllowGroupCollapse = false,
                Columns = {
                     new TextColumn {
                        FieldName = "Seite",
                        IsGrouped = true,
                        GroupInterval = ColumnGroupInterval.Value,
                     },
                    new TextColumn {
                        Caption = "Bezeichnung",
                        FieldName = "Überschrift",
                        MinWidth = 120,
                        IsReadOnly = true,
                    },
                    new TextColumn {
                       Caption = "Wert 1",
                       FieldName = "Feld1.Wert" ,
                       IsReadOnly = true,
                    },
                     new TextColumn {
                       Caption = "Wert 2",
                       FieldName = "Feld2.Wert" ,
                       IsReadOnly = true,
                    },
                },
                CellStyle = new CellStyle()
                {
                    BackgroundColor = Farben.ContentPageBackground02,
                    FontColor = Farben.TextKontrast,
                    FontFamily = GsControls.StandardSchrift,
                    FontSize = Schriftgröße.Small,
                },
                GroupRowStyle = new GroupRowStyle()
                {
                    FontColor = Farben.TextKontrast,
                    FontFamily = GsControls.StandardSchrift,
                    FontSize = Schriftgröße.Small,
                },
            };

            _papierHintergrund.Padding = new Thickness(0);
            _papierHintergrund.Content = _grid;

            Content = _papierHintergrund;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext.GetType() == typeof(DORRENIXAuftragsprojektmanager))
            {
                if (DORRENIXAuftragsprojektmanager.Instanz != null)
                {
                    if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag != null)
                    {
                        // A new repository is built from the current Ablaufdaten on each
                        // qualifying context change, and the grid shows its Ablaufdaten.
                        _ablaufdatenRepo = new AufbereiteteAblaufdatenRepository(DORRENIXAuftragsprojektmanager.Instanz.Auftrag.Ablaufdaten);
                        _grid.ItemsSource = _ablaufdatenRepo.Ablaufdaten;
                    }


                    // Runs on every binding-context change; the handler is removed before it is
                    // added, so the singleton holds it once per page.
                    DORRENIXAuftragsprojektmanager.Instanz.PropertyChanged -= Auftragsprojektmanager_PropertyChanged;
                    DORRENIXAuftragsprojektmanager.Instanz.PropertyChanged += Auftragsprojektmanager_PropertyChanged;

                }
            }
        }

        private void Auftragsprojektmanager_PropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of Auftrag reloads the grid; a null Auftrag empties it instead of
            // leaving the old rows.
            if (e.PropertyName == "Auftrag")
            {
                if (DORRENIXAuftragsprojektmanager.Instanz.Auftrag != null)
                {
                    _ablaufdatenRepo = new AufbereiteteAblaufdatenRepository(DORRENIXAuftragsprojektmanager.Instanz.Auftrag.Ablaufdaten);
                    _grid.ItemsSource = _ablaufdatenRepo.Ablaufdaten;
                }
                else
                    _grid.ItemsSource = null;
            }
        }

        #endregion
    }
}
