/*
 * Sets up the lock details page, wiring item templates onto its two list views in code once the
 * XAML has loaded. The first list draws each item as a three-row, two-column grid: bold captions
 * on the left, and on the right values bound to Index, Description and CustomOpeningTime. The
 * index passes through a converter looked up by key, first in the page resources and then in the
 * application resources.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockDetails : ContentPage
    {
        public LockDetails()
        {
            // This must run first because it creates lvLocks and lvLocksEdit from the XAML, and
            // setting their properties before that would hit null fields.
            InitializeComponent();
            /*Page RendererFactory custom renderer for grouped list view adds line seperator due this change*/
            lvLocks.SeparatorVisibility = SeparatorVisibility.None;
            // Uneven rows let each cell size to its grid: three 30-unit rows plus a 5-unit top and
            // bottom margin give 100 units per item.
            lvLocks.HasUnevenRows = true;
            lvLocks.ItemTemplate = CreateLockDetailTemplate();
            lvLocksEdit.ItemTemplate = CreateLockBarrelTemplate();

        }

        private DataTemplate CreateLockDetailTemplate()
        {
            // The factory runs for each cell, so every item gets its own grid and labels instead
            // of sharing one set.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0, 5),
                    RowSpacing = 0
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = 30 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 30 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 30 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                grid.Children.Add(new Label
                {
                    Text = "Index",
                    FontAttributes = FontAttributes.Bold
                }, 0, 0);

                var indexLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                // If neither dictionary holds the key, the lookup yields null, the cast gives a
                // null converter, and the raw Index value is shown.
                indexLabel.SetBinding(Label.TextProperty,
                    new Binding("Index", converter: FindStaticResource("BarrelIndexConverter") as IValueConverter));
                grid.Children.Add(indexLabel, 1, 0);

                grid.Children.Add(new Label
                {
                    Text = "Description",
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center
                }, 0, 1);

                var descriptionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                grid.Children.Add(descriptionLabel, 1, 1);

                grid.Children.Add(new Label
                {
                    Text = "Opening time",
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center
                }, 0, 2);

                var openingTimeLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                openingTimeLabel.SetBinding(Label.TextProperty, new Binding("CustomOpeningTime"));
                grid.Children.Add(openingTimeLabel, 1, 2);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// A page entry shadows an application entry with the same key, and a key found in neither
        /// returns null instead of throwing.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
