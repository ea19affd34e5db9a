/*
 * Builds the lock-adding page and, in code, the row layout for the page's barrel list. The
 * constructor loads the XAML, then gives `lvBarrels` a template that makes a new cell for each
 * barrel item. Each cell binds its inputs to that item's `Index`, `Description`,
 * `CustomOpeningTime` and `OverrideOpeningTime`. Its delete icon sends the item to a command on
 * the page's own binding context.
 */
using System;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockAdd : ContentPage
    {
        public LockAdd()
        {
            // The template is assigned only after `InitializeComponent`, because `lvBarrels` is
            // the control declared in the XAML.
            InitializeComponent();
            lvBarrels.ItemTemplate = CreateLockBarrelTemplate();
        }

        private DataTemplate CreateLockBarrelTemplate()
        {
            // The factory lambda runs once per cell the list creates, so every cell gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(30, 0, 20, 0),
                    RowSpacing = 0
                };
                // The four rows total 135 units (35 + 35 + 30 + 35). The columns split the width
                // 3:5:1, so with 900 units left after margins they get 300, 500 and 100.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var indexLabel = new Label
                {
                    Text = "Index",
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(indexLabel, 0);
                Grid.SetColumn(indexLabel, 0);
                grid.Children.Add(indexLabel);

                var indexPicker = new Picker
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker))
                };
                // `SelectedIndex` is zero-based while the items read "1" to "8", so an `Index` of
                // 0 shows "1" and 7 shows "8". A value outside 0–7 has no matching item.
                indexPicker.SetBinding(Picker.SelectedIndexProperty, "Index");
                Grid.SetRow(indexPicker, 0);
                Grid.SetColumn(indexPicker, 1);
                indexPicker.Items.Add("1");
                indexPicker.Items.Add("2");
                indexPicker.Items.Add("3");
                indexPicker.Items.Add("4");
                indexPicker.Items.Add("5");
                indexPicker.Items.Add("6");
                indexPicker.Items.Add("7");
                indexPicker.Items.Add("8");
                grid.Children.Add(indexPicker);

                var descriptionLabel = new Label
                {
                    Text = "Description",
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(descriptionLabel, 1);
                Grid.SetColumn(descriptionLabel, 0);
                grid.Children.Add(descriptionLabel);

                var descriptionEntry = new Entry
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                descriptionEntry.SetBinding(Entry.TextProperty, "Description");
                Grid.SetRow(descriptionEntry, 1);
                Grid.SetColumn(descriptionEntry, 1);
                grid.Children.Add(descriptionEntry);

                var openingTimeLabel = new Label
                {
                    Text = "Opening time",
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center
                };
                // This label sits in row 2 beside the override checkbox, while the time entry it
                // names sits below it in row 3.
                Grid.SetRow(openingTimeLabel, 2);
                Grid.SetColumn(openingTimeLabel, 0);
                grid.Children.Add(openingTimeLabel);

                var openingTimeEntry = new Entry
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                openingTimeEntry.SetBinding(Entry.TextProperty, "CustomOpeningTime");
                // `IsEnabled` and the checkbox share the `OverrideOpeningTime` path, so ticking
                // the box enables editing of the custom time.
                openingTimeEntry.SetBinding(VisualElement.IsEnabledProperty, "OverrideOpeningTime");
                Grid.SetRow(openingTimeEntry, 3);
                Grid.SetColumn(openingTimeEntry, 1);
                grid.Children.Add(openingTimeEntry);

                var overrideLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(overrideLayout, 2);
                Grid.SetColumn(overrideLayout, 1);

                var overrideCheckBox = new CheckBox
                {
                    Color = Color.Black
                };
                overrideCheckBox.SetBinding(CheckBox.IsCheckedProperty, "OverrideOpeningTime");
                overrideLayout.Children.Add(overrideCheckBox);

                var overrideLabel = new Label
                {
                    Text = "Override time",
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                overrideLayout.Children.Add(overrideLabel);
                grid.Children.Add(overrideLayout);

                var deleteView = new ContentView
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(deleteView, 0);
                Grid.SetColumn(deleteView, 2);
                // Spanning all four rows keeps the delete icon vertically centred against the
                // whole cell.
                Grid.SetRowSpan(deleteView, 4);

                var deleteTap = new TapGestureRecognizer();
                // Each cell's binding context is its barrel item, so the command is found through
                // the page (`source: this`) and its `BindingContext`. Without that source the path
                // would be looked up on the item.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DeleteLockBarrelCommand", source: this));
                // The "." path passes the barrel item itself as the command parameter, which tells
                // the command which row to delete.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                deleteView.GestureRecognizers.Add(deleteTap);

                var trashImage = new TintedImage
                {
                    HeightRequest = 20,
                    Source = ImageSource.FromFile("trash.png")
                };
                // A dynamic resource reference keeps the icon's tint in step with the
                // `Scheme.Highlight.Base` resource if it changes at run time.
                trashImage.SetDynamicResource(TintedImage.TintColorProperty, "Scheme.Highlight.Base");
                deleteView.Content = trashImage;
                grid.Children.Add(deleteView);

                // The grid is wrapped in a `ViewCell` because list templates must produce cells
                // rather than bare views.
                return new ViewCell { View = grid };
            });
        }
    }		
}
