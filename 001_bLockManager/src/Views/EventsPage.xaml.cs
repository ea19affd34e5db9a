/*
 * Sets up EventsPage by giving its three lists their item templates and wiring the phone's sort
 * picker to the view model's sort command.
 */
using bLockManager.Data;
using bLockManager.ViewModels;
using Prism.Navigation;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsPage : ContentPage
    {
        public EventsPage()
        {
            InitializeComponent();
            // Passing the method as a factory makes the DataTemplate call LoadEventTemplate for
            // each cell it creates.
            list.ItemTemplate = new DataTemplate(LoadEventTemplate);
            listTab.ItemTemplate = CreateEventItemTemplate();
            pageList.ItemTemplate = CreateLabelItemTemplate();
            // The phone's sort picker: its first item is the order the view model starts with.
            picker.SelectedIndex = 0;
            // Index 0 sorts by Timestamp ascending and any other index descending. BindingContext
            // must be an EventsPageViewModel by then, or the cast throws. Because index 0 is set
            // before this handler is attached, construction does not run the command.
            picker.SelectedIndexChanged += (s, e) => ((EventsPageViewModel)BindingContext).SortCommand.Execute(("Timestamp", picker.SelectedIndex == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending));
        }
    }
}
