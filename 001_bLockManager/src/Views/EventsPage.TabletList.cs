/*
 * Builds the row template for a list of events. Each row is a three-column grid showing an item's
 * timestamp, its converted log level and a message label. The message label's single span is bound
 * to the page's view model and carries a tap command. Styles and converters come from a helper
 * that searches the page's resources before the application's.
 */
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;
using bLockManager.Data;
using Xamarin.Forms.Internals;
using bLockManager.ViewModels;

namespace bLockManager.Views
{
	public partial class EventsPage : ContentPage
	{
		private DataTemplate CreateEventItemTemplate()
		{
			// The factory runs once for each cell the list creates, so each row gets its own grid,
			// labels and gesture.
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					Style = (Style)FindStaticResource("GridMargin"),
					BackgroundColor = Color.White,
					RowSpacing = 0,
					ColumnSpacing = 1
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				// Star widths of 2, 1 and 7 split the row ten ways, giving 20%, 10% and 70% of its
				// width.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });

				var timestampLabel = new Label();
				Grid.SetRow(timestampLabel, 0);
				Grid.SetColumn(timestampLabel, 0);
				timestampLabel.SetBinding(Label.TextProperty, new Binding("Timestamp"));
				timestampLabel.Margin = new Thickness(0, 0, 5, 0);
				grid.Children.Add(timestampLabel);

				var logLevelLabel = new Label();
				Grid.SetRow(logLevelLabel, 0);
				Grid.SetColumn(logLevelLabel, 1);
				logLevelLabel.SetBinding(Label.TextProperty, new Binding("LogLevel", converter: (IValueConverter)FindStaticResource("LogLevelConverter")));
				grid.Children.Add(logLevelLabel);

				var messageLabel = new Label();
				Grid.SetRow(messageLabel, 0);
				Grid.SetColumn(messageLabel, 2);
				messageLabel.Text = "";
				messageLabel.SetBinding(LabelBehavior.FormattedTextProperty, new Binding(".", BindingMode.OneWay));

				// Bindings that use this element as their source read the page's BindingContext
				// instead of the row's event item.
				var pageReference = this.FindByName<Element>("PageName");

				var span = new Span();
				span.SetBinding(Span.TextProperty, new Binding("BindingContext.IsRefreshing", source: pageReference));

				var tapGesture = new TapGestureRecognizer();
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectCmd", source: pageReference));
				tapGesture.CommandParameter = "1";
				span.GestureRecognizers.Add(tapGesture);

				var formattedText = new FormattedString();
				formattedText.Spans.Add(span);
				messageLabel.FormattedText = formattedText;
				grid.Children.Add(messageLabel);

				return new ViewCell { View = grid };
			});
		}

		private object FindStaticResource(string key)
		{
			// Page resources take precedence over application resources with the same key. A
			// missing key returns null, which the casts above pass through as null.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
