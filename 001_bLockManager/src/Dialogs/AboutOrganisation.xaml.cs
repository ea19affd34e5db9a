/*
 * Code-behind for a Xamarin.Forms Frame whose content comes from XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace bLockManager.Dialogs {
    public partial class AboutOrganisation : Frame {
        public AboutOrganisation() {
            // Builds the frame's children from the XAML; without it the frame stays empty.
            InitializeComponent();
        }
    }
}
