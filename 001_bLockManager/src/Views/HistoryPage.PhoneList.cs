/*
 * Builds in code the cell template for the history page's list: a three-row grid with an action
 * image on the left and the user, lock name and timestamp stacked on the right. The user line
 * shows the email by default, and triggers replace it with the first and/or last name, depending
 * on which ones the "dataHasBeenEntered" converter reports as entered. Converters are looked up
 * first in the page's resources and then in the application's.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using bLockManager.ViewModels;
using Prism.Navigation;
using Prism.Mvvm;
using bLockManager.Data;

using Microcharts;
using SkiaSharp;
using Microcharts.Forms;

namespace bLockManager.Views
{
    public partial class HistoryPage : ContentPage
    {
		/// <summary>
		/// The factory runs once for each cell the list creates, so every cell gets its own
		/// controls and bindings.
		/// </summary>
		private DataTemplate CreateHistoryItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					Margin = new Thickness(0, 5),
					RowSpacing = 0
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var actionImage = new Image
				{
					Margin = new Thickness(15, 5, 5, 5),
					Aspect = Aspect.AspectFit
				};
				Grid.SetColumn(actionImage, 0);
				Grid.SetRow(actionImage, 0);
				// The image takes the fixed 50-unit column across all three text rows.
				Grid.SetRowSpan(actionImage, 3);
				// If "ActionConverter" is in neither dictionary, the cast receives null and the
				// binding uses no converter.
				actionImage.SetBinding(Image.SourceProperty,
					new Binding("Action", converter: (IValueConverter)FindTemplateResource("ActionConverter")));
				grid.Children.Add(actionImage);

				var userLabel = new Label { FontAttributes = FontAttributes.Bold };
				Grid.SetColumn(userLabel, 1);
				Grid.SetRow(userLabel, 0);
				// The email is the fallback text; a matching trigger below replaces it, and when
				// neither name is entered no trigger matches.
				userLabel.SetBinding(Label.TextProperty, "User.Email");
				// Both names entered: first name, a space, then last name, so "Ana" and "Berg"
				// show as "Ana Berg".
				userLabel.Triggers.Add(CreateUserNameTrigger("True", "True",
					CreateBoundSpan("User.FirstName"),
					new Span { Text = " " },
					CreateBoundSpan("User.LastName")));
				userLabel.Triggers.Add(CreateUserNameTrigger("False", "True",
					CreateBoundSpan("User.LastName")));
				userLabel.Triggers.Add(CreateUserNameTrigger("True", "False",
					CreateBoundSpan("User.FirstName")));
				grid.Children.Add(userLabel);

				var lockLabel = new Label();
				Grid.SetColumn(lockLabel, 1);
				Grid.SetRow(lockLabel, 1);
				var lockText = new FormattedString();
				lockText.Spans.Add(CreateBoundSpan("Lock.Name"));
				lockLabel.FormattedText = lockText;
				grid.Children.Add(lockLabel);

				var timestampLabel = new Label();
				Grid.SetColumn(timestampLabel, 1);
				Grid.SetRow(timestampLabel, 2);
				var timestampText = new FormattedString();
				timestampText.Spans.Add(CreateBoundSpan("Timestamp"));
				timestampLabel.FormattedText = timestampText;
				grid.Children.Add(timestampLabel);

				return new ViewCell { View = grid };
			});
		}

		/// <summary>
		/// The setter applies only while both conditions hold, and the condition values are
		/// compared with the converter's output as the strings "True" and "False".
		/// </summary>
		private MultiTrigger CreateUserNameTrigger(string firstNameEntered, string lastNameEntered, params Span[] spans)
		{
			var trigger = new MultiTrigger(typeof(Label));
			trigger.Conditions.Add(new BindingCondition
			{
				Binding = new Binding("User.FirstName", converter: (IValueConverter)FindTemplateResource("dataHasBeenEntered")),
				Value = firstNameEntered
			});
			trigger.Conditions.Add(new BindingCondition
			{
				Binding = new Binding("User.LastName", converter: (IValueConverter)FindTemplateResource("dataHasBeenEntered")),
				Value = lastNameEntered
			});

			// Each trigger gets its own FormattedString, built from the spans passed for that
			// trigger.
			var text = new FormattedString();
			foreach (var span in spans)
				text.Spans.Add(span);

			trigger.Setters.Add(new Setter
			{
				Property = Label.FormattedTextProperty,
				Value = text
			});
			return trigger;
		}

		private static Span CreateBoundSpan(string path)
		{
			var span = new Span();
			span.SetBinding(Span.TextProperty, path);
			return span;
		}

		/// <summary>
		/// Page resources come before application resources; the result is null when neither
		/// contains the key.
		/// </summary>
		private object FindTemplateResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;

			object applicationValue = null;
			// With no current application or no application resources, the call is skipped and
			// null is returned.
			Application.Current?.Resources?.TryGetValue(key, out applicationValue);
			return applicationValue;
		}
	}
}
