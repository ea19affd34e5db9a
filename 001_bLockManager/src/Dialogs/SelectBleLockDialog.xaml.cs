using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectBleLockDialog : Frame
    {
        /// <summary>
        /// The list of scanned locks and the cancel button, bound to SelectBleLockDialogViewModel.
        /// </summary>
        public SelectBleLockDialog()
        {
            InitializeComponent();
        }
    }
}
