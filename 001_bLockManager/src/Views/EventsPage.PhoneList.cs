/*
 * Builds the phone layout's parts of EventsPage in code: a runtime loader that parses the page's
 * XAML and fetches its named controls, a row template for event cells, and a resource lookup that
 * the template uses for its converter. Each cell binds both to its own event item and, through the
 * element held in PageName, to the page's view model, so PageName must be assigned before any cell
 * is created. Resource lookup tries the page's own dictionary first, then the application's.
 */
using Xamarin.Forms.Xaml;

namespace bLockManager.Views {
    using System;
    using bLockManager.Data;
    using Xamarin.Forms;
    
    
    public partial class EventsPage : ContentPage {
        
        private void __InitComponentRuntime() {
            // The XAML tree must exist before the FindByName lookups below can find anything, and
            // each cast throws if a named element has another type.
            this.LoadFromXaml(typeof(EventsPage));
            this.PageName = ((Xamarin.Forms.ContentPage)(this.FindByName("PageName")));
            this.picker = ((Xamarin.Forms.Picker)(this.FindByName("picker")));
            this.searchBar = ((Xamarin.Forms.SearchBar)(this.FindByName("searchBar")));
            this.searchBarTab = ((Xamarin.Forms.SearchBar)(this.FindByName("searchBarTab")));
            this.listTab = ((Xamarin.Forms.ListView)(this.FindByName("listTab")));
        }
        
        private ViewCell LoadEventTemplate() {
            // The grid has two auto-height rows in one auto-width column: row 0 holds the
            // page-level refresh text and row 1 the event's level and time.
            var grid = new Grid {
                Margin = new Thickness(10d, 8d),
                RowSpacing = 0d
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            
            var refreshLabel = new Label { Text = "" };
            Grid.SetRow(refreshLabel, 0);
            Grid.SetColumn(refreshLabel, 0);
            // The "." path binds that property to the cell's event item itself, one way.
            refreshLabel.SetBinding(LabelBehavior.FormattedTextProperty, new Binding(".", BindingMode.OneWay));
            var refreshSpan = new Span();
            // The cell's BindingContext is the event item, so page-wide values are reached by
            // using PageName as the source and walking to its BindingContext.
            refreshSpan.SetBinding(Span.TextProperty, new Binding("BindingContext.IsRefreshing", source: PageName));
            var selectGesture = new TapGestureRecognizer();
            selectGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectCmd", source: PageName));
            // Tapping the refresh text sends the fixed string "1" to the page view model's
            // SelectCmd.
            selectGesture.CommandParameter = "1";
            refreshSpan.GestureRecognizers.Add(selectGesture);
            var refreshText = new FormattedString();
            refreshText.Spans.Add(refreshSpan);
            refreshLabel.FormattedText = refreshText;
            grid.Children.Add(refreshLabel);
            
            var eventLabel = new Label { FontSize = 14d };
            Grid.SetRow(eventLabel, 1);
            Grid.SetColumn(eventLabel, 0);
            var eventText = new FormattedString();
            var levelSpan = new Span();
            // If FindResource finds no LogLevelConverter, the converter is null and LogLevel is
            // shown unconverted.
            levelSpan.SetBinding(Span.TextProperty, new Binding("LogLevel", converter: (IValueConverter)FindResource("LogLevelConverter")));
            eventText.Spans.Add(levelSpan);
            eventText.Spans.Add(new Span { Text = ": " });
            var timestampSpan = new Span();
            timestampSpan.SetBinding(Span.TextProperty, new Binding("Timestamp"));
            eventText.Spans.Add(timestampSpan);
            eventLabel.FormattedText = eventText;
            grid.Children.Add(eventLabel);
            
            // Each call builds a new grid and cell, so no controls are shared between rows.
            return new ViewCell { View = grid };
        }
        
        private object FindResource(string key) {
            // Page resources take precedence over application ones, and a key found in neither
            // yields null instead of throwing.
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            return null;
        }
    }
}
