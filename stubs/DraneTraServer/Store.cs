// Stand-in for the DraneTra server: the in-memory data of its one organisation (seeded from
// seed.json), sessions, privileges, change tracking, the event log and the conversions to 003's DTOs.
using System.Security.Cryptography;
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.AccessRights;
using DraneTra.ClientLibrary.API.v0.DTO.Authentication;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;
using DraneTra.ClientLibrary.API.v0.DTO.Locks;
using DraneTra.ClientLibrary.API.v0.DTO.Logs;
using DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraneTraServer;

// The stored things. Their members carry the names of 003's DTOs, so Store.Copy moves them across.

public class Organisation : ChangeTrackingDto
{
	public int Id;
	public Guid Guid;
	public string Name, Address, Email, Website;
	public string HighlightColorLighter, HighlightColorLight, HighlightColorBase, HighlightColorDark, HighlightColorDarker;
	public string OrganisationFullName;
	public byte[] LogoData;
	public List<byte[]> AdditionalLogosData;
}

public class Role : ChangeTrackingDto
{
	public int OrganisationRoleId;
	public string Name, Description;
	public OrganisationRoleType RoleType;
	public bool IsFixedSystemRole;
	public List<Privilege> Privileges = new();
}

public class User : ChangeTrackingDto
{
	public int UserId;
	public string UserName, Email, FirstName, LastName, CompanyName, Password;
	public bool IsHidden, IsDisabled, IsFixedSystemUser, MustResetPassword;
	public List<int> RoleIds = new();
	[JsonIgnore] public string FullName => $"{FirstName} {LastName}".Trim();
}

public class Barrel
{
	public int LockBarrelId;
	public byte Index;
	public string Description;
	public byte? CustomOpeningTime;
}

public class Lock : ChangeTrackingDto
{
	public int LockId;
	public string Name, Address;
	public double? Latitude, Longitude;
	public ushort? CustomChargingTime;
	public byte[] SystemId, OfflineKey, OnlineKey, InstallationKey;
	public List<Barrel> LockBarrels = new();
	public bool IsConfigured;
}

public class AccessRight : ChangeTrackingDto
{
	public int AccessRightId, UserId, LockBarrelId;
	public string Name;
	public DateTime Start, End;
	public TimeSpan? DayStartTime, DayEndTime;
	public bool OnMonday, OnTuesday, OnWednesday, OnThursday, OnFriday, OnSaturday, OnSunday, IsDisabled;
	public uint OfflineAvailability, CurrentKeyUseCount;
}

public class Keycard : ChangeTrackingDto
{
	public int KeycardId, UserId;
	public string Name;
}

public class KeycardTemplate : ChangeTrackingDto
{
	public int KeycardTemplateId;
	public string Name;
}

public class Session
{
	public string Token, RefreshToken;
	public byte[] DeviceId;
	public User User;
}

public class Store
{
	public Organisation Organisation;
	public List<Role> Roles = new();
	public List<User> Users = new();
	public List<Lock> Locks = new();
	public List<AccessRight> AccessRights = new();
	public List<LockAccessLogDto> AccessLogs = new();
	public List<LogDto> Logs = new();
	/// <summary>Every organisation: the served one (Organisation, which has the users, locks and logs) and those added through the API.</summary>
	[JsonIgnore] public List<Organisation> Organisations = new();
	public List<Keycard> Keycards = new();
	public List<KeycardTemplate> KeycardTemplates = new();
	[JsonIgnore] public List<Session> Sessions = new();
	[JsonIgnore] public Dictionary<Guid, (int LockId, RequestHardwareConfigurationDataDto Keys)> PendingConfigurations = new();
	[JsonIgnore] public Dictionary<Guid, (int LockId, RequestHardwareDisposeDataDto Keys)> PendingDisposals = new();
	/// <summary>Tells the connected apps (hub method, id, action).</summary>
	[JsonIgnore] public Action<string, int, string> Notify = (_, _, _) => { };
	/// <summary>One request at a time works on the store.</summary>
	[JsonIgnore] public readonly SemaphoreSlim Gate = new(1, 1);
	int lastId = 1000;

