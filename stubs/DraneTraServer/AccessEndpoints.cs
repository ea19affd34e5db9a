// Stand-in for the DraneTra server: access rights, the lock access logs, the organisation's event
// log and the statistics.
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.AccessRights;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;
using DraneTra.ClientLibrary.API.v0.DTO.Statistics;

namespace DraneTraServer;

public static class AccessEndpoints
{
	const string O = "organisation/{orgId:int}/";

	/// <summary>Start and End become local times without an offset; then the checks.</summary>
	static void ValidateRight(UpdateAccessRightDto d, params (bool, string, string)[] more)
	{
		(d.Start, d.End) = (Store.Local(d.Start), Store.Local(d.End));
		Http.Validate(more.Concat(new[]
		{
			(d.End < d.Start, "End", "The end must not be before the start."),
			(d.DayStartTime != null && d.DayEndTime != null && d.DayEndTime <= d.DayStartTime, "DayEndTime", "The daily end must be after the daily start.")
		}).ToArray());
	}

	public static void Map(RouteGroupBuilder api, Store store)
	{
		bool Hidden(int? userId) => store.Users.FirstOrDefault(u => u.UserId == userId)?.IsHidden == true;

		(string, string) Where(AccessRight a)
		{
			var (l, b) = store.BarrelById(a.LockBarrelId);
			return ($"{l.Name} - {b.Description}", "l" + l.LockId);
		}

		api.MapGet(O + "accessrights", (HttpContext c, int orgId) =>
		{
			store.Auth(c, orgId, Privilege.ViewAccessRights);
			bool hidden = c.QBool("includeHidden", true);
			var now = Store.Now;
			return Http.Json(store.AccessRights
				.Where(a => (hidden || !Hidden(a.UserId)) && (c.Q("isHidden") is not string h || Hidden(a.UserId) == bool.Parse(h)))
				.Where(a => c.Q("IsExpired") is not string e || (a.End < now) == bool.Parse(e))
				.Where(a => (c.QInt("useCountLesserThanOrEqual") is not int most || a.CurrentKeyUseCount <= most) && (c.QInt("useCountGreaterThanOrEqual") is not int least || a.CurrentKeyUseCount >= least))
				.Select(store.ToDto)
				.Where(a => c.Q("userFullName") is not string n || $"{a.User.FirstName} {a.User.LastName}".Contains(n, StringComparison.OrdinalIgnoreCase))
				.Filter(c, "isDisabled", "name", "lockBarrelDescription=LockBarrel.Description", "lockName=LockBarrel.Lock.Name", "lockBarrelIndex=LockBarrel.Index")
				.Tracked(c).Page(c, "AccessRightId_asc"));
		});

		api.MapGet(O + "accessrights/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.ViewAccessRights);
			return Http.Json(store.ToDto(store.RightById(id)));
		});

		void ValidateNew(AddAccessRightDto info) => ValidateRight(info, (store.Users.All(u => u.UserId != info.UserId), "UserId", "Unknown user."),
			(store.BarrelById(info.LockBarrelId).Barrel == null, "LockBarrelId", "Unknown lock barrel."));

		AccessRight Add(AddAccessRightDto info, User by)
		{
			var a = Store.Copy<AccessRight>(info);
			a.AccessRightId = store.NewId();
			store.Touch(a, by, true);
			store.AccessRights.Add(a);
			store.Log(Store.AccessRightLog, Store.Information, "{0} created access right {1} for {2} on {3}", Store.Ref(by), Store.Ref(a), Store.Ref(store.UserById(a.UserId)), Where(a));
			store.Notify("AccessRightChanged", a.AccessRightId, "created");
			return a;
		}

		// One access right per entry (the app sends one per user and barrel).
		api.MapPost(O + "accessrights/add-multiple", async (HttpContext c, int orgId) =>
		{
			var s = store.Auth(c, orgId, Privilege.AddAccessRight);
			var infos = (await Http.Body<AddAccessRightsDto>(c)).AccessRightInfos ?? new();
			Http.Validate((infos.Count == 0, "AccessRightInfos", "At least one access right is required."));
			infos.ForEach(ValidateNew);
			infos.ForEach(info => Add(info, s.User));
			return Results.Ok();
		});

		api.MapPost(O + "accessrights", async (HttpContext c, int orgId) =>
		{
			var s = store.Auth(c, orgId, Privilege.AddAccessRight);
			var dto = await Http.Body<AddAccessRightDto>(c);
			ValidateNew(dto);
			return Http.Json(store.ToDto(Add(dto, s.User)));
		});

		foreach (var (action, done, disable) in new[] { ("enable", "enabled", false), ("disable", "disabled", true) })
			api.MapPost(O + "accessrights/{id:int}/" + action, (HttpContext c, int orgId, int id) =>
			{
				var s = store.Auth(c, orgId, Privilege.UpdateAccessRight);
				var a = store.RightById(id);
				a.IsDisabled = disable;
				store.Touch(a, s.User, false);
				store.Log(Store.AccessRightLog, Store.Information, "{0} " + done + " access right {1} for {2} on {3}", Store.Ref(s.User), Store.Ref(a), Store.Ref(store.UserById(a.UserId)), Where(a));
				store.Notify("AccessRightChanged", a.AccessRightId, "updated");
				return Results.Ok();
			});

