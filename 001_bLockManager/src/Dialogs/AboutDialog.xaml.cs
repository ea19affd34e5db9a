/*
 * Code-behind for a Frame whose XAML is compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutDialog : Frame
    {
        public AboutDialog()
        {
            // Builds the child controls declared in the paired XAML markup.
            InitializeComponent ();
        }
    }
}
