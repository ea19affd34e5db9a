// Stand-in for the DraneTra server: locks with their barrels and keys, configuring a new lock, and
// the keys members get to open them (lockaccess).
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;
using DraneTra.ClientLibrary.API.v0.DTO.Locks;

namespace DraneTraServer;

public static class LockEndpoints
{
	const string O = "organisation/{orgId:int}/";

	static (bool, string, string)[] KeyChecks(byte[] offlineKey, byte[] onlineKey, byte[] installationKey) => new[]
	{
		(offlineKey?.Length != 16, "OfflineKey", "The key must have 16 bytes."),
		(onlineKey?.Length != 16, "OnlineKey", "The key must have 16 bytes."),
		(installationKey?.Length != 16, "InstallationKey", "The key must have 16 bytes.")
	};

	static void ValidateLock(string name, List<byte> indices, params (bool, string, string)[] more) => Http.Validate(more.Concat(new[]
	{
		(string.IsNullOrWhiteSpace(name), "Name", "The name is required."),
		(indices.Count > 8 || indices.Distinct().Count() != indices.Count, "LockBarrels", "A lock has up to 8 barrels with distinct indices.")
	}).ToArray());

	/// <summary>The local time's weekday, date range and daily window.</summary>
	static bool ValidAt(AccessRight a, DateTime local) =>
		new[] { a.OnSunday, a.OnMonday, a.OnTuesday, a.OnWednesday, a.OnThursday, a.OnFriday, a.OnSaturday }[(int)local.DayOfWeek]
		&& a.Start <= local && local <= a.End
		&& (a.DayStartTime == null || local.TimeOfDay >= a.DayStartTime) && (a.DayEndTime == null || local.TimeOfDay <= a.DayEndTime);

	public static void Map(RouteGroupBuilder api, Store store)
	{
		// Keys only with ViewLockKeys.
		api.MapGet(O + "locks", (HttpContext c, int orgId) =>
		{
			var withKeys = c.QBool("includeKeys", false);
			store.Auth(c, orgId, withKeys ? new[] { Privilege.ViewLocks, Privilege.ViewLockKeys } : new[] { Privilege.ViewLocks });
			return Http.Json(store.Locks.Select(l => store.ToDto(l, withKeys)).Filter(c, "systemId", "name", "address").Tracked(c).Page(c, "LockId_asc"));
		});

		api.MapGet(O + "locks/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			var withKeys = c.QBool("includeKeys", false);
			store.Auth(c, orgId, withKeys ? new[] { Privilege.ViewLocks, Privilege.ViewLockKeys } : new[] { Privilege.ViewLocks });
			return Http.Json(store.ToDto(store.LockById(id), withKeys));
		});

		api.MapPost(O + "locks", async (HttpContext c, int orgId) =>
		{
			var s = store.Auth(c, orgId, Privilege.AddLock);
			var dto = await Http.Body<AddLockDto>(c);
			ValidateLock(dto.Name, (dto.LockBarrels ?? new()).Select(b => b.Index).ToList(), KeyChecks(dto.OfflineKey, dto.OnlineKey, dto.InstallationKey).Concat(new[]
			{
				(dto.SystemId?.Length != 8, "SystemId", "The system id must have 8 bytes."),
				(dto.SystemId != null && store.Locks.Any(l => l.SystemId.SequenceEqual(dto.SystemId)), "SystemId", "A lock with this system id exists.")
			}).ToArray());
			var l = Store.Copy<Lock>(dto);
			l.LockId = store.NewId();
			l.LockBarrels ??= new();
			l.LockBarrels.ForEach(b => b.LockBarrelId = store.NewId());
			store.Touch(l, s.User, true);
			store.Locks.Add(l);
			store.Log(Store.LockLog, Store.Information, "{0} created lock {1}", Store.Ref(s.User), Store.Ref(l));
			store.Notify("LockChanged", l.LockId, "created");
			return Http.Json(store.ToDto(l, store.Privileges(s.User).Contains(Privilege.ViewLockKeys)));
		});

