// Stand-in for the DraneTra server: JSON in and out with Newtonsoft's defaults (as 003 writes and
// reads it), problem details for errors, query values, filters, search, order and paging.
using System.Globalization;
using System.Reflection;
using System.Text;
using DraneTra.ClientLibrary.API.v0.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraneTraServer;

/// <summary>An error answer: 400 with errors per field, 401, 403 or 404.</summary>
public class ApiError : Exception
{
	public ApiError(int status, string title, Dictionary<string, string[]> errors = null) : base(title)
	{
		Status = status;
		Errors = errors;
	}

	public int Status { get; }
	public Dictionary<string, string[]> Errors { get; }

	public static ApiError Invalid(string field, string message) => new(400, "One or more validation errors occurred.", new() { [field] = new[] { message } });
	public static ApiError NotFound(string what) => new(404, what + " not found.");
	public static ApiError Forbidden(string why) => new(403, why);
}

public static class Http
{
	static readonly Comparer<object> Order = Comparer<object>.Create((a, b) =>
		a is string x && b is string y ? string.Compare(x, y, StringComparison.OrdinalIgnoreCase) : System.Collections.Comparer.Default.Compare(a, b));

	public static IResult Json(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8);

	public static Task Problem(HttpContext c, ApiError e)
	{
		c.Response.StatusCode = e.Status;
		c.Response.ContentType = "application/problem+json";
		var body = new JObject { ["type"] = $"https://tools.ietf.org/html/rfc9110#section-15.5.{e.Status - 399}", ["title"] = e.Message, ["status"] = e.Status };
		if (e.Errors != null)
			body["errors"] = JObject.FromObject(e.Errors);
		return c.Response.WriteAsync(body.ToString(Formatting.None));
	}

	/// <summary>Throws one 400 naming every check that failed.</summary>
	public static void Validate(params (bool Bad, string Field, string Message)[] checks)
	{
		var errors = checks.Where(x => x.Bad).GroupBy(x => x.Field).ToDictionary(g => g.Key, g => g.Select(x => x.Message).ToArray());
		if (errors.Count > 0)
			throw new ApiError(400, "One or more validation errors occurred.", errors);
	}

	public static async Task<T> Body<T>(HttpContext c) where T : class
	{
		var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
		T body;
		try { body = JsonConvert.DeserializeObject<T>(text); }
		catch (JsonException e) { throw ApiError.Invalid("body", e.Message); }
		return body ?? throw ApiError.Invalid("body", "A JSON body is required.");
	}

	//
	// Query values (keys are case-insensitive; bools come as "True"/"False", dates in round-trip form)
	//

	public static string Q(this HttpContext c, string key) => c.Request.Query[key].ToString() is { Length: > 0 } v ? v : null;
	public static bool QBool(this HttpContext c, string key, bool fallback) => c.Q(key) is string v ? bool.Parse(v) : fallback;
	public static int? QInt(this HttpContext c, string key) => c.Q(key) is string v ? int.Parse(v, CultureInfo.InvariantCulture) : null;
	public static DateTime? QDate(this HttpContext c, string key) => c.Q(key) is string v ? DateTime.Parse(v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : null;

	/// <summary>
	/// One filter per key, "queryKey" for the item's own property or "queryKey=Nested.Path"; an item
	/// stays when its value matches one of the key's values (text: contains, others: equal).
	/// </summary>
	public static IEnumerable<T> Filter<T>(this IEnumerable<T> items, HttpContext c, params string[] keys)
	{
		foreach (var key in keys)
		{
			var parts = key.Split('=');
			var wanted = c.Request.Query[parts[0]].Where(v => !string.IsNullOrEmpty(v)).ToList();
			var path = Props(typeof(T), parts[^1]);
			if (wanted.Count > 0)
				items = items.Where(x => Get(x, path) is object v && wanted.Any(w => Matches(v, w))).ToList();
		}
		return items;
	}

	static bool Matches(object v, string w) => v switch
	{
		string s => s.Contains(w, StringComparison.OrdinalIgnoreCase),
		bool b => b == bool.Parse(w),
		byte[] bytes => Convert.ToHexString(bytes).Contains(w.Replace("-", ""), StringComparison.OrdinalIgnoreCase),
		Enum e => e.ToString().Equals(w, StringComparison.OrdinalIgnoreCase) || Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture) == w,
		_ => Convert.ToString(v, CultureInfo.InvariantCulture) == w
	};