	/// <summary>A fresh copy of seed.json; lock ids and keys are hex there.</summary>
	public static Store LoadSeed()
	{
		using var stream = typeof(Store).Assembly.GetManifestResourceStream("seed.json");
		var seed = JObject.Parse(new StreamReader(stream).ReadToEnd());
		foreach (var l in seed["Locks"])
			foreach (var key in new[] { "SystemId", "OfflineKey", "OnlineKey", "InstallationKey" })
				l[key] = Convert.FromHexString((string)l[key]);
		var store = seed.ToObject<Store>();
		foreach (var e in store.Roles.Concat<ChangeTrackingDto>(store.Users).Concat(store.Locks).Concat(store.AccessRights))
			store.Touch(e, store.Users[0], true);
		store.Organisations.Add(store.Organisation);
		store.Touch(store.Organisation, store.Users[0], true);
		return store;
	}

	//
	// Helpers
	//

	public int NewId() => ++lastId;
	public static T Copy<T>(object from) => JObject.FromObject(from).ToObject<T>();
	public static void Populate(object from, object to) => JsonConvert.PopulateObject(JsonConvert.SerializeObject(from), to);
	public static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
	/// <summary>Access right times and log timestamps are local times written without an offset.</summary>
	public static DateTime Local(DateTime d) => DateTime.SpecifyKind(d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d, DateTimeKind.Unspecified);
	public static DateTime Now => Local(DateTime.Now);

	public void Touch(ChangeTrackingDto e, User by, bool created)
	{
		var who = Copy<ChangeTrackingDto.ChangeTrackingUserDto>(by);
		if (created)
			(e.CreatedBy, e.CreatedOnUtc) = (who, DateTime.UtcNow);
		else
			(e.UpdatedBy, e.UpdatedOnUtc) = (who, DateTime.UtcNow);
	}

	/// <summary>One event log entry; message placeholders {0}..{4} stand for the parameters.</summary>
	public void Log(int type, int level, string message, params (string Text, string Key)[] parameters)
	{
		var log = new LogDto { LogId = NewId(), Timestamp = Now, LogType = (ushort)type, LogLevel = (ushort)level, LocalizedMessage = message };
		for (int i = 0; i < parameters.Length; i++)
		{
			typeof(LogDto).GetProperty($"Param{i + 1}").SetValue(log, parameters[i].Text);
			typeof(LogDto).GetProperty($"Param{i + 1}Key").SetValue(log, parameters[i].Key);
		}
		Logs.Add(log);
	}

	// Log types and levels (Microsoft.Extensions.Logging numbers).
	public const int UserLog = 1, RoleLog = 2, LockLog = 3, AccessRightLog = 4, PasswordLog = 5;
	public const int OrganisationLog = 6, KeycardLog = 7, KeycardTemplateLog = 8;
	public const int Information = 2, Warning = 3;

	// Event log parameters with the link keys the app opens.
	public static (string, string) Ref(User u) => (u.FullName, "u" + u.UserId);
	public static (string, string) Ref(Role r) => (r.Name, "or" + r.OrganisationRoleId);
	public static (string, string) Ref(Lock l) => (l.Name, "l" + l.LockId);
	public static (string, string) Ref(AccessRight a) => (a.Name, "ar" + a.AccessRightId);

	/// <summary>The stand-in's mail: printed on the console.</summary>
	public void Mail(User to, string subject, string text) =>
		Console.WriteLine($"--- mail (DraneTra stand-in) ---\nTo: {to.Email}\nSubject: {subject}\n\nHello {to.FullName},\n{text}\n--- end of mail ---");

	public void Invite(User u) => Mail(u, $"Invitation to {Organisation.Name}",
		$"you have been invited to {Organisation.Name}. Sign in to the app with the user name {u.UserName} or this e-mail address.");

	//
	// Sessions and privileges
	//

	public AuthenticationTokenDto NewSession(User u, byte[] deviceId)
	{
		static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
		var s = new Session { Token = NewToken(), RefreshToken = NewToken(), DeviceId = deviceId, User = u };
		Sessions.Add(s);
		return new AuthenticationTokenDto { Token = s.Token, RefreshToken = s.RefreshToken, AccessLevel = u.MustResetPassword ? "reset_password" : "full" };
	}

	/// <summary>
	/// The caller's session from "Authorization: Bearer" (or the hub's access_token query); 401 without,
	/// 404 for another organisation, 403 without one of the privileges.
	/// </summary>
	public Session Auth(HttpContext c, int? organisationId = null, params Privilege[] needs)
	{
		var header = c.Request.Headers.Authorization.ToString();
		var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : c.Request.Query["access_token"].ToString();
		var s = Sessions.FirstOrDefault(x => token != "" && x.Token == token);
		if (s == null || s.User.IsDisabled || !Users.Contains(s.User))
			throw new ApiError(401, "Unauthorized");
		if (organisationId != null && organisationId != Organisation.Id)
			throw ApiError.NotFound("Organisation");
		foreach (var p in needs)
			Need(s.User, p);
		return s;
	}

