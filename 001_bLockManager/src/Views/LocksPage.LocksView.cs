/*
 * Lists locks on a page whose compiled XAML must supply its controls and a LocksPageViewModel as
 * BindingContext. Two lists get label-cell templates from CreateLabelCellTemplate, then LocksView
 * is wired to the view model, with selection changes running SelectLockCmd and items coming from
 * Locks. Each LocksView row is built in code as a one-row grid of three labels bound to SystemId
 * (through the SystemIdConverter resource), Name and Address.
 */
using bLockManager.Models;
using bLockManager.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocksPage : ContentPage
    {
        public LocksPage()
        {
            // This creates pageList, pageListTab and LocksView and applies the XAML, so it must
            // run before any of them is touched.
            InitializeComponent();
            pageList.ItemTemplate = CreateLabelCellTemplate();
            pageListTab.ItemTemplate = CreateLabelCellTemplate();
            // A null BindingContext makes the next line throw NullReferenceException, and any
            // other type makes this cast throw InvalidCastException.
            var vm = (LocksPageViewModel)BindingContext;
            LocksView.SelectionChangedCommand = vm.SelectLockCmd;
            LocksView.ItemsSource = vm.Locks;

            // The factory runs for each row the view builds, so every row gets its own three
            // labels.
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                var systemIdLabel = new Label();
                // All labels share row 0, and columns 0 to 2 split the width equally: at 302 wide,
                // minus two 1-unit gaps, each column gets 100.
                Grid.SetRow(systemIdLabel, 0);
                Grid.SetColumn(systemIdLabel, 0);
                // If the resource is not an IValueConverter, the as cast yields null and SystemId
                // is shown unconverted.
                systemIdLabel.SetBinding(Label.TextProperty, new Binding { Path = "SystemId", Converter = (Application.Current.Resources["SystemIdConverter"]) as Xamarin.Forms.IValueConverter });

                var nameLabel = new Label();
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding { Path = "Name" });

                var addressLabel = new Label();
                Grid.SetRow(addressLabel, 0);
                Grid.SetColumn(addressLabel, 2);
                addressLabel.SetBinding(Label.TextProperty, new Binding { Path = "Address" });

                // A collection view takes a plain view, not a cell, as the row's root.
                return new Grid
                {
                    Style = (Style)Application.Current.Resources["GridMargin"],
                    BackgroundColor = Color.White,
                    RowSpacing = 0,
                    ColumnSpacing = 1,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") }
                    },
                    Children =
                    {
                        systemIdLabel,
                        nameLabel,
                        addressLabel,
                    }
                };
            });
            LocksView.ItemTemplate = dataTemplate;
        }
    }
}
