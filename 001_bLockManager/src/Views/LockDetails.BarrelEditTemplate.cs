/*
 * Builds the row template for a lock's barrels, where each cell shows an index picker, a
 * description, an opening-time override and a delete icon, all bound to one barrel item. Each cell
 * reads and writes its item through bindings, while delete goes through a command on the page's
 * own binding context.
 */
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
	public partial class LockDetails : ContentPage
	{
		/// <summary>
		/// The lambda runs once for each cell the list creates, so every cell gets its own controls
		/// and bindings.
		/// </summary>
		private DataTemplate CreateLockBarrelTemplate()
		{
			return new DataTemplate(() =>
			{
				// Star widths 3:5:1 split the width left after the margins into ninths: labels
				// 3/9, inputs 5/9, the delete column 1/9.
				var grid = new Grid
				{
					Margin = new Thickness(30, 0, 20, 0),
					RowSpacing = 0,
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(35) },
						new RowDefinition { Height = new GridLength(35) },
						new RowDefinition { Height = new GridLength(30) },
						new RowDefinition { Height = new GridLength(35) }
					},
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
						new ColumnDefinition { Width = GridLength.Star }
					}
				};

				var indexLabel = new Label
				{
					Text = "Index",
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.Center
				};
				grid.Children.Add(indexLabel, 0, 0);

				var indexPicker = new Picker
				{
					StyleId = "IndexPicker",
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker))
				};
				// SelectedIndex is zero-based, so the item shown as "1" sets Index to 0 and the
				// eight items cover Index 0 to 7.
				indexPicker.SetBinding(Picker.SelectedIndexProperty, "Index");
				indexPicker.Items.Add("1");
				indexPicker.Items.Add("2");
				indexPicker.Items.Add("3");
				indexPicker.Items.Add("4");
				indexPicker.Items.Add("5");
				indexPicker.Items.Add("6");
				indexPicker.Items.Add("7");
				indexPicker.Items.Add("8");
				grid.Children.Add(indexPicker, 1, 0);

				var descriptionLabel = new Label
				{
					Text = "Description",
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.Center
				};
				grid.Children.Add(descriptionLabel, 0, 1);

				var descriptionEntry = new Entry
				{
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
					VerticalTextAlignment = TextAlignment.Center
				};
				descriptionEntry.SetBinding(Entry.TextProperty, "Description");
				grid.Children.Add(descriptionEntry, 1, 1);

				var openingTimeLabel = new Label
				{
					Text = "Opening time",
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.Center
				};
				grid.Children.Add(openingTimeLabel, 0, 2);

				var openingTimeEntry = new Entry
				{
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
					VerticalTextAlignment = TextAlignment.Center
				};
				openingTimeEntry.SetBinding(Entry.TextProperty, "CustomOpeningTime");
				// Because this shares OverrideOpeningTime with the checkbox, ticking the box
				// enables the entry and unticking disables it.
				openingTimeEntry.SetBinding(VisualElement.IsEnabledProperty, "OverrideOpeningTime");
				grid.Children.Add(openingTimeEntry, 1, 3);

				var overrideLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};
				var overrideCheckBox = new CheckBox
				{
					Color = Color.Black
				};
				overrideCheckBox.SetBinding(CheckBox.IsCheckedProperty, "OverrideOpeningTime");
				overrideLayout.Children.Add(overrideCheckBox);
				overrideLayout.Children.Add(new Label
				{
					Text = "Override time",
					VerticalOptions = LayoutOptions.Center,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
				});
				// The checkbox sits in row 2 beside the "Opening time" label, and the entry it
				// controls sits below it in row 3.
				grid.Children.Add(overrideLayout, 1, 2);

				var deleteTap = new TapGestureRecognizer();
				// The cell's binding context is the barrel item, so source: this makes the binding
				// resolve against the page's BindingContext, where the command lives.
				deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteLockBarrelCommand", source: this));
				// "." passes the cell's own barrel item to the command.
				deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

				var trashImage = new TintedImage
				{
					HeightRequest = 20,
					Source = ImageSource.FromFile("trash.png")
				};
				// A dynamic resource retints the icon if that resource changes later.
				trashImage.SetDynamicResource(TintedImage.TintColorProperty, "Scheme.Highlight.Base");

				var deleteView = new ContentView
				{
					VerticalOptions = LayoutOptions.Center,
					Content = trashImage
				};
				deleteView.GestureRecognizers.Add(deleteTap);
				// Left 2, right 3, top 0, bottom 4 place the icon in the last column across all
				// four rows.
				grid.Children.Add(deleteView, 2, 3, 0, 4);

				return new ViewCell { View = grid };
			});
		}
	}
}
