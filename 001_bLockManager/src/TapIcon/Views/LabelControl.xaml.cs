/*
 * Creates a content view whose XAML content goes to Text, creating the shared theme data on first
 * use and binding to the shared view model.
 */
using Vellavo.Common.WC.XF.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TapIcon.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ContentProperty("Text")]
    public partial class LabelControl : ContentView
    {
        public LabelControl()
        {
            if (ContentViewGeneric.Td == null)
                ContentViewGeneric.Td = new ThemeData();

            BindingContext = ContentViewGeneric.ContentViewModel;

            InitializeComponent();
        }

    }
}
