/*
 * Frame view whose content is defined in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestNewPassword : Frame
    {
        public RequestNewPassword()
        {
            // Builds the XAML-defined children; without this call the Frame stays empty.
            InitializeComponent();        
        }
    }
}
