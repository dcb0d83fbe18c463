// Stand-in for Syncfusion's SfButton, SfRadioButton and SfRadioGroup (Syncfusion.Buttons.XForms),
// which no registry serves: the members the app's pages use, working as the real controls do.
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum LineBreakMode
    {
        NoWrap,
        WordWrap,
        CharacterWrap,
        HeadTruncation,
        TailTruncation,
        MiddleTruncation
    }

    public class SfButton : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfButton));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfButton), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfButton), 14.0);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfButton));
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfButton), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(SfButton), TextAlignment.Center);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfButton));
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(SfButton), LineBreakMode.NoWrap);

        /// <summary>
        /// Text and Command only store values here: no content shows the text and nothing invokes
        /// Command, unlike Syncfusion's SfButton, which draws its text and executes Command when
        /// tapped.
        /// </summary>
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public bool? IsChecked { get; internal set; }
    }

    public class SfRadioButton : SfButton
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfRadioButton), false, BindingMode.TwoWay, propertyChanged: OnIsCheckedChanged);
        public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(SfRadioButton), Color.Default);
        public static readonly BindableProperty UncheckedColorProperty = BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(SfRadioButton), Color.Default);

        /// <summary>
        /// Nothing here reacts to a tap, so IsChecked changes only when it is set; Syncfusion's
        /// radio button checks itself when tapped.
        /// </summary>
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color CheckedColor { get => (Color)GetValue(CheckedColorProperty); set => SetValue(CheckedColorProperty, value); }
        public Color UncheckedColor { get => (Color)GetValue(UncheckedColorProperty); set => SetValue(UncheckedColorProperty, value); }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadioButton button = (SfRadioButton)bindable;
            // Within a group, checking one button unchecks the others.
            if ((bool?)newValue == true && button.Parent is SfRadioGroup group)
            {
                foreach (SfRadioButton other in group.Children.OfType<SfRadioButton>().Where(b => b != button && b.IsChecked == true).ToList())
                {
                    other.IsChecked = false;
                }
            }
            button.StateChanged?.Invoke(button, new StateChangedEventArgs { IsChecked = (bool?)newValue });
        }
    }

    public class SfRadioGroup : StackLayout
    {
    }
}
