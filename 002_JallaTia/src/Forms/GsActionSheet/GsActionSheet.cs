/*
 * Shows an action sheet as an in-page DevExpress popup when the target page's content can host it,
 * and otherwise falls back to the platform's Page.DisplayActionSheet. The static
 * DisplayActionSheetAsync overloads resolve a ContentPage, either directly or from a Shell's
 * current page. They then find or insert a GsActionSheet among its layout children and call
 * ShowAsync. ShowAsync rebuilds the popup content on every call and returns a task that completes
 * when any of its buttons is clicked. The clicked button's GsActionSheetItem comes back through
 * its Tag, and the string-returning overloads hand back that item's TagString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static JallaTia.KonstantenUndFunktionen;
using static IXRITRA.XF.Controls.GsControls;

namespace JallaTia.Forms.GsActionSheet
{
#pragma warning disable IDE1006 // Naming Styles
    public class GsActionSheet : GsPopUp
    {
        /// <summary>
        /// Height of every button; the footer row is this plus _spacing tall, 48 + 10 = 58.
        /// </summary>
        int _standardButtonSize = 48;
        int _spacing = 10;
        /// <summary>
        /// Replaced by each ShowAsync call, so Btn_Clicked completes the task of the most recent
        /// showing.
        /// </summary>
        private TaskCompletionSource<GsActionSheetItem> _taskCompletionSource;
        public GsActionSheet() : base()
        {
            // Overrides the Bottom alignment set in the GsPopUp constructor, so the sheet appears
            // vertically centered.
            VerticalAlignment = DevExpress.XamarinForms.Popup.PopupVerticalAlignment.Center;
        }

        public static async Task<string> DisplayActionSheetAsync(string title, string cancel, string destruction, params string[] buttons)
        {
            return await DisplayActionSheetAsync(Shell.Current.CurrentPage, title, cancel, destruction, buttons);
        }
        public static async Task<string> DisplayActionSheetAsync(string title, string cancel, string destruction, params GsActionSheetItem[] buttons)
        {
            return await DisplayActionSheetAsync(Shell.Current.CurrentPage, title, cancel, destruction, buttons);
        }
        public static async Task<string> DisplayActionSheetAsync(Xamarin.Forms.Shell p, string title, string cancel, string destruction, params string[] buttons)
        {
            return await DisplayActionSheetAsync(p.CurrentPage, title, cancel, destruction, buttons);
        }
        /// <summary>
        /// Delegates with a null third button, so only Button1 and Button2 appear in the footer.
        /// </summary>
        public static async Task<string> DisplayActionSheetAsync(Page p, string title, string Button1, string Button2, params string[] buttons)
        {
            return await DisplayActionSheetAsync(p, title, Button1, Button2, null, buttons);
        }
        /// <summary>
        /// When a ContentPage with content is found, the in-app popup is used. In the native
        /// fallback, Button1 acts as cancel and Button2 as destruction, and Button3 is not shown.
        /// </summary>
        public static async Task<string> DisplayActionSheetAsync(Page p, string title, string Button1, string Button2, string Button3, params string[] buttons)
        {
            if (TryGetfrmStartShell(p, out ContentPage page))
            {
                if (GetPopUp(page, out GsActionSheet popup))
                {
                    return await popup.ShowAsync(title, Button1, Button2, Button3, buttons);
                }
            }
            else { return await p.DisplayActionSheet(title, Button1, Button2, buttons); }

            return await Task.FromResult<string>(null);
        }
        public static async Task<string> DisplayActionSheetAsync(Page p, string title, string cancel, string destruction, params GsActionSheetItem[] buttons)
        {
            if (TryGetfrmStartShell(p, out ContentPage page))
            {
                if (GetPopUp(page, out GsActionSheet popup))
                {
                    // Cancel and destruction buttons carry items built from their text, so
                    // choosing one returns that text as TagString.
                    return (await popup.ShowAsync(title, cancel, destruction, null, buttons.ToList())).TagString;
                }
            }
            else { return await p.DisplayActionSheet(title, cancel, destruction, buttons.Select(x => x.Text).ToArray()); }

            return await Task.FromResult<string>(null);
        }
        public static async Task<string> DisplayActionSheetAsync(Page p, string title, string Button1, string Button2, string Button3, params GsActionSheetItem[] buttons)
        {
            if (TryGetfrmStartShell(p, out ContentPage page))
            {
                if (GetPopUp(page, out GsActionSheet popup))
                {
                    return (await popup.ShowAsync(title, Button1, Button2, Button3, buttons.ToList())).TagString;
                }
            }
            else { return await p.DisplayActionSheet(title, Button1, Button2, buttons.Select(x => x.Text).ToArray()); }

            return await Task.FromResult<string>(null);
        }

        /// <summary>
        /// Accepts a ContentPage, or a page whose exact runtime type is Shell, in which case its
        /// current page is used. Returns true only when a ContentPage with non-null Content
        /// results.
        /// </summary>
        public static bool TryGetfrmStartShell(Page p, out ContentPage ContentPage)
        {
            ContentPage = p as ContentPage;
            if (ContentPage == null)
            { if (p.GetType() == typeof(Shell)) { ContentPage = ((Shell)p).CurrentPage as ContentPage; } }
            return ContentPage != null && ContentPage.Content != null;
        }

        /// <summary>
        /// Reuses the first direct child whose exact type is GsActionSheet, else appends a new one,
        /// so repeated calls on the same page share one sheet. Supported content is a layout
        /// deriving directly from Layout&lt;View&gt; (StackLayout, Grid), such a layout inside a
        /// ScrollView, or a direct subclass of Grid. Anything else throws NotSupportedException,
        /// for example a subclass of StackLayout.
        /// </summary>
        public static bool GetPopUp(ContentPage ContentPage, out GsActionSheet PopUp)
        {
            // Placeholder only; every branch that returns true assigns the sheet found or added.
            PopUp = new GsActionSheet();
            if (ContentPage.Content.GetType() == typeof(Xamarin.Forms.ScrollView))
            {
                var sv = (Xamarin.Forms.ScrollView)ContentPage.Content;
                if (sv.Content.GetType().BaseType == typeof(Layout<View>))
                {
                    PopUp = ((Layout<View>)sv.Content).Children.Where(X => X != null && X.GetType() == typeof(GsActionSheet)).Select(x => (GsActionSheet)x).FirstOrDefault();
                    if (PopUp == null)
                    {
                        PopUp = new GsActionSheet();
                        ((Layout<View>)sv.Content).Children.Add(PopUp);
                    }

                    return true;
                }
                else
                {
                    // Reached when the ScrollView's content is not a direct Layout<View> subclass.
                    throw new System.NotSupportedException("Es werden nur Panels (Stacklayout etc) unterstützt");
                }
            }
            else if (ContentPage.Content.GetType().BaseType == typeof(Layout<View>))
            {
                PopUp = ((Layout<View>)ContentPage.Content).Children.Where(X => X != null && X.GetType() == typeof(GsActionSheet)).Select(x => (GsActionSheet)x).FirstOrDefault();
                if (PopUp == null)
                {
                    PopUp = new GsActionSheet();
                    ((Layout<View>)ContentPage.Content).Children.Add(PopUp);
                }


                return true;
            }
            else
            {
                // A plain Grid was already handled above because its base type is Layout<View>;
                // this branch catches classes derived directly from Grid.
                if (ContentPage.Content.GetType().BaseType == typeof(Grid))
                {
                    PopUp = ((Layout<View>)ContentPage.Content).Children.Where(X => X != null && X.GetType() == typeof(GsActionSheet)).Select(x => (GsActionSheet)x).FirstOrDefault();
                    if (PopUp == null)
                    {
                        PopUp = new GsActionSheet();
                        ((Layout<View>)ContentPage.Content).Children.Add(PopUp);
                    }

                    return true;
                }
                else { throw new System.NotSupportedException("Es werden nur Panels (Stacklayout etc) unterstützt"); }
            }
        }
        public async Task<string> ShowAsync(string title, string Button1, string Button2Text, string Button3Text, params string[] buttons)
        {
            var btns = new List<GsActionSheetItem>();
            // Each string becomes an item whose Text and TagString are both that string, so the
            // result is the clicked text.
            btns = buttons.Select(X => new GsActionSheetItem { Text = X, TagString = X }).ToList();
            var result = await ShowAsync(title, Button1, Button2Text, Button3Text, btns);
            if (result == null) return null;
            return result.TagString;
        }

        /// <summary>
        /// Layout, top to bottom: title, separator, scrollable item buttons, full-width separator,
        /// footer. Button1 is always added, even with empty text. If Button2Text or Button3Text is
        /// non-blank, the footer is a right-aligned row of Button1, Button2 and Button3 in that
        /// order; otherwise Button1 stands alone. Example: Button2Text null and Button3Text "" give
        /// a lone Button1.
        /// </summary>
        public Task<GsActionSheetItem> ShowAsync(string title, string Button1, string Button2Text, string Button3Text, IEnumerable<GsActionSheetItem> itms)
        {
            // Drops the previous content, since the same sheet instance is reused across calls.
            this.Content = null;
            StackLayout MainPanel = new StackLayout { BackgroundColor = ContentBackground01, Orientation = StackOrientation.Vertical, MinimumWidthRequest = 300 };
            Label lblTitel = new Label { TextColor = Konstanten.Farben.Text, VerticalOptions = LayoutOptions.Center, FontSize = Konstanten.Schriftgröße.Small };
            // Sets the popup's own margin to 10 left and right, replacing the 16 all round from
            // GsPopUp.
            Margin = new Thickness(10, 0, 10, 0);
            lblTitel.Text = title;
            lblTitel.Margin = new Thickness(24, 16, 24, 14);
            lblTitel.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            MainPanel.Children.Add(lblTitel);

            MainPanel.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe2, Margin = new Thickness(24, 0) });

            ScrollView s = new ScrollView();
            StackLayout p = new StackLayout { Orientation = StackOrientation.Vertical };
            foreach (var x in itms)
            {
                // A separator is inserted above each item that begins a group, inset 24 on both
                // sides like the title separator.
                if (x.BeginGroup) { p.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe2, Margin = new Thickness(24, 0) }); }
                var btn = new GsActionSheetButton();
                // Btn_Clicked reads this Tag to complete the task with the item.
                btn.Tag = x;
                if (x.Icon != null) btn.Icon = x.Icon;
                btn.HorizontalContentAlignment = TextAlignment.Start;
                btn.Margin = new Thickness(6, 0, 6, 0);
                btn.HeightRequest = _standardButtonSize;
                btn.Text = x.Text;
                btn.Clicked += Btn_Clicked;
                p.Children.Add(btn);
            }
            s.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            s.Content = p;
            MainPanel.Children.Add(s);

            MainPanel.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Konstanten.Farben.ControlHintergrundfarbe2, Margin = new Thickness(0, 24) });

            var bt = new GsActionSheetButton();
            bt.HeightRequest = _standardButtonSize;
            bt.Text = Button1;
            bt.TextColor = Konstanten.Farben.RoteFarbe;
            bt.BackgroundColor = Xamarin.Forms.Color.Transparent;
            bt.Clicked += Btn_Clicked;
            bt.Margin = new Thickness(0, 0, 0, 6);
            // Built from the text, so TagString equals Button1's text; bt2 and bt3 follow the same
            // rule.
            bt.Tag = new GsActionSheetItem(Button1);
            if (!string.IsNullOrWhiteSpace(Button2Text) || !string.IsNullOrWhiteSpace(Button3Text))
            {
                GsActionSheetButton bt2 = null;
                GsActionSheetButton bt3 = null;
                var pnlButtons = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, HeightRequest = _standardButtonSize + _spacing, Margin = new Thickness(0.0), Padding = new Thickness(0.0) };
                if (!string.IsNullOrWhiteSpace(Button2Text))
                {
                    bt2 = new GsActionSheetButton();
                    bt2.HeightRequest = _standardButtonSize;
                    bt2.Text = Button2Text;
                    bt2.TextColor = Konstanten.Farben.RoteFarbe;
                    bt2.BackgroundColor = Xamarin.Forms.Color.Transparent;
                    bt2.Clicked += Btn_Clicked;
                    bt2.Margin = new Thickness(0, 0, 0, 6);
                    bt2.Tag = new GsActionSheetItem(Button2Text);
                }
                if (!string.IsNullOrWhiteSpace(Button3Text))
                {
                    bt3 = new GsActionSheetButton();
                    bt3.HeightRequest = _standardButtonSize;
                    bt3.Text = Button3Text;
                    bt3.TextColor = Konstanten.Farben.RoteFarbe;
                    bt3.BackgroundColor = Xamarin.Forms.Color.Transparent;
                    bt3.Clicked += Btn_Clicked;
                    bt3.Margin = new Thickness(0, 0, 0, 6);
                    bt3.Tag = new GsActionSheetItem(Button3Text);
                }

                pnlButtons.Children.Add(bt);
                if (bt2 is not null) { pnlButtons.Children.Add(bt2); }
                if (bt3 is not null) { pnlButtons.Children.Add(bt3); }
                MainPanel.Children.Add(pnlButtons);
            }
            else { MainPanel.Children.Add(bt); }

            Content = MainPanel;
            // Continuations run asynchronously, so the awaiting caller does not resume inside
            // TrySetResult before Btn_Clicked has set IsOpen to false.
            _taskCompletionSource = new TaskCompletionSource<GsActionSheetItem>(TaskCreationOptions.RunContinuationsAsynchronously);
            IsOpen = true;
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Shared by item and footer buttons. TrySetResult ignores clicks after the first result,
        /// and the result is set before the popup closes.
        /// </summary>
        private void Btn_Clicked(object sender, EventArgs e)
        {
            _taskCompletionSource.TrySetResult((GsActionSheetItem)((GsActionSheetButton)sender).Tag);
            IsOpen = false;
        }
    }

    /// <summary>
    /// SimpleButton styled for the sheet: Roboto font, Subtitle size and a transparent background.
    /// Tag carries the GsActionSheetItem it represents.
    /// </summary>
    class GsActionSheetButton : DevExpress.XamarinForms.Editors.SimpleButton
    {
        public GsActionSheetButton()
        {
            FontFamily = IXRITRA.XF.Controls.GsControls.GetFontFamily(IXRITRA.XF.Controls.eFont.RobotoRegular);
            FontSize = Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Subtitle, typeof(DevExpress.XamarinForms.Editors.SimpleButton));
            BackgroundColor = System.Drawing.Color.Transparent;
            TextColor = Konstanten.Farben.Text;
            IconColor = Xamarin.Forms.Color.Default;
        }
        public object Tag { get; set; }
    }

    /// <summary>
    /// Text is displayed; TagString is what the string-returning overloads give back. The
    /// one-argument constructor sets both to the same value, while the parameterless one leaves
    /// both null.
    /// </summary>
    public class GsActionSheetItem
    {
        public GsActionSheetItem() { }
        public GsActionSheetItem(string Text)
        {
            this.Text = Text;
            TagString = Text;
        }

        public static GsActionSheetItem FromString(string Text, ImageSource Icon = null)
        {
            var x = new GsActionSheetItem(Text);
            // A null icon leaves Icon unset, and ShowAsync then keeps the button's default icon.
            if (Icon != null) { x.Icon = Icon; }
            return x;
        }
        /// <summary>
        /// Text and TagString are empty, so choosing this item yields an empty string from the
        /// string-returning overloads.
        /// </summary>
        public static GsActionSheetItem FromIcon(ImageSource Icon)
        {
            var x = new GsActionSheetItem(string.Empty);
            if (Icon != null) { x.Icon = Icon; }
            return x;
        }

        /// <summary>
        /// When true, ShowAsync draws a separator line above this item.
        /// </summary>
        public bool BeginGroup { get; set; }
        public ImageSource Icon { get; set; }
        public string Text { get; set; }
        public string TagString { get; set; }
    }
#pragma warning restore IDE1006 // Naming Styles
}
