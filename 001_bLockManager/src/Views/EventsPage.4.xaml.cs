using bLockManager.Data;
using bLockManager.ViewModels;
using Prism.Navigation;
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
            list.ItemTemplate = new DataTemplate(LoadEventTemplate);
            listTab.ItemTemplate = CreateEventItemTemplate();
            pageList.ItemTemplate = CreateLabelItemTemplate();
        }
    }
}
