/*
 * Code-behind for a Frame-based dialog whose content is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordDialog : Frame
    {
        public PasswordDialog()
        {
            // Builds the XAML-defined children; named elements are unset before this call.
            InitializeComponent();
        }
    }
}
