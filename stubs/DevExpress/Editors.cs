// Stand-in for DevExpress.XamarinForms.Editors: SimpleButton (a Xamarin.Forms Button), ComboBoxEdit (a Picker),
// DateEdit (a DatePicker) and NumericEdit (an Entry holding a decimal value). The editors' label is the Forms
// view's title/placeholder, their text font its font.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
    public enum CornerMode
    {
        Round
    }

    public class SimpleButton : Button
    {
        /// <summary>
        /// Only the top-left value of the radius reaches the Forms button, so the corners cannot
        /// differ here.
        /// </summary>
        public static readonly new BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(SimpleButton), default(CornerRadius),
                propertyChanged: (b, alt, neu) => ((Button)b).CornerRadius = (int)((CornerRadius)neu).TopLeft);

        /// <summary>The button's image, shown beside its text.</summary>
        public ImageSource Icon
        {
            get => ImageSource;
            set => ImageSource = value;
        }

        /// <summary>
        /// IconColor, CornerMode and HorizontalContentAlignment are only stored; unlike the
        /// DevExpress button, they change nothing that is drawn.
        /// </summary>
        public Color IconColor { get; set; } = Color.Default;

        public double BorderThickness
        {
            get => BorderWidth;
            set => BorderWidth = value;
        }

        public new CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public CornerMode CornerMode { get; set; } = CornerMode.Round;

        public TextAlignment HorizontalContentAlignment { get; set; } = TextAlignment.Center;
    }

    public class ComboBoxEdit : Picker
    {
        public ComboBoxEdit()
        {
            SelectedIndexChanged += (s, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SelectionChanged;

        public string LabelText
        {
            get => Title;
            set => Title = value;
        }

        public Color LabelColor
        {
            get => TitleColor;
            set => TitleColor = value;
        }

        /// <summary>
        /// The focused colours are only stored, because this stub draws no focus state.
        /// </summary>
        public Color FocusedLabelColor { get; set; }

        public Color FocusedBorderColor { get; set; }

        public string TextFontFamily
        {
            get => FontFamily;
            set => FontFamily = value;
        }

        public double TextFontSize
        {
            get => FontSize;
            set => FontSize = value;
        }
    }

    public class DateEdit : DatePicker
    {
        /// <summary>
        /// LabelText and LabelColor are only stored, so unlike DevExpress no label is shown.
        /// UseNativePicker changes nothing, because the Forms date picker is always used.
        /// </summary>
        public string LabelText { get; set; }

        public Color LabelColor { get; set; }

        public Color FocusedLabelColor { get; set; }

        public Color FocusedBorderColor { get; set; }

        public bool UseNativePicker { get; set; }

        public string TextFontFamily
        {
            get => FontFamily;
            set => FontFamily = value;
        }

        public string DisplayFormat
        {
            get => Format;
            set => Format = value;
        }
    }

    /// <summary>
    /// An entry for a number. Typing sets Value (empty text: no value); setting Value shows it in DisplayFormat.
    /// ValueChanged follows every change of Value.
    /// </summary>
    public class NumericEdit : Entry
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(decimal?), typeof(NumericEdit), null, BindingMode.TwoWay,
                propertyChanged: (b, alt, neu) => ((NumericEdit)b).WertGeändert());

        bool tippt;

        public NumericEdit()
        {
            Keyboard = Keyboard.Numeric;
            TextChanged += (s, e) => TextÜbernehmen();
        }

        public event EventHandler ValueChanged;

        public decimal? Value
        {
            get => (decimal?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Suffix is only stripped from typed text; unlike DevExpress, WertGeändert never shows it
        /// after the number.
        /// </summary>
        public string Suffix { get; set; }

        public string DisplayFormat { get; set; }

        public bool AllowNullValue { get; set; }

        public Color HelpTextColor { get; set; }

        public string LabelText
        {
            get => Placeholder;
            set => Placeholder = value;
        }

        public Color LabelColor
        {
            get => PlaceholderColor;
            set => PlaceholderColor = value;
        }

        public Color FocusedLabelColor { get; set; }

        public Color FocusedBorderColor { get; set; }

        public string TextFontFamily
        {
            get => FontFamily;
            set => FontFamily = value;
        }

        void TextÜbernehmen()
        {
            if (tippt)
                return;
            string text = (Text ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(Suffix) && text.EndsWith(Suffix, StringComparison.Ordinal))
                text = text.Substring(0, text.Length - Suffix.Length).Trim();

            tippt = true;
            try
            {
                if (text.Length == 0)
                {
                    if (AllowNullValue)
                        Value = null;
                }
                else if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal wert))
                {
                    Value = wert;
                }
            }
            finally
            {
                tippt = false;
            }
        }

        void WertGeändert()
        {
            if (!tippt)
            {
                tippt = true;
                try
                {
                    Text = Value.HasValue
                        ? (string.IsNullOrEmpty(DisplayFormat) ? Value.Value.ToString(CultureInfo.CurrentCulture) : Value.Value.ToString(DisplayFormat, CultureInfo.CurrentCulture))
                        : string.Empty;
                }
                finally
                {
                    tippt = false;
                }
            }
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
