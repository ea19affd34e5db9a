/*
 * Adds per-field error messages, keyed by case-sensitive field name; the dictionary is empty, not
 * null, unless it is replaced.
 */
using System.Collections.Generic;
using System;

namespace DraneTra.ClientLibrary.Resources
{
	public class ValidationProblemDetails : ProblemDetails
	{
		public IDictionary<string, string[]> Errors { get; set; } = new Dictionary<string, string[]>(StringComparer.Ordinal);
	}
}
