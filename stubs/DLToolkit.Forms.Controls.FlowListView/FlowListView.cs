// Stand-in for DLToolkit's FlowListView (not served): a ListView with the two properties the XAML
// sets. With one column a flow list is a plain list, so FlowItemTemplate becomes the ItemTemplate.
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowColumnCountProperty =
            BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1);

        public static readonly BindableProperty FlowItemTemplateProperty =
            BindableProperty.Create(nameof(FlowItemTemplate), typeof(DataTemplate), typeof(FlowListView), null,
                propertyChanged: (view, oldValue, newValue) => ((FlowListView)view).ItemTemplate = (DataTemplate)newValue);

        public int FlowColumnCount
        {
            get => (int)GetValue(FlowColumnCountProperty);
            set => SetValue(FlowColumnCountProperty, value);
        }

        public DataTemplate FlowItemTemplate
        {
            get => (DataTemplate)GetValue(FlowItemTemplateProperty);
            set => SetValue(FlowItemTemplateProperty, value);
        }
    }
}
