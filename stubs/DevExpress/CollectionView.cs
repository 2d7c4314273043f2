// Stand-in for DevExpress.XamarinForms.CollectionView.DXCollectionView: a Xamarin.Forms CollectionView with the
// DevExpress members the app uses: Tap, grouping by a field, IsRefreshing and "load more". The headless screen
// shows every row, so the end of the list is always in view: while IsLoadMoreEnabled and not IsRefreshing, the
// list asks for more (LoadMore) when it gets its items, when loading is switched on and when a loading round ends
// with more rows than it began with (after a round that brought none, a list asks again only when scrolled).
// A row is tapped through SimulateTap(item) (the screen calls it by reflection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.CollectionView
{
    public class GroupDescription
    {
        public string FieldName { get; set; }

        public ColumnGroupInterval GroupInterval { get; set; }
    }

    public class CollectionViewGestureEventArgs : EventArgs
    {
        public CollectionViewGestureEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    public class DXCollectionView : Xamarin.Forms.CollectionView
    {
        public static readonly BindableProperty IsLoadMoreEnabledProperty =
            BindableProperty.Create(nameof(IsLoadMoreEnabled), typeof(bool), typeof(DXCollectionView), false,
                propertyChanged: (b, alt, neu) => { if ((bool)neu) ((DXCollectionView)b).MehrLadenAnfordern(); });

        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(DXCollectionView), false, BindingMode.TwoWay,
                propertyChanged: (b, alt, neu) => ((DXCollectionView)b).RundeGeändert((bool)neu));

        bool anfrageOffen;
        int zeilenBeiRundenbeginn;

        public DXCollectionView()
        {
            SelectionMode = SelectionMode.Single;
        }

        public event EventHandler<CollectionViewGestureEventArgs> Tap;

        public event EventHandler LoadMore;

        public double ItemSize { get; set; } = -1;

        public bool IsLoadMoreEnabled
        {
            get => (bool)GetValue(IsLoadMoreEnabledProperty);
            set => SetValue(IsLoadMoreEnabledProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public GroupDescription GroupDescription { get; set; }

        /// <summary>
        /// The rows in the order the list shows them: grouped by GroupDescription (groups in the order they first
        /// occur), else as in ItemsSource.
        /// </summary>
        IList<object> AngezeigteZeilen()
        {
            List<object> zeilen = (ItemsSource ?? new object[0]).Cast<object>().ToList();
            string feld = GroupDescription?.FieldName;
            if (string.IsNullOrEmpty(feld))
                return zeilen;
            return zeilen.GroupBy(z => z?.GetType().GetProperty(feld)?.GetValue(z)).SelectMany(g => g).ToList();
        }

        /// <summary>The handle of the row with this index in ItemsSource: its position among the rows shown.</summary>
        public int GetItemHandle(int sourceIndex)
        {
            List<object> quelle = (ItemsSource ?? new object[0]).Cast<object>().ToList();
            if (sourceIndex < 0 || sourceIndex >= quelle.Count)
                return -1;
            return AngezeigteZeilen().IndexOf(quelle[sourceIndex]);
        }

        /// <summary>A tap on the row of this item: selects it and raises Tap.</summary>
        public void SimulateTap(object item)
        {
            SelectedItem = item;
            Tap?.Invoke(this, new CollectionViewGestureEventArgs(item));
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ItemsSourceProperty.PropertyName)
                MehrLadenAnfordern();
        }

        void RundeGeändert(bool läuft)
        {
            int zeilen = ItemsSource?.Cast<object>().Count() ?? 0;
            if (läuft)
                zeilenBeiRundenbeginn = zeilen;
            else if (zeilen > zeilenBeiRundenbeginn)
                MehrLadenAnfordern();
        }

        void MehrLadenAnfordern()
        {
            if (anfrageOffen)
                return;
            anfrageOffen = true;
            if (Device.PlatformServices != null)
                Device.BeginInvokeOnMainThread(MehrLaden);
            else
                MehrLaden();
        }

        void MehrLaden()
        {
            anfrageOffen = false;
            if (IsLoadMoreEnabled && !IsRefreshing && ItemsSource != null)
                LoadMore?.Invoke(this, EventArgs.Empty);
        }
    }
}
