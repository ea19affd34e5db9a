/*
 * Immutable key and untyped value that become one key=value pair of a request query string.
 */
namespace DraneTra.ClientLibrary
{
	public class QueryParameter
	{
		public QueryParameter(string key, object value)
		{
			Key = key;
			Value = value;
		}

		//
		// Properties
		//

		public string Key { get; }

		public object Value { get; }
	}
}
