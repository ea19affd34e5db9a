/*
 * Code-behind for a Xamarin.Forms Frame dialog with no logic beyond setup.
 */
using Xamarin.Forms;

namespace bLockManager.Dialogs
{
    public partial class SelectLocksDialog : Frame
    {
        public SelectLocksDialog()
        {
            // Builds the child controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
