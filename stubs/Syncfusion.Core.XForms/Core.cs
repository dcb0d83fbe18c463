// Stand-in for Syncfusion's SfTextInputLayout and licence provider (Syncfusion.Core.XForms,
// Syncfusion.Licensing), which no registry serves.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout));

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        // No key is valid here: the key is refused and the controls run as a trial, as
        // Syncfusion's do without a licence.
        public static void RegisterLicense(string licenseKey)
        {
            Console.WriteLine("Syncfusion: the licence key is not valid. This application was built using a trial version of Syncfusion Essential Studio.");
        }
    }
}
