using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPassword : Frame
    {
        public NewPassword()
        {
            // Builds the controls declared in NewPassword.xaml, compiled at build time.
            InitializeComponent();
        }
    }
}
