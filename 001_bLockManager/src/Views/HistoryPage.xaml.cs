using bLockManager.ViewModels;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace bLockManager.Views {
    public partial class HistoryPage : ContentPage {
        /// <summary>
        /// The phone's sort picker: its items in order, as the tablet's Time and User column headers sort.
        /// </summary>
        static readonly (string, ListSortDirection)[] sorts = { ("Timestamp", ListSortDirection.Ascending), ("Timestamp", ListSortDirection.Descending), ("username", ListSortDirection.Ascending), ("username", ListSortDirection.Descending) };

        public HistoryPage() {
            // Loads the XAML, including the ListItemTemplate resource, before anything uses it.
            InitializeComponent();
            list.ItemTemplate = CreateHistoryItemTemplate();
            listTab.ItemTemplate = new DataTemplate(() => new TabletItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
            pageList.ItemTemplate = new DataTemplate(CreateLabelItemCell);
            // The first item is the order the view model starts with.
            picker.SelectedIndex = 0;
            picker.SelectedIndexChanged += (s, e) => ((HistoryPageViewModel)BindingContext).SortCommand.Execute(sorts[picker.SelectedIndex]);
        }
    }
}
