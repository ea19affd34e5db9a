/*
 * Frame-based dialog whose constructor loads the layout declared in its paired XAML markup.
 */
using Xamarin.Forms;

namespace bLockManager.Dialogs
{
    public partial class DeviceDialog : Frame
    {
        public DeviceDialog()
        {
            InitializeComponent();
        }
    }
}
