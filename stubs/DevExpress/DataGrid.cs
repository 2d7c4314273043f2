// Stand-in for DevExpress.XamarinForms.DataGrid.DataGridView: a Xamarin.Forms CollectionView whose rows show the
// grid's columns: each row is a line of labels, one per column, bound to the column's FieldName and styled by
// CellStyle.
using System.Collections.ObjectModel;
using DevExpress.Data;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.DataGrid
{
    public abstract class GridColumn
    {
        public string FieldName { get; set; }

        public string Caption { get; set; }

        public bool IsGrouped { get; set; }

        public ColumnGroupInterval GroupInterval { get; set; }

        public double MinWidth { get; set; }

        public bool IsReadOnly { get; set; }
    }

    public class TextColumn : GridColumn
    {
    }

    public class CellStyle
    {
        public Color BackgroundColor { get; set; } = Color.Default;

        public Color FontColor { get; set; } = Color.Default;

        public string FontFamily { get; set; }

        public double FontSize { get; set; } = -1;
    }

    public class GroupRowStyle
    {
        public Color FontColor { get; set; } = Color.Default;

        public string FontFamily { get; set; }

        public double FontSize { get; set; } = -1;
    }

    /// <summary>
    /// Rows are drawn only as lines of labels. Unlike the DevExpress grid, this stub shows no
    /// column header, no group rows and no editing, so Caption, IsGrouped, GroupInterval,
    /// IsReadOnly, IsColumnHeaderVisible, AllowGroupCollapse and GroupRowStyle are stored but
    /// change nothing on screen.
    /// </summary>
    public class DataGridView : Xamarin.Forms.CollectionView
    {
        CellStyle cellStyle;

        public DataGridView()
        {
            Columns.CollectionChanged += (s, e) => ZeilenvorlageBauen();
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        public bool IsColumnHeaderVisible { get; set; } = true;

        public bool AllowGroupCollapse { get; set; } = true;

        public CellStyle CellStyle
        {
            get => cellStyle;
            set
            {
                cellStyle = value;
                ZeilenvorlageBauen();
            }
        }

        public GroupRowStyle GroupRowStyle { get; set; }

        void ZeilenvorlageBauen()
        {
            GridColumn[] spalten = new GridColumn[Columns.Count];
            Columns.CopyTo(spalten, 0);
            CellStyle stil = cellStyle;
            ItemTemplate = new DataTemplate(() =>
            {
                var zeile = new StackLayout { Orientation = StackOrientation.Horizontal };
                if (stil != null)
                    zeile.BackgroundColor = stil.BackgroundColor;
                foreach (GridColumn spalte in spalten)
                {
                    var zelle = new Label { MinimumWidthRequest = spalte.MinWidth };
                    if (stil != null)
                    {
                        zelle.TextColor = stil.FontColor;
                        if (stil.FontFamily != null)
                            zelle.FontFamily = stil.FontFamily;
                        if (stil.FontSize > 0)
                            zelle.FontSize = stil.FontSize;
                    }
                    zelle.SetBinding(Label.TextProperty, spalte.FieldName);
                    zeile.Children.Add(zelle);
                }
                return zeile;
            });
        }
    }
}
