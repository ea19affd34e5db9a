/*
 * Code-behind for a Frame whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoDialog : Frame
    {
        public InfoDialog()
        {
            // Creates the XAML-declared child views, which do not exist before this call.
            InitializeComponent();
        }
    }
}
