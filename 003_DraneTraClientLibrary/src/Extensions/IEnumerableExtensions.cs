/*
 * Turns order-by parameters into a single comma-separated query value made of name_direction
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DraneTra.ClientLibrary.Extensions
{
	public static class IEnumerableExtensions
	{
		public static string ToQueryParameterValueString(this IEnumerable<OrderByParameter> orderByParameters)
		{
			if (orderByParameters == null || orderByParameters.Count() == 0) return "";

			var result = new StringBuilder();
			foreach (var orderByParameter in orderByParameters)
			{
				// Entries with a null or empty name are skipped, and any direction other than
				// Descending becomes "asc". For example, ("date", Descending), ("", Ascending),
				// ("name", Ascending) give "date_desc,name_asc".
				if (string.IsNullOrEmpty(orderByParameter.PropertyName) == false)
				{
					var direction = orderByParameter.Direction == OrderByDirection.Descending ? "desc" : "asc";
					result.Append(orderByParameter.PropertyName + "_" + direction + ",");
				}
			}

			return result.ToString().TrimEnd(',');
		}
	}
}
