using Essential.Interfaces.Commands;
using Newtonsoft.Json.Linq;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocksPage : ContentPage
    {
        /// <summary>
        /// Holds no logic; search, profile choice, settings and refresh bind to the page's
        /// BindingContext.
        /// </summary>
        public LocksPage()
        {
            // Must run first: it builds the XAML tree that the named controls refer to.
            InitializeComponent();
        }
    }
}
