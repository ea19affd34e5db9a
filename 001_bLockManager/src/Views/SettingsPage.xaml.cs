using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Binding context comes from Prism autowiring in the XAML, not here.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
