/*
 * Builds, in code, the list cell used on the lock details page to edit one lock barrel. The cell's
 * controls bind to the barrel item's Index, Description, CustomOpeningTime and OverrideOpeningTime
 * properties. Its delete icon binds to DeleteLockBarrelCommand on the page's own binding context
 * and passes the barrel item as the parameter.
 */
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using bLockManager.Data;
using bLockManager.Services;
using bLockManager.ViewModels;
using Plugin.CrossPlatformTintedImage.Abstractions;

namespace bLockManager.Views
{
	public partial class LockDetails : ContentPage
	{
        /// <summary>
        /// Creates a new cell each time it is called, so each cell gets its own controls and name
        /// scope; bindings resolve against whatever BindingContext the list assigns to the cell.
        /// </summary>
        private ViewCell LoadLockBarrelCell()
        {
            var grid = new Grid
            {
                Margin = new Thickness(30, 0, 20, 0),
                RowSpacing = 0
            };
            // Rows 0, 1 and 3 are 35 high and row 2 is 30. Row 2 holds the opening-time label and
            // the override checkbox, and row 3 holds the time entry alone.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            // Star widths split the space 3:5:1 after the 30/20 margins; for example, 450 units of
            // inner width gives columns of 150, 250 and 50.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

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
                StyleId = "IndexPicker",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker)),
                Items = { "1", "2", "3", "4", "5", "6", "7", "8" }
            };
            // SelectedIndex is zero-based, so Index 0 shows item "1" and Index 7 shows "8". This
            // binding defaults to two-way, so a pick is written back to Index.
            indexPicker.SetBinding(Picker.SelectedIndexProperty, "Index");
            Grid.SetRow(indexPicker, 0);
            Grid.SetColumn(indexPicker, 1);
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
            Grid.SetRow(openingTimeLabel, 2);
            Grid.SetColumn(openingTimeLabel, 0);
            grid.Children.Add(openingTimeLabel);

            var openingTimeEntry = new Entry
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                VerticalTextAlignment = TextAlignment.Center
            };
            // Sits in row 3, column 1, under the override checkbox; the cell of column 0 in that
            // row stays empty.
            openingTimeEntry.SetBinding(Entry.TextProperty, "CustomOpeningTime");
            // Both this entry and the checkbox bind to OverrideOpeningTime. Ticking the box sets
            // the property, which then enables the entry.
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
            // The row and column were attached before the layout is added, so the grid places it
            // in row 2, column 1 beside the opening-time label.
            grid.Children.Add(overrideLayout);

            var deleteView = new ContentView
            {
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(deleteView, 0);
            Grid.SetColumn(deleteView, 2);
            // Spanning all four rows centres the trash icon vertically in the whole cell and gives
            // it the full height of column 2.
            Grid.SetRowSpan(deleteView, 4);

            var deleteTap = new TapGestureRecognizer();
            // The binding source is the element named "LockDetailsPage", looked up once while the
            // cell is built. The command therefore comes from the page's binding context, not from
            // the barrel item bound to the cell.
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.DeleteLockBarrelCommand", source: this.FindByName<LockDetails>("LockDetailsPage")));
            // "." passes the cell's own BindingContext, the barrel item, to the delete command.
            deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            deleteView.GestureRecognizers.Add(deleteTap);

            var trashImage = new TintedImage
            {
                HeightRequest = 20,
                Source = "trash.png"
            };
            // A dynamic resource keeps the tint updated if "Scheme.Highlight.Base" is replaced
            // later.
            trashImage.SetDynamicResource(TintedImage.TintColorProperty, "Scheme.Highlight.Base");
            deleteView.Content = trashImage;
            grid.Children.Add(deleteView);

            var cell = new ViewCell
            {
                View = grid
            };
            // Each cell gets its own name scope, so every cell can register the same "IndexPicker"
            // name without a clash. A lookup from a cell then finds that cell's picker.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);
            nameScope.RegisterName("IndexPicker", indexPicker);

            return cell;
        }
	}
}
