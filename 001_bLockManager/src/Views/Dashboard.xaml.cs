/*
 * Builds the page from its XAML, then sets the access log list's item template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    public partial class Dashboard : ContentPage
    {
        public Dashboard()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates accessLogList.
            accessLogList.ItemTemplate = new DataTemplate(LoadDataTemplate);
        }
    }
}
