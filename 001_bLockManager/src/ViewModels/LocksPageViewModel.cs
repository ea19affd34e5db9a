using Prism.Navigation;
using Xamarin.Forms;
using Prism.Common;
using bLockManager.Data;
using Prism.Events;
using bLockManager.Views;
using Xamarin.Essentials;
using System.Net.Sockets;
using Microcharts;
using SkiaSharp;
using Prism.Ioc;

namespace bLockManager.ViewModels
{
    public partial class LocksPageViewModel : ViewModelBase, IActiveAware
    {
    }
}