	/// <summary>Keeps items whose time lies between the two query dates (either may be missing).</summary>
	public static IEnumerable<T> Between<T>(this IEnumerable<T> items, HttpContext c, string afterKey, string beforeKey, Func<T, DateTime?> time, bool utc)
	{
		DateTime? Convert(DateTime? d) => d is DateTime v ? (utc ? v.ToUniversalTime() : Store.Local(v)) : null;
		var after = Convert(c.QDate(afterKey));
		var before = Convert(c.QDate(beforeKey));
		return items.Where(x => (after == null || time(x) >= after) && (before == null || time(x) <= before)).ToList();
	}

	/// <summary>createdBy/updatedBy (user name, e-mail or name) and the created/updated date ranges.</summary>
	public static IEnumerable<T> Tracked<T>(this IEnumerable<T> items, HttpContext c) where T : ChangeTrackingDto
	{
		static bool By(string q, ChangeTrackingDto.ChangeTrackingUserDto u) => q == null ||
			u != null && new[] { u.UserName, u.Email, $"{u.FirstName} {u.LastName}" }.Any(s => s?.Contains(q, StringComparison.OrdinalIgnoreCase) == true);
		return items.Where(x => By(c.Q("createdBy"), x.CreatedBy) && By(c.Q("updatedBy"), x.UpdatedBy))
			.Between(c, "createdAfter", "createdBefore", x => x.CreatedOnUtc, true)
			.Between(c, "updatedAfter", "updatedBefore", x => x.UpdatedOnUtc, true);
	}

	/// <summary>
	/// search (every word must occur in some text of the item), orderBy ("Prop_asc,Nested.Prop_desc";
	/// unknown or unsortable properties are ignored), then the 1-based page.
	/// </summary>
	public static PageDto<T> Page<T>(this IEnumerable<T> items, HttpContext c, string defaultOrder)
	{
		if (c.Q("search") is string search)
		{
			var words = search.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			items = items.Where(x => { var texts = Texts(x, 4).ToList(); return words.All(w => texts.Any(t => t.Contains(w, StringComparison.OrdinalIgnoreCase))); });
		}

		IOrderedEnumerable<T> ordered = null;
		foreach (var part in (c.Q("orderBy") ?? defaultOrder).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
		{
			var cut = part.LastIndexOf('_');
			var path = Props(typeof(T), cut < 0 ? part : part[..cut]);
			var type = path?[^1].PropertyType;
			if (type == null || !typeof(IComparable).IsAssignableFrom(Nullable.GetUnderlyingType(type) ?? type))
				continue;
			var descending = cut >= 0 && part[(cut + 1)..].Equals("desc", StringComparison.OrdinalIgnoreCase);
			Func<T, object> key = x => Get(x, path);
			ordered = ordered == null
				? (descending ? items.OrderByDescending(key, Order) : items.OrderBy(key, Order))
				: (descending ? ordered.ThenByDescending(key, Order) : ordered.ThenBy(key, Order));
		}

		var all = (ordered ?? items).ToList();
		var index = Math.Max(1, c.QInt("pageIndex") ?? 1);
		var size = c.QInt("pageSize") is int s && s > 0 ? s : 100;
		return new PageDto<T>
		{
			PageIndex = index,
			PageSize = size,
			Total = all.Count,
			PageCount = (int)((all.Count + (long)size - 1) / size),
			Content = all.Skip((int)Math.Min(int.MaxValue, (index - 1L) * size)).Take(size).ToList()
		};
	}

	static PropertyInfo[] Props(Type type, string path)
	{
		var props = new List<PropertyInfo>();
		foreach (var name in path.Split('.'))
		{
			var p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (p == null)
				return null;
			props.Add(p);
			type = p.PropertyType;
		}
		return props.ToArray();
	}

	static object Get(object o, PropertyInfo[] path)
	{
		foreach (var p in path)
			o = o == null ? null : p.GetValue(o);
		return o;
	}

	/// <summary>The item's texts, nested objects and lists included, change tracking left out.</summary>
	static IEnumerable<string> Texts(object o, int depth)
	{
		if (o is string s)
			return new[] { s };
		if (o == null || depth == 0 || o is byte[] || o is ChangeTrackingDto.ChangeTrackingUserDto || !o.GetType().IsClass)
			return Enumerable.Empty<string>();
		if (o is System.Collections.IEnumerable list)
			return list.Cast<object>().SelectMany(x => Texts(x, depth - 1));
		return o.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).SelectMany(p => Texts(p.GetValue(o), depth - 1));
	}
}
