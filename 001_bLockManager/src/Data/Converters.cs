/*
 * Value converters for XAML bindings that turn bools, byte ids, indices, log levels, lock actions,
 * dates and access rights into text, colours or images. A value of an unexpected type gets a fixed
 * fallback rather than an exception, except where a number is converted. Only InvertBoolConverter
 * and ViewCellHeightConverter convert back. Every other ConvertBack throws NotSupportedException,
 * so those converters suit one-way bindings only. Date text goes through Configuration's German
 * culture.
 */
using System;
using System.Globalization;
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;
using Xamarin.Forms;

namespace bLockManager.Data
{
    public class InvertBoolConverter : IValueConverter
    {
        /// <summary>
        /// A non-bool or null value counts as false and so gives true. ConvertBack applies the same
        /// flip, so a two-way binding round-trips.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>
    /// True when a text has been entered (not null or white space).
    /// </summary>
    public class MultiTriggerConverter : IValueConverter
    {
        /// <summary>
        /// Null gives false through the null-conditional, and white space gives false. Any other
        /// object is tested by its ToString, so the number 0 gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrWhiteSpace(value?.ToString());
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Same test under its own XAML name, inherited unchanged, including the throwing ConvertBack.
    /// </summary>
    public class DescriptionAvailableConverter : MultiTriggerConverter
    {
    }

    /// <summary>
    /// A row's height as it is.
    /// </summary>
    public class ViewCellHeightConverter : IValueConverter
    {
        /// <summary>
        /// Passes the value through unchanged in both directions.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }

    /// <summary>
    /// A lock's or device's id as upper-case hex without separators.
    /// </summary>
    public class SystemIdConverter : IValueConverter
    {
        /// <summary>
        /// BitConverter writes the bytes in array order as "0A-1B", and dropping the dashes gives
        /// "0A1B", which HexToByteArray turns back into the same array. Anything but a byte array
        /// shows as empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is byte[] bytes ? BitConverter.ToString(bytes).Replace("-", "") : "";
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A barrel's index counted from one, as users number them.
    /// </summary>
    public class BarrelIndexConverter : IValueConverter
    {
        /// <summary>
        /// Convert.ToInt32 accepts byte and int indices alike. Index 0 shows as "1", and null shows
        /// as empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null ? "" : (System.Convert.ToInt32(value) + 1).ToString();
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class LogLevelConverter : IValueConverter
    {
        /// <summary>
        /// A level's number is its position here: 0 is Trace and 5 is Critical.
        /// </summary>
        private static readonly string[] levels = { "Trace", "Debug", "Info", "Warning", "Error", "Critical" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var level = System.Convert.ToInt32(value);
            // A number outside 0..5, such as 7 or -1, is shown as the number itself rather than
            // indexing past the array.
            return level >= 0 && level < levels.Length ? levels[level] : level.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The icon of a lock access log's action.
    /// </summary>
    public class ActionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast yields null for anything that is not a LockAccessAction, which lands in
            // the default branch.
            switch (value as LockAccessAction?)
            {
                // Unlocked and Opened share the open-handle icon.
                case LockAccessAction.Unlocked:
                case LockAccessAction.Opened:
                    return ImageSource.FromFile("openHandle.png");
                case LockAccessAction.OpeningPossible:
                    return ImageSource.FromFile("key_147x60.png");
                case LockAccessAction.OpeningNotPossible:
                    return ImageSource.FromFile("key_853x349_disabled.png");
                // Every other action, and a null or wrong-typed value, shows the closed handle.
                default:
                    return ImageSource.FromFile("closedHandle.png");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Signal level 0 (strong) to 5 (weak) as its icon.
    /// </summary>
    public class RssiSignalConverter : IValueConverter
    {
        /// <summary>
        /// The value's text goes straight into the file name, so 3 gives "signal_3.png". The range
        /// is not checked here.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ImageSource.FromFile($"signal_{value}.png");
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A passive lock (one that is charged by the user) shows the charging icon.
    /// </summary>
    public class IsPassiveConverter : IValueConverter
    {
        /// <summary>
        /// Only a boxed true picks the first image. False, null or any other type picks lock.png.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ImageSource.FromFile(value is bool b && b ? "lock_120x214_closed.png" : "lock.png");
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class IsOpenConverter : IValueConverter
    {
        /// <summary>
        /// Only true shows the open handle, and anything else shows the closed one.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ImageSource.FromFile(value is bool b && b ? "openHandle.png" : "closedHandle.png");
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Known locks are highlighted.
    /// </summary>
    public class BackgroundColorConverter : IValueConverter
    {
        /// <summary>
        /// Known locks get white, while unknown or non-bool values get light grey.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? Color.White : Color.LightGray;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class ConnectionStateColorConverter : IValueConverter
    {
        /// <summary>
        /// This is an exact, case-sensitive match with "Connected". Any other state text, or a
        /// non-string, shows red.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value as string == "Connected" ? Color.Green : Color.Red;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class LastSyncConverter : IValueConverter
    {
        /// <summary>
        /// A nullable DateTime with no value arrives as null, which fails the pattern and shows
        /// "never". A value is formatted with datePatt.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is DateTime time ? Configuration.DisplayTime(Configuration.datePatt, time) : "never";
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A weekday of an access right: black when it is on, grey when it is off.
    /// </summary>
    public class DateColorConverter : IValueConverter
    {
        /// <summary>
        /// A non-bool value also shows grey.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? Color.Black : Color.LightGray;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class DateConverter : IValueConverter
    {
        /// <summary>
        /// The "d" short-date pattern of the German culture gives day.month.year. A value that is
        /// not a date gives empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is DateTime date ? date.ToString("d", Configuration.cultureInfo) : "";
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class TimeConverter : IValueConverter
    {
        /// <summary>
        /// hh is only the hours component, so a span of 26 h 30 min shows as "02:30". Anything but
        /// a TimeSpan gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is TimeSpan time ? time.ToString(@"hh\:mm") : null;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// How long an access right may be used offline, in minutes.
    /// </summary>
    public class OfflineAvailabilityConverter : IValueConverter
    {
        /// <summary>
        /// The value is inserted as it is, so 90 gives "90 min offline" and null gives " min
        /// offline".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => $"{value} min offline";
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// An access right that is valid now shows the shield, one that is not the cancel icon.
    /// </summary>
    public class AccessRightValidConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both ends are inclusive and compared with local DateTime.Now. A null or other-typed
            // value is treated as not valid.
            var valid = value is OfflineAccessLockDto.AccessRightDto right && right.Start <= DateTime.Now && DateTime.Now <= right.End;
            return ImageSource.FromFile(valid ? "shield.png" : "cancel.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
