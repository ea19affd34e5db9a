/*
 * Builds the row layouts for four lists on a role details page, so that names show alone or beside
 * a check box. Each template wraps a one-row, two-column grid in a ViewCell. A label bound to the
 * item's "Name" sits in the grid, and the selectable variants add a check box bound to
 * "IsSelected". The templates are built once and then assigned to the XAML-declared lists in the
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoleDetails : ContentPage
    {
        /// <summary>
        /// Static, so every RoleDetails instance shares these templates, while each template's
        /// lambda still builds a new cell for every item shown.
        /// </summary>
        internal static readonly DataTemplate ColumnNameCellTemplate = CreateColumnNameCellTemplate();

        internal static readonly DataTemplate SelectableCellTemplate = CreateSelectableCellTemplate(20);

        internal static readonly DataTemplate NameCellTemplate = CreateNameCellTemplate();

        /// <summary>
        /// Same layout as SelectableCellTemplate, but the name is indented 10 instead of 20.
        /// </summary>
        internal static readonly DataTemplate CompactSelectableCellTemplate = CreateSelectableCellTemplate(10);

        public RoleDetails()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the named lists from the XAML.
            privilegesList.ItemTemplate = ColumnNameCellTemplate;
            editPrivilegesList.ItemTemplate = SelectableCellTemplate;
            privilegesListTab.ItemTemplate = NameCellTemplate;
            editPrivilegesListTab.ItemTemplate = CompactSelectableCellTemplate;
        }

        private static Grid CreateCellGrid(Thickness margin, GridLength firstColumn, GridLength secondColumn)
        {
            var grid = new Grid
            {
                Margin = margin,
                RowSpacing = 0
            };
            // One fixed row 30 units high with no row spacing, so each cell is a single line.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = firstColumn });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = secondColumn });
            return grid;
        }

        private static Label CreateNameLabel(double leftMargin)
        {
            var label = new Label
            {
                Margin = new Thickness(leftMargin, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty, "Name");
            return label;
        }

        private static DataTemplate CreateColumnNameCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = CreateCellGrid(new Thickness(0, 0, 0, 0),
                    new GridLength(1, GridUnitType.Star),
                    new GridLength(2, GridUnitType.Star));

                // The label goes in column 1 of a 1:2 star split, so in a 300-wide row it starts
                // at 100 and gets 200.
                grid.Children.Add(CreateNameLabel(0), 1, 0);

                return new ViewCell { View = grid };
            });
        }

        private static DataTemplate CreateNameCellTemplate()
        {
            return new DataTemplate(() =>
            {
                // Thickness(0, 5) pads 5 above and below, and the 5:1 split gives the name five
                // sixths of the width.
                var grid = CreateCellGrid(new Thickness(0, 5),
                    new GridLength(5, GridUnitType.Star),
                    GridLength.Star);

                grid.Children.Add(CreateNameLabel(10), 0, 0);

                return new ViewCell { View = grid };
            });
        }

        private static DataTemplate CreateSelectableCellTemplate(double labelLeftMargin)
        {
            return new DataTemplate(() =>
            {
                var grid = CreateCellGrid(new Thickness(0, 5),
                    new GridLength(5, GridUnitType.Star),
                    GridLength.Star);

                grid.Children.Add(CreateNameLabel(labelLeftMargin), 0, 0);

                var checkBox = new CheckBox
                {
                    Margin = new Thickness(0, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    Color = Color.Black
                };
                checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
                // The check box takes the narrow right column and sits at its bottom right, 20 in
                // from the edge.
                grid.Children.Add(checkBox, 1, 0);

                return new ViewCell { View = grid };
            });
        }
    }    
}
