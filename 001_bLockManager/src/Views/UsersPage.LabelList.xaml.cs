/*
 * Builds the users page, loading its layout from the paired XAML markup.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
	public partial class UsersPage : ContentPage
	{
		public UsersPage()
		{
			InitializeComponent();
		}
	}
}
