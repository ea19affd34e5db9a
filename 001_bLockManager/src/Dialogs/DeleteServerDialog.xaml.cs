/*
 * Code-behind that only loads the XAML-defined frame of the delete-server dialog.
 */
using Xamarin.Forms;

namespace bLockManager.Dialogs
{
    public partial class DeleteServerDialog : Frame
    {
        public DeleteServerDialog()
        {
            InitializeComponent();
        }
    }
}
