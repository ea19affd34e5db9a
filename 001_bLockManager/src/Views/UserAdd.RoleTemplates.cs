/*
 * Builds the row templates for a selectable list of roles in the phone and tablet layouts of the
 * user-add page. Both layouts share one factory that differs only in the name label's left margin.
 * Each row is a ViewCell whose grid holds a label bound to Name and a checkbox bound to
 * IsSelected. The nested loader classes reach the page through their root field and turn a freshly
 * built template into one cell per call.
 */
using bLockManager.Models;

using DraneTra.ClientLibrary.Extensions;

using Prism.Commands;
using Prism.Navigation;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserAdd : ContentPage
    {
        private DataTemplate CreatePhoneRoleItemTemplate()
        {
            // Phone rows indent the name 20, twice the tablet rows' 10.
            return CreateSelectableRowTemplate(20);
        }

        private DataTemplate CreateTabletRoleItemTemplate()
        {
            return CreateSelectableRowTemplate(10);
        }

        /// <summary>
        /// The lambda runs once per created item, so each row gets its own grid, label and
        /// checkbox, and the bindings resolve against that row's BindingContext.
        /// </summary>
        private static DataTemplate CreateSelectableRowTemplate(double labelLeftMargin)
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0, 5),
                    RowSpacing = 0
                };
                // One fixed 30-unit row, and columns split 5:1, so at a width of 360 the label
                // column gets about 300 and the checkbox column about 60, less column spacing.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var nameLabel = new Label
                {
                    Margin = new Thickness(labelLeftMargin, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameLabel, 0);
                Grid.SetRow(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var selectedCheckBox = new CheckBox
                {
                    Margin = new Thickness(0, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    Color = Color.Black
                };
                // CheckBox.IsChecked binds two-way by default, so ticking a row writes back to the
                // item's IsSelected.
                selectedCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
                Grid.SetColumn(selectedCheckBox, 1);
                Grid.SetRow(selectedCheckBox, 0);
                grid.Children.Add(selectedCheckBox);

                // The grid is wrapped in a ViewCell because the template must produce a cell
                // rather than a bare view.
                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Loads the role rows of the phone layout built in InitializeComponent.
        /// </summary>
        private sealed class PhoneRoleTemplate
        {
            internal object[] parentValues;
            internal UserAdd root;

            /// <summary>
            /// root must be set before this call; each call builds a new template and returns a new
            /// ViewCell.
            /// </summary>
            internal object LoadDataTemplate() => root.CreatePhoneRoleItemTemplate().CreateContent();
        }

        /// <summary>
        /// Loads the role rows of the tablet layout built in InitializeComponent.
        /// </summary>
        private sealed class TabletRoleTemplate
        {
            internal object[] parentValues;
            internal UserAdd root;

            internal object LoadDataTemplate() => root.CreateTabletRoleItemTemplate().CreateContent();
        }
    }
}