	public void Need(User u, Privilege p)
	{
		if (!Privileges(u).Contains(p))
			throw ApiError.Forbidden($"The privilege {p} is required.");
	}

	public IEnumerable<Role> RolesOf(User u) => Roles.Where(r => u.RoleIds.Contains(r.OrganisationRoleId));
	public static IEnumerable<Privilege> Effective(Role r) => r.RoleType == OrganisationRoleType.Owner ? Enum.GetValues<Privilege>() : r.Privileges;
	public HashSet<Privilege> Privileges(User u) => RolesOf(u).SelectMany(Effective).ToHashSet();

	//
	// Look-ups (404 when missing)
	//

	public User UserById(int id) => Users.FirstOrDefault(x => x.UserId == id) ?? throw ApiError.NotFound("User");
	public Role RoleById(int id) => Roles.FirstOrDefault(x => x.OrganisationRoleId == id) ?? throw ApiError.NotFound("Organisation role");
	public Lock LockById(int id) => Locks.FirstOrDefault(x => x.LockId == id) ?? throw ApiError.NotFound("Lock");
	public AccessRight RightById(int id) => AccessRights.FirstOrDefault(x => x.AccessRightId == id) ?? throw ApiError.NotFound("Access right");
	public Organisation OrganisationById(int id) => Organisations.FirstOrDefault(x => x.Id == id) ?? throw ApiError.NotFound("Organisation");
	public Keycard KeycardById(int id) => Keycards.FirstOrDefault(x => x.KeycardId == id) ?? throw ApiError.NotFound("Keycard");
	public KeycardTemplate TemplateById(int id) => KeycardTemplates.FirstOrDefault(x => x.KeycardTemplateId == id) ?? throw ApiError.NotFound("Keycard template");
	public (Lock Lock, Barrel Barrel) BarrelById(int id) => Locks.SelectMany(l => l.LockBarrels.Select(b => (l, b))).FirstOrDefault(x => x.b.LockBarrelId == id);

	public void RemoveRights(Func<AccessRight, bool> which)
	{
		foreach (var a in AccessRights.Where(which).ToList())
		{
			AccessRights.Remove(a);
			Notify("AccessRightChanged", a.AccessRightId, "deleted");
		}
	}

	//
	// 003's DTOs
	//

	public MeDto Me(User u)
	{
		var d = Copy<MeDto>(u);
		d.Organisation = new() { OrganisationId = Organisation.Id, Name = Organisation.Name };
		d.OrganisationRoles = RolesOf(u).Select(r => { var x = Copy<MeDto.OrganisationRoleDto>(r); x.Privileges = Effective(r).ToList(); return x; }).ToList();
		return d;
	}

	public UserDto ToDto(User u, bool withRoles)
	{
		var d = Copy<UserDto>(u);
		d.AccessRightsCount = AccessRights.Count(a => a.UserId == u.UserId);
		d.IsActive = !u.IsDisabled;
		d.Organisation = new() { OrganisationId = Organisation.Id, Name = Organisation.Name };
		d.OrganisationRoles = withRoles ? RolesOf(u).Select(Copy<UserDto.OrganisationRoleDto>).ToList() : null;
		return d;
	}

	public OrganisationRoleDto ToDto(Role r, bool withPrivileges)
	{
		var d = Copy<OrganisationRoleDto>(r);
		d.Organisation = new() { OrganisationId = Organisation.Id, Name = Organisation.Name };
		d.Privileges = withPrivileges ? Effective(r).ToList() : null;
		return d;
	}

	public LockDto ToDto(Lock l, bool withKeys)
	{
		var d = Copy<LockDto>(l);
		if (!withKeys)
			d.ClearKeys();
		d.Organisation = new() { OrganisationId = Organisation.Id, Name = Organisation.Name };
		d.LockBarrels = d.LockBarrels.OrderBy(b => b.Index).ToList();
		return d;
	}

	public AccessRightDto ToDto(AccessRight a)
	{
		var d = Copy<AccessRightDto>(a);
		var u = UserById(a.UserId);
		var (l, b) = BarrelById(a.LockBarrelId);
		d.User = new() { FirstName = u.FirstName, LastName = u.LastName };
		d.LockBarrel = new() { Index = b.Index, Description = b.Description, Lock = new() { Name = l.Name } };
		return d;
	}
}
