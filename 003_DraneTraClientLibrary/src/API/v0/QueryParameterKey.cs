/*
 * Holds fixed query parameter names; four equal the paged methods' parameter names, but Search
 * differs from their searchTerms.
 */
namespace DraneTra.ClientLibrary.API.v0
{
	public static class QueryParameterKey
	{
		public const string PageIndex = "pageIndex";
		public const string PageSize = "pageSize";
		public const string OrderBy = "orderBy";
		public const string IncludeHidden = "includeHidden";
		public const string Search = "search";
	}
}