		// Barrels are matched by id (or, without one, by index); barrels left out are removed with their access rights.
		api.MapPost(O + "locks/{id:int}", async (HttpContext c, int orgId, int id) =>
		{
			var updateKeys = c.QBool("updateKeys", false);
			var s = store.Auth(c, orgId, updateKeys ? new[] { Privilege.UpdateLock, Privilege.UpdateLockKeys } : new[] { Privilege.UpdateLock });
			var l = store.LockById(id);
			var dto = await Http.Body<UpdateLockDto>(c);
			var barrels = dto.LockBarrels ?? new();
			ValidateLock(dto.Name, barrels.Select(b => b.Index).ToList(), (updateKeys ? KeyChecks(dto.OfflineKey, dto.OnlineKey, dto.InstallationKey) : new (bool, string, string)[0]).Append(
				(barrels.Any(b => b.LockBarrelId != null && l.LockBarrels.All(x => x.LockBarrelId != b.LockBarrelId)), "LockBarrels", "Unknown barrel id.")).ToArray());
			(l.Name, l.Address, l.Latitude, l.Longitude, l.CustomChargingTime) = (dto.Name, dto.Address, dto.Latitude, dto.Longitude, dto.CustomChargingTime);
			if (updateKeys)
				(l.OfflineKey, l.OnlineKey, l.InstallationKey) = (dto.OfflineKey, dto.OnlineKey, dto.InstallationKey);
			var kept = barrels.Select(b =>
			{
				var x = l.LockBarrels.FirstOrDefault(o => b.LockBarrelId == null ? o.Index == b.Index : o.LockBarrelId == b.LockBarrelId) ?? new Barrel { LockBarrelId = store.NewId() };
				(x.Index, x.Description, x.CustomOpeningTime) = (b.Index, b.Description, b.CustomOpeningTime);
				return x;
			}).ToList();
			var removed = l.LockBarrels.Except(kept).Select(b => b.LockBarrelId).ToList();
			store.RemoveRights(a => removed.Contains(a.LockBarrelId));
			l.LockBarrels = kept;
			store.Touch(l, s.User, false);
			store.Log(Store.LockLog, Store.Information, "{0} updated lock {1}", Store.Ref(s.User), Store.Ref(l));
			store.Notify("LockChanged", l.LockId, "updated");
			return Http.Json(store.ToDto(l, store.Privileges(s.User).Contains(Privilege.ViewLockKeys)));
		});

