/*
 * A Frame whose content is declared in XAML, compiled at build time and built on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

using bLockManager.Data;

namespace bLockManager.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterKeysDialog : Frame
    {

        public EnterKeysDialog()
        {
            // Builds the XAML-declared child elements; without this call the frame stays empty.
            InitializeComponent();
        }
    }
}
