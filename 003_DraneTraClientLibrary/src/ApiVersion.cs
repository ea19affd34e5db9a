/*
 * Represents an API version as a major and a minor number, printed and parsed in the form "v1.2".
 * Equality, hashing and all comparison operators go through one private Compare method. Compare
 * handles null operands itself, so the operators also work on null references.
 */
using System;

namespace DraneTra.ClientLibrary
{
	public class ApiVersion : IComparable<ApiVersion>
	{
		public ApiVersion(uint major, uint minor)
		{
			Major = major;
			Minor = minor;
		}

		//
		// Properties
		//

		public uint Major { get; }
		public uint Minor { get; }

		//
		// Methods
		//

		public override string ToString()
		{
			return $"v{Major}.{Minor}";
		}

		//
		// Static Methods
		//

		public static ApiVersion Parse(string version)
		{
			// The leading "v" is optional and only the first two dot-separated parts are read, so
			// "1.2.3" gives v1.2. "1" throws IndexOutOfRangeException, and non-numeric or negative
			// parts throw from uint.Parse.
			if (version.StartsWith("v"))
			{
				version = version.Substring(1);
			}

			var parts = version.Split('.');
			return new ApiVersion(uint.Parse(parts[0]), uint.Parse(parts[1]));
		}

		public static bool TryParse(string version, out ApiVersion result)
		{
			try
			{
				result = Parse(version);
				return true;
			}
			catch
			{
				// Any failure of Parse ends here, including a null string.
				result = null;
				return false;
			}
		}

		//
		// Equality Methods
		//

		private static int Compare(ApiVersion left, ApiVersion right)
		{
			// Two nulls compare equal, a null left operand yields -1 and a null right operand
			// yields 1. Compare returns only -1, 0 or 1, which the operators below rely on when
			// they test for exactly -1 or 1.
			if (ReferenceEquals(left, null) && ReferenceEquals(right, null)) return 0;
			if (ReferenceEquals(left, null)) return -1;
			if (ReferenceEquals(right, null)) return 1;
			if (left.Major < right.Major) return 1;
			if (left.Major > right.Major) return -1;
			if (left.Minor < right.Minor) return 1;
			if (left.Minor > right.Minor) return -1;
			return 0;
		}

		//
		// Implement IComparable<ApiVersion>
		//

		public int CompareTo(ApiVersion other)
		{
			return Compare(this, other);
		}

		//
		// Override Object
		//

		public override bool Equals(object obj)
		{
			// Any object that is not an ApiVersion becomes null here and so is unequal to this
			// instance.
			return (Compare(this, obj as ApiVersion) == 0);
		}

		public override int GetHashCode()
		{
			var hashCode = 317314336;
			hashCode = hashCode * -1521134295 + Major.GetHashCode();
			hashCode = hashCode * -1521134295 + Minor.GetHashCode();
			return hashCode;
		}

		//
		// Equality Operators
		//

		public static bool operator ==(ApiVersion left, ApiVersion right)
		{
			return (Compare(left, right) == 0);
		}

		public static bool operator !=(ApiVersion left, ApiVersion right)
		{
			return (Compare(left, right) != 0);
		}

		public static bool operator <(ApiVersion left, ApiVersion right)
		{
			return (Compare(left, right) == -1);
		}

		public static bool operator >(ApiVersion left, ApiVersion right)
		{
			return (Compare(left, right) == 1);
		}

		public static bool operator <=(ApiVersion left, ApiVersion right)
		{
			return (Compare(left, right) <= 0);
		}

		public static bool operator >=(ApiVersion left, ApiVersion right)
		{
			return (Compare(left, right) >= 0);
		}
	}
}
