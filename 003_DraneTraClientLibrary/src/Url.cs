/*
 * Joins path parts with exactly one slash between each pair, trimming slashes only where parts
 * meet; ApiBase uses it to put the version segment in front of a resource path.
 */
using System;
using System.Globalization;

namespace DraneTra.ClientLibrary
{
	internal class Url
	{
		public static string CombineParts(params string[] parts)
		{
			if (parts == null)
			{
				throw new ArgumentNullException(nameof(parts));
			}

			var result = "";
			for (int i = 0; i < parts.Length; ++i)
			{
				if (parts[i] == null)
				{
					throw new ArgumentNullException($"{nameof(parts)}[{i}]");
				}

				// Empty leading parts are skipped this way, so ("", "/a") gives "/a" unchanged.
				if (result.Length == 0)
				{
					result = parts[i];
				}
				else
				{
					result = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", result.TrimEnd('/'), parts[i].TrimStart('/'));
				}
			}

			return result;
		}
	}
}
