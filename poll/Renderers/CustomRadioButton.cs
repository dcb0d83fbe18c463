using Syncfusion.XForms.Buttons;

namespace poll.Renderers
{
    /// <summary>
    /// A radio button that carries a value besides the text it shows.
    /// </summary>
    public class CustomRadioButton : SfRadioButton
    {
        public string Tag { get; set; }
    }
}
