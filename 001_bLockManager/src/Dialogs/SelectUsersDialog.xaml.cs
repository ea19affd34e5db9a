/*
 * Code-behind for a Frame-based dialog view whose XAML layout is compiled at build time.
 */
using Prism.Services.Dialogs.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectUsersDialog : Frame
    {
        public SelectUsersDialog()
        {
            // Builds the elements declared in the XAML; without this call the frame stays empty.
            InitializeComponent();
        }
    }
}