		api.MapPost(O + "accessrights/{id:int}", async (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.UpdateAccessRight);
			var a = store.RightById(id);
			var dto = await Http.Body<UpdateAccessRightDto>(c);
			ValidateRight(dto);
			Store.Populate(dto, a);
			store.Touch(a, s.User, false);
			store.Log(Store.AccessRightLog, Store.Information, "{0} updated access right {1} for {2} on {3}", Store.Ref(s.User), Store.Ref(a), Store.Ref(store.UserById(a.UserId)), Where(a));
			store.Notify("AccessRightChanged", a.AccessRightId, "updated");
			return Http.Json(store.ToDto(a));
		});

		api.MapDelete(O + "accessrights/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.RemoveAccessRight);
			var a = store.RightById(id);
			store.Log(Store.AccessRightLog, Store.Warning, "{0} deleted access right {1} for {2} on {3}", Store.Ref(s.User), (a.Name, null), Store.Ref(store.UserById(a.UserId)), Where(a));
			store.RemoveRights(x => x == a);
			return Results.Ok();
		});

		//
		// Lock access logs: every member posts their own; reading them needs ViewAccessHistory.
		//

		api.MapGet(O + "lockaccesslogs", (HttpContext c, int orgId) =>
		{
			store.Auth(c, orgId, Privilege.ViewAccessHistory);
			var hidden = c.QBool("includeHidden", true);
			return Http.Json(store.AccessLogs.Where(x => hidden || !Hidden(x.User?.UserId))
				.Filter(c, "lockId=Lock.LockId", "userId=User.UserId", "lockBarrelId=LockBarrel.LockBarrelId", "lockBarrelIndex", "action",
					"lockBarrelDescription=LockBarrel.Description", "lockName=Lock.Name")
				.Where(x => c.Q("userFullName") is not string n || $"{x.User?.FirstName} {x.User?.LastName}".Contains(n, StringComparison.OrdinalIgnoreCase))
				.Between(c, "after", "before", x => x.Timestamp, false)
				.Page(c, "Timestamp_desc,LockAccessLogId_desc"));
		});

		api.MapGet(O + "lockaccesslogs/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.ViewAccessHistory);
			return Http.Json(store.AccessLogs.FirstOrDefault(x => x.LockAccessLogId == id) ?? throw ApiError.NotFound("Lock access log"));
		});

		// The user and device come from the token; an unknown access right id is dropped.
		api.MapPost(O + "lockaccesslogs", async (HttpContext c, int orgId) =>
		{
			var s = store.Auth(c, orgId);
			var dto = await Http.Body<AddLockAccessLogDto>(c);
			var l = store.Locks.FirstOrDefault(x => x.LockId == dto.LockId);
			var b = l?.LockBarrels.FirstOrDefault(x => x.Index == dto.LockBarrelIndex);
			Http.Validate((l == null, "LockId", "Unknown lock."), (l != null && b == null, "LockBarrelIndex", "The lock has no barrel with this index."),
				(!Enum.IsDefined(dto.Action), "Action", "Unknown action."));
			var a = store.AccessRights.FirstOrDefault(x => x.AccessRightId == dto.AccessRightId);
			var log = new LockAccessLogDto
			{
				LockAccessLogId = store.NewId(),
				Timestamp = dto.Timestamp is DateTime t ? Store.Local(t) : Store.Now,
				Action = dto.Action,
				Email = s.User.Email,
				LockSystemId = l.SystemId,
				LockBarrelIndex = b.Index,
				DeviceId = s.DeviceId,
				User = Store.Copy<LockAccessLogDto.UserDto>(s.User),
				Lock = Store.Copy<LockAccessLogDto.LockDto>(l),
				LockBarrel = Store.Copy<LockAccessLogDto.LockBarrelDto>(b),
				AccessRight = a == null ? null : Store.Copy<LockAccessLogDto.AccessRightDto>(a),
				Organisation = new() { OrganisationId = store.Organisation.Id, Name = store.Organisation.Name }
			};
			store.AccessLogs.Add(log);
			return Http.Json(log);
		});

		//
		// The event log (one entry per change made through this server) is history too: ViewAccessHistory.
		//

		api.MapGet(O + "logs", (HttpContext c, int orgId) =>
		{
			store.Auth(c, orgId, Privilege.ViewAccessHistory);
			return Http.Json(store.Logs.Page(c, "Timestamp_desc,LogId_desc"));
		});

		api.MapGet(O + "logs/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.ViewAccessHistory);
			return Http.Json(store.Logs.FirstOrDefault(x => x.LogId == id) ?? throw ApiError.NotFound("Log"));
		});

		// Every member may read the counters (the dashboard is everyone's first page).
		api.MapGet(O + "statistics", (HttpContext c, int orgId) =>
		{
			store.Auth(c, orgId);
			var hidden = c.QBool("includeHidden", true);
			var now = Store.Now;
			var users = store.Users.Where(u => hidden || !u.IsHidden).ToList();
			var rights = store.AccessRights.Where(a => hidden || !Hidden(a.UserId)).ToList();
			var stats = new StatisticsDto
			{
				UserCount = users.Count,
				ActiveUserCount = users.Count(u => !u.IsDisabled),
				LockCount = store.Locks.Count,
				ActiveAccessRightCount = rights.Count(a => !a.IsDisabled && a.Start <= now && now <= a.End),
				ExpiredAccessRightCount = rights.Count(a => a.End < now)
			};
			// ActivityLastNToN+1Days: the lock access logs of the 24 hours N days back from now.
			foreach (var log in store.AccessLogs.Where(x => hidden || !Hidden(x.User?.UserId)))
				if ((now - log.Timestamp).TotalDays is >= 0 and < 7 and var days)
				{
					var p = typeof(StatisticsDto).GetProperty($"ActivityLast{(int)days}To{(int)days + 1}Days");
					p.SetValue(stats, (int)p.GetValue(stats) + 1);
				}
			return Http.Json(stats);
		});
	}
}
