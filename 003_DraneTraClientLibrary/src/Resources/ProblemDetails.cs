/*
 * Holds an error body's type, title, status, detail and instance. Newtonsoft.Json places any other
 * JSON properties into Extensions, whose keys are compared ordinally and case-sensitively.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DraneTra.ClientLibrary.Resources
{
	public class ProblemDetails
	{
		public string Type { get; set; }

		public string Title { get; set; }

		public int? Status { get; set; }

		public string Detail { get; set; }

		public string Instance { get; set; }

		[JsonExtensionData]
		public IDictionary<string, object> Extensions { get; } = new Dictionary<string, object>(StringComparer.Ordinal);
	}
}