		api.MapDelete(O + "locks/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.RemoveLock);
			var l = store.LockById(id);
			store.RemoveRights(a => l.LockBarrels.Any(b => b.LockBarrelId == a.LockBarrelId));
			store.Locks.Remove(l);
			store.Log(Store.LockLog, Store.Warning, "{0} deleted lock {1}", Store.Ref(s.User), (l.Name, null));
			store.Notify("LockChanged", id, "deleted");
			return Results.Ok();
		});

		// Configuring the hardware of a lock (after adding it) needs AddLock.
		api.MapPost(O + "locks/{id:int}/request-hardware-configuration", async (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.AddLock);
			var l = store.LockById(id);
			var dto = await Http.Body<RequestHardwareConfigurationDataDto>(c);
			Http.Validate(KeyChecks(dto.OfflineKey, dto.OnlineKey, dto.InstallationKey));
			var guid = Guid.NewGuid();
			store.PendingConfigurations[guid] = (l.LockId, dto);
			return Http.Json(new HardwareConfigurationDataDto { RequestValidationGuid = guid, ConfigureCommand = LockKeys.Configure(l, dto) });
		});

		// Disposing of a lock's hardware (before removing it) needs RemoveLock as well; once validated,
		// the lock holds the requested keys and is no longer configured.
		api.MapPost(O + "locks/{id:int}/request-hardware-dispose", async (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.AddLock, Privilege.RemoveLock);
			var l = store.LockById(id);
			var dto = await Http.Body<RequestHardwareDisposeDataDto>(c);
			Http.Validate((dto.OfflineKey?.Length != 16, "OfflineKey", "The key must have 16 bytes."), (dto.InstallationKey?.Length != 16, "InstallationKey", "The key must have 16 bytes."));
			var guid = Guid.NewGuid();
			store.PendingDisposals[guid] = (l.LockId, dto);
			return Http.Json(LockKeys.Dispose(l, dto, guid));
		});

		bool Disposed(Session s, Lock l, Guid guid)
		{
			if (!store.PendingDisposals.TryGetValue(guid, out var pending) || pending.LockId != l.LockId)
				return false;
			store.PendingDisposals.Remove(guid);
			(l.OfflineKey, l.InstallationKey, l.IsConfigured) = (pending.Keys.OfflineKey, pending.Keys.InstallationKey, false);
			store.Touch(l, s.User, false);
			store.Log(Store.LockLog, Store.Warning, "{0} disposed of lock {1}", Store.Ref(s.User), Store.Ref(l));
			store.Notify("LockChanged", l.LockId, "disposed");
			return true;
		}

		// Drops a pending configuration or disposal of the lock; nothing changes on it.
		api.MapPost(O + "locks/{id:int}/invalidate-hardware-change", async (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.AddLock);
			var l = store.LockById(id);
			var guid = (await Http.Body<ValidateHardwareChangeDto>(c)).RequestGuid;
			bool Drop<T>(Dictionary<Guid, (int LockId, T Keys)> pending) => pending.TryGetValue(guid, out var p) && p.LockId == l.LockId && pending.Remove(guid);
			Http.Validate((!Drop(store.PendingConfigurations) && !Drop(store.PendingDisposals), "RequestGuid", "No such request for this lock."));
			return Results.Ok();
		});

		api.MapPost(O + "locks/{id:int}/validate-hardware-change", async (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.AddLock);
			var l = store.LockById(id);
			var dto = await Http.Body<ValidateHardwareChangeDto>(c);
			if (Disposed(s, l, dto.RequestGuid))
				return Results.Ok();
			store.PendingConfigurations.TryGetValue(dto.RequestGuid, out var pending);
			Http.Validate((pending.Keys == null || pending.LockId != l.LockId, "RequestGuid", "No such configuration request for this lock."));
			store.PendingConfigurations.Remove(dto.RequestGuid);
			(l.OfflineKey, l.OnlineKey, l.InstallationKey, l.IsConfigured) = (pending.Keys.OfflineKey, pending.Keys.OnlineKey, pending.Keys.InstallationKey, true);
			store.Touch(l, s.User, false);
			store.Log(Store.LockLog, Store.Information, "{0} configured lock {1}", Store.Ref(s.User), Store.Ref(l));
			store.Notify("LockChanged", l.LockId, "configured");
			return Results.Ok();
		});

		//
		// lockaccess: for the caller's own access rights, no privilege needed.
		//

		// LockSystemId comes in chip-id order (the SystemId reversed).
		api.MapPost("lockaccess/request-key", async (HttpContext c) =>
		{
			var s = store.Auth(c);
			var dto = await Http.Body<RequestKeyDto>(c);
			var l = store.Locks.FirstOrDefault(x => dto.LockSystemId != null && LockKeys.ChipId(x.SystemId).SequenceEqual(dto.LockSystemId)) ?? throw ApiError.NotFound("Lock");
			var b = l.LockBarrels.FirstOrDefault(x => x.Index == dto.LockBarrelIndex) ?? throw ApiError.NotFound("Lock barrel");
			var local = DateTime.UtcNow.AddSeconds(dto.SecondsFromUtc);
			var right = store.AccessRights.FirstOrDefault(a => a.UserId == s.User.UserId && a.LockBarrelId == b.LockBarrelId && !a.IsDisabled
				&& (dto.AccessRightId == null || a.AccessRightId == dto.AccessRightId) && ValidAt(a, local))
				?? throw ApiError.Forbidden("No access right for this lock barrel now.");
			right.CurrentKeyUseCount++;
			return Http.Json(LockKeys.OnlineKey(l, store.Organisation.Id, s, right.AccessRightId));
		});

		// Every lock with a barrel the caller has an enabled, unexpired access right on; all its
		// barrels in index order (the app picks them by position), each with the caller's rights.
		api.MapPost("lockaccess/request-offline-access-data", (HttpContext c) =>
		{
			var s = store.Auth(c);
			var now = Store.Now;
			var mine = store.AccessRights.Where(a => a.UserId == s.User.UserId && !a.IsDisabled && a.End >= now).ToList();
			return Http.Json(store.Locks.Where(l => l.LockBarrels.Any(b => mine.Any(a => a.LockBarrelId == b.LockBarrelId))).Select(l =>
			{
				var keys = LockKeys.OfflineKeys(l, store.Organisation.Id, s);
				var d = Store.Copy<OfflineAccessLockDto>(l);
				d.LockBarrels = d.LockBarrels.OrderBy(b => b.Index).ToList();
				foreach (var b in d.LockBarrels)
					b.AccessRights = mine.Where(a => a.LockBarrelId == b.LockBarrelId).Select(a =>
					{
						var r = Store.Copy<OfflineAccessLockDto.AccessRightDto>(a);
						r.LockAccessKeys = keys;
						return r;
					}).ToList();
				return d;
			}).ToList());
		});
	}
}
