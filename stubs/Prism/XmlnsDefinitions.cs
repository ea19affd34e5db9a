// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the XAML
// namespace http://prismlibrary.com, which the app's XAML uses for PrismApplication (App.xaml),
// ViewModelLocator, DialogLayout and EventToCommandBehavior.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.DryIoc")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Services.Dialogs.Xaml")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Behaviors")]
