using Prism.Mvvm;

namespace bLockManager.Data
{
    /// <summary>
    /// A lock barrel as the lock forms edit it; the opening time is typed as text and only sent
    /// when OverrideOpeningTime is set.
    /// </summary>
    public class LockDetailsBarrel : BindableBase
    {
        private byte index;
        private string description;
        private bool overrideOpeningTime;
        private string customOpeningTime;

        public int? LockBarrelId { get; set; }
        public byte Index { get => index; set => SetProperty(ref index, value); }
        public string Description { get => description; set => SetProperty(ref description, value); }
        public bool OverrideOpeningTime { get => overrideOpeningTime; set => SetProperty(ref overrideOpeningTime, value); }
        public string CustomOpeningTime { get => customOpeningTime; set => SetProperty(ref customOpeningTime, value); }

        public byte? CustomOpeningTimeValue => OverrideOpeningTime && byte.TryParse(CustomOpeningTime, out var value) ? value : (byte?)null;

        public void TrimInputFields()
        {
            Description = Description.SecureTrim();
            CustomOpeningTime = CustomOpeningTime.SecureTrim();
        }
    }
}
