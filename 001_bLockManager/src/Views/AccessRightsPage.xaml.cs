using System;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    public partial class AccessRightsPage : global::Xamarin.Forms.ContentPage
    {
        public AccessRightsPage()
        {
            InitializeComponent();
            list.ItemTemplate = new global::Xamarin.Forms.DataTemplate(() => new PhoneItemTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate());
            listTab.ItemTemplate = CreateAccessRightItemTemplate();
            pageList.ItemTemplate = CreateLabelItemTemplate();
        }

        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(AccessRightsPage));
            this.picker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Picker>(this, "picker");
            this.searchBar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "searchBar");
            this.searchBarTab = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "searchBarTab");
        }

        private sealed class PhoneItemTemplate
        {
            internal object[] parentValues;
            internal AccessRightsPage root;

            public PhoneItemTemplate() { }

            internal object LoadDataTemplate()
            {
                var __rowDefinition1 = new global::Xamarin.Forms.RowDefinition();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__rowDefinition1, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 180, 38);
                var __rowDefinition2 = new global::Xamarin.Forms.RowDefinition();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__rowDefinition2, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 181, 38);
                var __rowDefinition3 = new global::Xamarin.Forms.RowDefinition();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__rowDefinition3, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 182, 38);
                var __columnDefinition1 = new global::Xamarin.Forms.ColumnDefinition();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__columnDefinition1, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 185, 38);
                var __columnDefinition2 = new global::Xamarin.Forms.ColumnDefinition();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__columnDefinition2, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 186, 38);
                var __image1 = new global::Xamarin.Forms.Image();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__image1, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 189, 34);
                var __bindingExtension1 = new global::Xamarin.Forms.Xaml.BindingExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__bindingExtension1, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 203, 51);
                var __span1 = new global::Xamarin.Forms.Span();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__span1, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 203, 46);
                var __span2 = new global::Xamarin.Forms.Span();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__span2, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 204, 46);
                var __formattedString1 = new global::Xamarin.Forms.FormattedString();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__formattedString1, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 202, 42);
                var __label1 = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__label1, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 197, 34);
                var __bindingExtension2 = new global::Xamarin.Forms.Xaml.BindingExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__bindingExtension2, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 214, 51);
                var __span3 = new global::Xamarin.Forms.Span();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__span3, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 214, 46);
                var __span4 = new global::Xamarin.Forms.Span();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__span4, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 215, 46);
                var __bindingExtension3 = new global::Xamarin.Forms.Xaml.BindingExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__bindingExtension3, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 216, 51);
                var __span5 = new global::Xamarin.Forms.Span();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__span5, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 216, 46);
                var __formattedString2 = new global::Xamarin.Forms.FormattedString();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__formattedString2, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 213, 42);
                var __label2 = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__label2, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 209, 34);
                var __bindingExtension4 = new global::Xamarin.Forms.Xaml.BindingExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__bindingExtension4, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 226, 51);
                var __span6 = new global::Xamarin.Forms.Span();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__span6, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 226, 46);
                var __formattedString3 = new global::Xamarin.Forms.FormattedString();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__formattedString3, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 225, 42);
                var __label3 = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__label3, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 221, 34);
                var __grid2 = new global::Xamarin.Forms.Grid();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__grid2, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 178, 30);
                var __dataObject3 = new global::Xamarin.Forms.ViewCell();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__dataObject3, new global::System.Uri(@"Views\AccessRightsPage.xaml;assembly=bLockManager", global::System.UriKind.RelativeOrAbsolute), 177, 26);
                var __ns3 = new global::Xamarin.Forms.Internals.NameScope();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(__dataObject3, __ns3);
                __grid2.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0.0, 5.0));
                __grid2.SetValue(global::Xamarin.Forms.Grid.RowSpacingProperty, 0.0);
                __rowDefinition1.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                __grid2.RowDefinitions.Add(__rowDefinition1);
                __rowDefinition2.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                __grid2.RowDefinitions.Add(__rowDefinition2);
                __rowDefinition3.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                __grid2.RowDefinitions.Add(__rowDefinition3);
                __columnDefinition1.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("50"));
                __grid2.ColumnDefinitions.Add(__columnDefinition1);
                __columnDefinition2.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                __grid2.ColumnDefinitions.Add(__columnDefinition2);
                __image1.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(15.0, 5.0, 5.0, 5.0));
                __image1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
                __image1.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
                __image1.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 3);
                __image1.SetValue(global::Xamarin.Forms.Image.AspectProperty, global::Xamarin.Forms.Aspect.AspectFit);
                __image1.SetValue(global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("key_147x60.png"));
                __grid2.Children.Add(__image1);
                __label1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                __label1.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
                __label1.SetValue(global::Xamarin.Forms.Label.FontAttributesProperty, new global::Xamarin.Forms.FontAttributesConverter().ConvertFromInvariantString("Bold"));
                __bindingExtension1.Path = "Name";
                var __bindingBase1 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bindingExtension1).ProvideValue(null);
                __span1.SetBinding(global::Xamarin.Forms.Span.TextProperty, __bindingBase1);
                __formattedString1.Spans.Add(__span1);
                __span2.SetValue(global::Xamarin.Forms.Span.TextProperty, " ");
                __formattedString1.Spans.Add(__span2);
                __label1.SetValue(global::Xamarin.Forms.Label.FormattedTextProperty, __formattedString1);
                __grid2.Children.Add(__label1);
                __label2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                __label2.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
                __bindingExtension2.Path = "User.FirstName";
                var __bindingBase2 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bindingExtension2).ProvideValue(null);
                __span3.SetBinding(global::Xamarin.Forms.Span.TextProperty, __bindingBase2);
                __formattedString2.Spans.Add(__span3);
                __span4.SetValue(global::Xamarin.Forms.Span.TextProperty, "  ");
                __formattedString2.Spans.Add(__span4);
                __bindingExtension3.Path = "User.LastName";
                var __bindingBase3 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bindingExtension3).ProvideValue(null);
                __span5.SetBinding(global::Xamarin.Forms.Span.TextProperty, __bindingBase3);
                __formattedString2.Spans.Add(__span5);
                __label2.SetValue(global::Xamarin.Forms.Label.FormattedTextProperty, __formattedString2);
                __grid2.Children.Add(__label2);
                __label3.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                __label3.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
                __bindingExtension4.Path = "LockBarrel.Lock.Name";
                var __bindingBase4 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bindingExtension4).ProvideValue(null);
                __span6.SetBinding(global::Xamarin.Forms.Span.TextProperty, __bindingBase4);
                __formattedString3.Spans.Add(__span6);
                __label3.SetValue(global::Xamarin.Forms.Label.FormattedTextProperty, __formattedString3);
                __grid2.Children.Add(__label3);
                __dataObject3.View = __grid2;
                return __dataObject3;
            }
        }

        private sealed partial class PageLabelTemplate
        {
            internal object[] parentValues;
            internal AccessRightsPage root;

            public PageLabelTemplate() { }
        }
    }
}
