using bLockManager.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace bLockManager.Views {
    public partial class HistoryPage : ContentPage {
        public HistoryPage() {
            // Loads the XAML, including the ListItemTemplate resource, before anything uses it.
            InitializeComponent();
            list.ItemTemplate = CreateHistoryItemTemplate();
            listTab.ItemTemplate = new DataTemplate(() => new y { parentValues = new object[] { this } }.LoadDataTemplate());
            pageList.ItemTemplate = new DataTemplate(CreateLabelItemCell);
        }
    }
}
