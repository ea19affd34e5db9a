/*
 * Immutable pair of a property name and a sort direction, rendered as name_asc or name_desc by
 * ToQueryParameterValueString.
 */
namespace DraneTra.ClientLibrary
{
	public class OrderByParameter
	{
		public OrderByParameter(string propertyName, OrderByDirection direction)
		{
			PropertyName = propertyName;
			Direction = direction;
		}

		//
		// Properties
		//

		public string PropertyName { get; }

		public OrderByDirection Direction { get; }
	}
}
