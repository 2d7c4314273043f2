/*
 * Builds one row of icon-and-value pairs for an order entry: ctrlAuftragItem passes alarm, camera
 * and material icons with minutes, photo count and material count. Each pair takes a 1-star icon
 * column followed by a 2-star label column, and all children stay in row 0. The three-pair form
 * adds a unit suffix to each value and puts icons before labels. The two-pair form adds no suffix
 * and puts each label before its icon.
 */
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
    class CtrlAuftragItemTIMDetail : Grid
    {
        /// <summary>
        /// Six star columns weighted 1,2,1,2,1,2 split the width in ninths: at 270 units, before
        /// spacing, each icon column gets 30 and each label column gets 60.
        /// </summary>
        public CtrlAuftragItemTIMDetail(string Icon1, string Text1, string Icon2, string Text2, string Icon3, string Text3)
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1,GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2,GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });

            // No column is set, so the first icon lands in column 0 by default.
            Image Icon = new Image() { Source = Icon1 };
            Children.Add(Icon);

            GsLabel tbUhr = new GsLabel(eFont.OpenSansBold, NamedSize.Medium) { VerticalOptions = LayoutOptions.Center, Text = Text1 + "m" };            
            Children.Add(tbUhr);
            Grid.SetColumn(tbUhr, 1);

            Icon = new Image() { Source = Icon2 };
            Children.Add(Icon);
            Grid.SetColumn(Icon, 2);


            tbUhr = new GsLabel(eFont.OpenSansBold, NamedSize.Medium) { VerticalOptions = LayoutOptions.Center, Text = Text2 + "x" };            
            Children.Add(tbUhr);
            Grid.SetColumn(tbUhr, 3);

            Icon = new Image() { Source = Icon3 };
            Children.Add(Icon);
            Grid.SetColumn(Icon, 4);

            // The last value uses the Subtitle size, while the other two use Medium.
            tbUhr = new GsLabel(eFont.OpenSansBold, NamedSize.Subtitle) { VerticalOptions = LayoutOptions.Center, Text = Text3 + "x" };                        
            Children.Add(tbUhr);
            Grid.SetColumn(tbUhr, 5);

        }

        /// <summary>
        /// Here the first child in column 0 is a label, so the 1-star columns hold labels and the
        /// 2-star columns hold icons.
        /// </summary>
        public CtrlAuftragItemTIMDetail(string Icon1, string Text1, string Icon2, string Text2)
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });


            GsLabel tbUhr = new GsLabel(eFont.OpenSansBold, NamedSize.Medium) { VerticalOptions = LayoutOptions.Center, Text = Text1 };          
            Children.Add(tbUhr);

            Image Icon = new Image() { Source = Icon1 };
            Children.Add(Icon);
            Grid.SetColumn(Icon, 1);

            tbUhr = new GsLabel(eFont.OpenSansBold, NamedSize.Medium) { VerticalOptions = LayoutOptions.Center, Text = Text2 };
            Children.Add(tbUhr);
            Grid.SetColumn(tbUhr, 2);

            Icon = new Image() { Source = Icon2 };
            Children.Add(Icon);
            Grid.SetColumn(Icon, 3);
        }

    }
}
