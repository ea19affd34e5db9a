/*
 * Builds the add-user form in code; device idiom picks the phone or tablet layout.
 */
using Plugin.CrossPlatformTintedImage.Abstractions;
using Prism.Behaviors;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace bLockManager.Views
{
    public partial class UserAdd : ContentPage
    {
        /// <summary>
        /// Role lists show only when both privilege bindings equal True.
        /// </summary>
        private void InitializeComponent()
        {
            const string highlightKey = "Scheme.Highlight.Base";
            double smallEntryFont = Device.GetNamedSize(NamedSize.Small, typeof(Entry));

            SetValue(ViewModelLocator.AutowireViewModelProperty, true);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Title = "Add user";

            // Title bar
            var toolbarLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var span = new Span
            {
                Text = "Create new user",
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                FontAttributes = FontAttributes.None
            };
            ((IDynamicResourceHandler)span).SetDynamicResource(Span.TextColorProperty, highlightKey);
            var formattedString = new FormattedString();
            formattedString.Spans.Add(span);
            var label = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = formattedString
            };
            toolbarLayout.Children.Add(label);

            var contentView = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "CreateCommand");
            contentView.GestureRecognizers.Add(tapGestureRecognizer);
            var tintedImage = new TintedImage
            {
                HeightRequest = 20d,
                Margin = new Thickness(0, 0, 20, 0)
            };
            ((IDynamicResourceHandler)tintedImage).SetDynamicResource(TintedImage.TintColorProperty, highlightKey);
            tintedImage.Source = "save.png";
            contentView.Content = tintedImage;
            toolbarLayout.Children.Add(contentView);

            var contentView1 = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.End
            };
            var tapGestureRecognizer1 = new TapGestureRecognizer();
            tapGestureRecognizer1.SetBinding(TapGestureRecognizer.CommandProperty, "AbortCommand");
            contentView1.GestureRecognizers.Add(tapGestureRecognizer1);
            var tintedImage1 = new TintedImage
            {
                HeightRequest = 20d,
                Margin = new Thickness(0, 0, 20, 0)
            };
            ((IDynamicResourceHandler)tintedImage1).SetDynamicResource(TintedImage.TintColorProperty, highlightKey);
            tintedImage1.Source = "cancel.png";
            contentView1.Content = tintedImage1;
            toolbarLayout.Children.Add(contentView1);

            NavigationPage.SetTitleView(this, toolbarLayout);

            // Page content
            var darkLayout = new ScrollView { BackgroundColor = Color.White };
            var stackLayout2 = new StackLayout { BackgroundColor = Color.White };

            // Phone layout
            var stackLayout = new StackLayout
            {
                IsVisible = Device.Idiom != TargetIdiom.Tablet
            };

            var grid = new Grid
            {
                Padding = new Thickness(10, 10, 10, 0),
                RowSpacing = 5d
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            var label1 = new Label { Text = "Username", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label1, 0);
            Grid.SetColumn(label1, 0);
            grid.Children.Add(label1);
            var entry = new Entry { FontSize = smallEntryFont, HeightRequest = 40d, Keyboard = Keyboard.Email };
            entry.SetBinding(Entry.TextProperty, "UserName");
            Grid.SetRow(entry, 0);
            Grid.SetColumn(entry, 1);
            grid.Children.Add(entry);

            var label2 = new Label { Text = "Email address", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label2, 1);
            Grid.SetColumn(label2, 0);
            grid.Children.Add(label2);
            var entry1 = new Entry { FontSize = smallEntryFont, HeightRequest = 40d, Keyboard = Keyboard.Email };
            entry1.SetBinding(Entry.TextProperty, "Email");
            Grid.SetRow(entry1, 1);
            Grid.SetColumn(entry1, 1);
            grid.Children.Add(entry1);

            var label3 = new Label { Text = "First name", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label3, 2);
            Grid.SetColumn(label3, 0);
            grid.Children.Add(label3);
            var entry2 = new Entry { FontSize = smallEntryFont, HeightRequest = 40d };
            entry2.SetBinding(Entry.TextProperty, "FirstName");
            Grid.SetRow(entry2, 2);
            Grid.SetColumn(entry2, 1);
            grid.Children.Add(entry2);

            var label4 = new Label { Text = "Last name", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label4, 3);
            Grid.SetColumn(label4, 0);
            grid.Children.Add(label4);
            var entry3 = new Entry { FontSize = smallEntryFont, HeightRequest = 40d };
            entry3.SetBinding(Entry.TextProperty, "LastName");
            Grid.SetRow(entry3, 3);
            Grid.SetColumn(entry3, 1);
            grid.Children.Add(entry3);

            var label5 = new Label { Text = "Company", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label5, 4);
            Grid.SetColumn(label5, 0);
            grid.Children.Add(label5);
            var entry4 = new Entry { FontSize = smallEntryFont, HeightRequest = 40d, Keyboard = Keyboard.Email };
            entry4.SetBinding(Entry.TextProperty, "CompanyName");
            Grid.SetRow(entry4, 4);
            Grid.SetColumn(entry4, 1);
            grid.Children.Add(entry4);

            var label6 = new Label { Text = "New password", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label6, 5);
            Grid.SetColumn(label6, 0);
            grid.Children.Add(label6);
            var entry5 = new Entry { IsPassword = true, FontSize = smallEntryFont, HeightRequest = 40d, Keyboard = Keyboard.Email };
            entry5.SetBinding(Entry.TextProperty, "Password");
            Grid.SetRow(entry5, 5);
            Grid.SetColumn(entry5, 1);
            grid.Children.Add(entry5);

            var label7 = new Label { Text = "Confirm password", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label7, 6);
            Grid.SetColumn(label7, 0);
            grid.Children.Add(label7);
            var entry6 = new Entry { IsPassword = true, FontSize = smallEntryFont, HeightRequest = 40d, Keyboard = Keyboard.Email };
            entry6.SetBinding(Entry.TextProperty, "PasswordConfirmation");
            Grid.SetRow(entry6, 6);
            Grid.SetColumn(entry6, 1);
            grid.Children.Add(entry6);

            stackLayout.Children.Add(grid);

            var label8 = new Label
            {
                Text = "Select user roles",
                Margin = new Thickness(10, 20, 0, 0),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            stackLayout.Children.Add(label8);

            var eorg_roles = new ListView
            {
                Margin = new Thickness(10, 10, 0, 10),
                RowHeight = 40,
                IsVisible = false,
                BackgroundColor = Color.Transparent
            };
            eorg_roles.SetBinding(VisualElement.HeightRequestProperty, "RolesHeight");
            eorg_roles.SetBinding(ListView.ItemsSourceProperty, "EditOrganisationRoles");
            eorg_roles.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.RowAnimationsEnabledProperty, false);

            var multiTrigger = new MultiTrigger(typeof(ListView));
            multiTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("currentUser.HasSetUserOrganisationRolesPrivilege"),
                Value = "True"
            });
            multiTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("currentUser.HasViewOrganisationRolesPrivilege"),
                Value = "True"
            });
            multiTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            eorg_roles.Triggers.Add(multiTrigger);

            var orgItemTapped = new EventToCommandBehavior { EventName = "ItemTapped", EventArgsParameterPath = "Item" };
            orgItemTapped.SetBinding(EventToCommandBehavior.CommandProperty, "SelectRole");
            eorg_roles.Behaviors.Add(orgItemTapped);

            var roleTemplate = new DataTemplate();
            var roleTemplateLoader = new PhoneRoleTemplate();
            roleTemplateLoader.parentValues = new object[] { roleTemplate, eorg_roles, stackLayout, stackLayout2, darkLayout, this };
            roleTemplateLoader.root = this;
            ((IDataTemplate)roleTemplate).LoadTemplate = roleTemplateLoader.LoadDataTemplate;
            eorg_roles.ItemTemplate = roleTemplate;
            eorg_roles.Footer = new Label();
            stackLayout.Children.Add(eorg_roles);

            stackLayout2.Children.Add(stackLayout);

            // Tablet layout
            var tabletLayout = new StackLayout
            {
                IsVisible = Device.Idiom == TargetIdiom.Tablet,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var grid1 = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 1d,
                BackgroundColor = Color.White
            };
            grid1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var userDetailsLayout = new StackLayout { Margin = new Thickness(10, 0, 20, 0) };
            Grid.SetColumn(userDetailsLayout, 0);
            Grid.SetRow(userDetailsLayout, 0);

            var label9 = new Label
            {
                Text = "User details",
                Margin = new Thickness(10, 10, 0, 10),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            ((IDynamicResourceHandler)label9).SetDynamicResource(Label.TextColorProperty, highlightKey);
            userDetailsLayout.Children.Add(label9);

            var grid2 = new Grid
            {
                Padding = new Thickness(10, 10, 10, 0),
                RowSpacing = 10d
            };
            grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            var label10 = new Label { Text = "Username", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label10, 0);
            Grid.SetColumn(label10, 0);
            grid2.Children.Add(label10);
            var entry7 = new Entry { FontSize = smallEntryFont, HeightRequest = 40d, Keyboard = Keyboard.Email };
            entry7.SetBinding(Entry.TextProperty, "UserName");
            Grid.SetRow(entry7, 0);
            Grid.SetColumn(entry7, 1);
            grid2.Children.Add(entry7);

            var label11 = new Label { Text = "Email address", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label11, 1);
            Grid.SetColumn(label11, 0);
            grid2.Children.Add(label11);
            var entry8 = new Entry { FontSize = smallEntryFont, HeightRequest = 40d, Keyboard = Keyboard.Email };
            entry8.SetBinding(Entry.TextProperty, "Email");
            Grid.SetRow(entry8, 1);
            Grid.SetColumn(entry8, 1);
            grid2.Children.Add(entry8);

            var label12 = new Label { Text = "First name", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label12, 2);
            Grid.SetColumn(label12, 0);
            grid2.Children.Add(label12);
            var entry9 = new Entry { FontSize = smallEntryFont, HeightRequest = 40d };
            entry9.SetBinding(Entry.TextProperty, "FirstName");
            Grid.SetRow(entry9, 2);
            Grid.SetColumn(entry9, 1);
            grid2.Children.Add(entry9);

            var label13 = new Label { Text = "Last name", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label13, 3);
            Grid.SetColumn(label13, 0);
            grid2.Children.Add(label13);
            var entry10 = new Entry { FontSize = smallEntryFont, HeightRequest = 40d };
            entry10.SetBinding(Entry.TextProperty, "LastName");
            Grid.SetRow(entry10, 3);
            Grid.SetColumn(entry10, 1);
            grid2.Children.Add(entry10);

            var label14 = new Label { Text = "Company", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label14, 4);
            Grid.SetColumn(label14, 0);
            grid2.Children.Add(label14);
            var entry11 = new Entry { FontSize = smallEntryFont, HeightRequest = 40d, Keyboard = Keyboard.Email };
            entry11.SetBinding(Entry.TextProperty, "CompanyName");
            Grid.SetRow(entry11, 4);
            Grid.SetColumn(entry11, 1);
            grid2.Children.Add(entry11);

            var label15 = new Label { Text = "Password", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label15, 5);
            Grid.SetColumn(label15, 0);
            grid2.Children.Add(label15);
            var entry12 = new Entry { IsPassword = true, FontSize = smallEntryFont, HeightRequest = 40d, Keyboard = Keyboard.Email };
            entry12.SetBinding(Entry.TextProperty, "Password");
            Grid.SetRow(entry12, 5);
            Grid.SetColumn(entry12, 1);
            grid2.Children.Add(entry12);

            var label16 = new Label { Text = "Confirm password", FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(label16, 6);
            Grid.SetColumn(label16, 0);
            grid2.Children.Add(label16);
            var entry13 = new Entry { IsPassword = true, FontSize = smallEntryFont, HeightRequest = 40d, Keyboard = Keyboard.Email };
            entry13.SetBinding(Entry.TextProperty, "PasswordConfirmation");
            Grid.SetRow(entry13, 6);
            Grid.SetColumn(entry13, 1);
            grid2.Children.Add(entry13);

            userDetailsLayout.Children.Add(grid2);
            grid1.Children.Add(userDetailsLayout);

            var boxView = new BoxView
            {
                BackgroundColor = Color.LightGray,
                WidthRequest = 1d,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(boxView, 1);
            Grid.SetRow(boxView, 0);
            grid1.Children.Add(boxView);

            var stackLayout1 = new StackLayout { Margin = new Thickness(10, 0, 20, 0) };
            Grid.SetColumn(stackLayout1, 2);
            Grid.SetRow(stackLayout1, 0);

            var label17 = new Label
            {
                Text = "Select user roles",
                Margin = new Thickness(10, 10, 0, 10),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            ((IDynamicResourceHandler)label17).SetDynamicResource(Label.TextColorProperty, highlightKey);
            stackLayout1.Children.Add(label17);

            var eorg_roles1 = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 40,
                IsVisible = false,
                BackgroundColor = Color.Transparent
            };
            eorg_roles1.SetBinding(VisualElement.HeightRequestProperty, "RolesHeight");
            eorg_roles1.SetBinding(ListView.ItemsSourceProperty, "EditOrganisationRoles");
            eorg_roles1.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.RowAnimationsEnabledProperty, false);

            var multiTrigger1 = new MultiTrigger(typeof(ListView));
            multiTrigger1.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("currentUser.HasSetUserOrganisationRolesPrivilege"),
                Value = "True"
            });
            multiTrigger1.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("currentUser.HasViewOrganisationRolesPrivilege"),
                Value = "True"
            });
            multiTrigger1.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            eorg_roles1.Triggers.Add(multiTrigger1);

            var orgItemTapped1 = new EventToCommandBehavior { EventName = "ItemTapped", EventArgsParameterPath = "Item" };
            orgItemTapped1.SetBinding(EventToCommandBehavior.CommandProperty, "SelectRole");
            eorg_roles1.Behaviors.Add(orgItemTapped1);

            var roleTemplate1 = new DataTemplate();
            var roleTemplateLoader1 = new TabletRoleTemplate();
            roleTemplateLoader1.parentValues = new object[] { roleTemplate1, eorg_roles1, stackLayout1, grid1, tabletLayout, stackLayout2, darkLayout, this };
            roleTemplateLoader1.root = this;
            ((IDataTemplate)roleTemplate1).LoadTemplate = roleTemplateLoader1.LoadDataTemplate;
            eorg_roles1.ItemTemplate = roleTemplate1;
            eorg_roles1.Footer = new Label();
            stackLayout1.Children.Add(eorg_roles1);

            grid1.Children.Add(stackLayout1);
            tabletLayout.Children.Add(grid1);
            stackLayout2.Children.Add(tabletLayout);

            darkLayout.Content = stackLayout2;
            Content = darkLayout;
        }
    }
}
