/*
 * Builds a labeled entry row: an optional icon, then a vertical stack with an optional heading
 * over a value view. One constructor adds a third column with a switch that swaps between two
 * value views, showing Value1 while off and Value2 while on. Every public constructor funnels into
 * one of the two Start overloads. The two-value path falls back to the single-value layout when
 * one value is null.
 */
using IXRITRA.XF.Controls;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
    class ctrlTextEintrag : Grid
    {
        /// <summary>
        /// Only valid after the switch layout was built. Switcher stays null for the single-value
        /// constructors and for the fallback path.
        /// </summary>
        public bool IsToggled
        {
            get { return Switcher.IsToggled; }
            set { Switcher.IsToggled = value; }
        }
        Switch Switcher = null;
        /// <summary>
        /// Value shown while the switch is off; Switcher2 is the one shown while it is on. layout
        /// holds the heading plus whichever of the two is visible.
        /// </summary>
        View Switcher1 = null;
        View Switcher2 = null;
        StackLayout layout = null;

        public ctrlTextEintrag(ImageSource ImageSource, string Überschrift, View Value)
        {
            GsLabel ÜberschriftView = null;
            // A blank or null heading adds no label, so the stack holds only the value.
            if (!string.IsNullOrWhiteSpace(Überschrift))
            {
                ÜberschriftView = new GsLabel() { Text = Überschrift, VerticalOptions = LayoutOptions.EndAndExpand, FontSize = GsControls.GetNamedSize(NamedSize.Body, typeof(GsLabel)) };
            }

            Start(ImageSource, ÜberschriftView, Value);
        }

        public ctrlTextEintrag(ImageSource ImageSource, string Überschrift, View Value1, View Value2, string SwitchLabel, bool toggeled = false)
        {
            GsLabel ÜberschriftView = null;
            if (!string.IsNullOrWhiteSpace(Überschrift))
            {
                ÜberschriftView = new GsLabel() { Text = Überschrift, VerticalOptions = LayoutOptions.EndAndExpand, FontSize = GsControls.GetNamedSize(NamedSize.Body, typeof(GsLabel)) };
            }

            GsLabel SwitcherÜberschrift = null;
            if (!string.IsNullOrWhiteSpace(SwitchLabel))
            {
                SwitcherÜberschrift = new GsLabel() { Text = SwitchLabel, VerticalOptions = LayoutOptions.EndAndExpand, FontSize = GsControls.GetNamedSize(NamedSize.Body, typeof(GsLabel)) };
            }

            Start(ImageSource, ÜberschriftView, Value1, Value2, SwitcherÜberschrift, toggeled);

        }
               
        public ctrlTextEintrag(ImageSource ImageSource, string Überschrift, string Text)
        {
            GsLabel ÜberschriftView = null;
            if (!string.IsNullOrWhiteSpace(Überschrift))
            {
                ÜberschriftView = new GsLabel() { Text = Überschrift, VerticalOptions = LayoutOptions.EndAndExpand, FontSize = GsControls.GetNamedSize(NamedSize.Body, typeof(GsLabel)) };
            }


            // Created at the Subtitle size, then set to Body. Long text is cut at the tail.
            GsLabel ValueView = new GsLabel(eFont.OpenSansBold,NamedSize.Subtitle) { Text = Text, LineBreakMode = LineBreakMode.TailTruncation, FontSize = GsControls.GetNamedSize(NamedSize.Body, typeof(GsLabel)) };

            Start(ImageSource, ÜberschriftView, ValueView);
        }

        public ctrlTextEintrag(ImageSource ImageSource, View Überschrift, View Value)
        {            
            // Changes the caller's view in place, so Überschrift must not be null.
            Überschrift.VerticalOptions = LayoutOptions.EndAndExpand;
            Start(ImageSource,  Überschrift, Value);
        }

        private void Start(ImageSource ImageSource, View ÜberschriftView, View Value)
        {
                        
            HorizontalOptions = LayoutOptions.FillAndExpand;
            // Column 0 is GrößeBerechnen(1) without an icon and GrößeBerechnen(11) with one. The
            // icon, if any, sits in column 0 by default.
            if (ImageSource == null)
            {                
                ColumnDefinitions.Add(new ColumnDefinition() { Width = KonstantenUndFunktionen.GrößeBerechnen(1) });
            }
            else
            {                

                ColumnDefinitions.Add(new ColumnDefinition() { Width = KonstantenUndFunktionen.GrößeBerechnen(11)});
                Image Icon = new Image() { Margin = new Thickness(0, 0, 5, 0), Source = ImageSource, HorizontalOptions = LayoutOptions.Start };
                Children.Add(Icon);
            }
            
            // Default star column that takes the rest of the width for the text stack.
            ColumnDefinitions.Add(new ColumnDefinition());

            StackLayout stack = new StackLayout() { Orientation = StackOrientation.Vertical };
            if (ÜberschriftView != null)
            {
                stack.Children.Add(ÜberschriftView);
            }

            if (Value != null)
            {
                // Overrides whatever vertical option the caller set on the value view.
                Value.VerticalOptions = LayoutOptions.Start;                                
                stack.Children.Add(Value);
            }

            this.Children.Add(stack);
            Grid.SetColumn(stack, 1);

        }

        private void Start(ImageSource ImageSource, View ÜberschriftView, View Value1, View Value2, View SwitchLabel, bool toggeled)
        {           
            
            // When exactly one value is given, the nested conditional picks it and the plain
            // single-value layout is used, with no switch.
            if ( Value1 == null || Value2 == null)
            {
                View value = Value1 == null ? Value2 == null ? null : Value2 : Value1;
                if ( value != null)
                {
                    Start(ImageSource,  ÜberschriftView, value);
                    return;
                }
            }

            Switcher1 = Value1;
            Switcher2 = Value2;
                        
            HorizontalOptions = LayoutOptions.FillAndExpand;
            if (ImageSource == null)
            {
                // Without an icon, column 0 is an empty star column and the values go in a
                // GrößeBerechnen(80) column.
                ColumnDefinitions.Add(new ColumnDefinition());
                ColumnDefinitions.Add(new ColumnDefinition() { Width = KonstantenUndFunktionen.GrößeBerechnen(80) });
            }
            else
            {
                // With an icon the three columns are 1, 7 and 3 star: at 330 units, before
                // spacing, that gives 30, 210 and 90.
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                Image Icon = new Image() { Margin = new Thickness(0, 0, 5, 0), Source = ImageSource, HorizontalOptions = LayoutOptions.Start };
                Children.Add(Icon);

                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(7, GridUnitType.Star) });
            }


            layout = new StackLayout() { Orientation = StackOrientation.Vertical };
            if (ÜberschriftView != null)
            {
                layout.Children.Add(ÜberschriftView);
            }

            Switcher1.VerticalOptions = LayoutOptions.Start;
            Switcher2.VerticalOptions = LayoutOptions.Start;


            // Value1 goes in first, and the initial toggled state is applied below.
            layout.Children.Add(Switcher1);

            Children.Add(layout);
            Grid.SetColumn(layout, 1);


            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });

            StackLayout stack = new StackLayout() { VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Vertical };
            if (SwitchLabel != null)
            {
                stack.Children.Add(SwitchLabel);
            }
            // The handler is attached after IsToggled is set, so it does not run for the initial
            // value. The block at the end swaps in Value2 when the switch starts on.
            Switcher = new Switch() { HorizontalOptions = LayoutOptions.Center, IsToggled = toggeled };
            Switcher.Toggled += Check_Toggled;
            stack.Children.Add(Switcher);

            this.Children.Add(stack);
            Grid.SetColumn(stack, 2);

            if (toggeled)
            {
                layout.Children.Remove(Switcher1);
                layout.Children.Add(Switcher2);
            }
        }

        /// <summary>
        /// Removes the hidden value before adding the other, so the stack always holds the heading
        /// and exactly one value. That value then receives focus.
        /// </summary>
        private void Check_Toggled(object sender, EventArgs e)
        {
            Switch switchControl = (Switch)sender;
            if (switchControl.IsToggled)
            {
                layout.Children.Remove(Switcher1);
                layout.Children.Add(Switcher2);
                Switcher2.Focus();
            }
            else
            {
                layout.Children.Remove(Switcher2);
                layout.Children.Add(Switcher1);
                Switcher1.Focus();
            }

            IsToggled = switchControl.IsToggled;
        }

        public void HideImage()
        {
            // Collapses the first column to zero width. This hides the icon, or the empty star
            // column in the no-icon switch layout.
            this.ColumnDefinitions[0].Width = 0;
        }
    }
}
