using Plugin.BluetoothLE;
using Prism.Mvvm;

namespace bLockManager.Data
{
    /// <summary>
    /// A lock barrel seen in a Bluetooth scan: one entry per advertised barrel index, named from
    /// the user's offline access data when the lock is known.
    /// </summary>
    public class BleGalnerelLock : BindableBase
    {
        private string serialNumber;
        private string name;
        private string description;
        private int index;
        private bool isPassiv;

        /// <summary>
        /// Fields other code reaches directly: the scan writes isKnown without a change notice,
        /// and the lock page reads rssiLevel.
        /// </summary>
        public bool isKnown;
        public int rssiLevel;

        public string SerialNumber { get => serialNumber; set => SetProperty(ref serialNumber, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public string Description { get => description; set => SetProperty(ref description, value); }
        public int Index { get => index; set => SetProperty(ref index, value); }
        public bool IsPassiv { get => isPassiv; set => SetProperty(ref isPassiv, value); }
        public bool IsKnown { get => isKnown; set => SetProperty(ref isKnown, value); }
        public int RssiLevel { get => rssiLevel; set => SetProperty(ref rssiLevel, value); }

        public IDevice BleDevice { get; set; }
    }
}
