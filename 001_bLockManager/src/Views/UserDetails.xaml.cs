/*
 * Xamarin.Forms page that, once its XAML loads, gives each of four role lists its own row
 * template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
	public partial class UserDetails : ContentPage
	{
		public UserDetails ()
		{
			// Must run first, because it creates the list controls assigned below.
			InitializeComponent ();
			rolesList.ItemTemplate = new DataTemplate(CreateNameCell);
			editRolesList.ItemTemplate = new DataTemplate(CreateSelectableNameCell);
			rolesListTab.ItemTemplate = new DataTemplate(CreateIndentedNameCell);
			editRolesListTab.ItemTemplate = new DataTemplate(CreateIndentedSelectableNameCell);
		}
	}
}
