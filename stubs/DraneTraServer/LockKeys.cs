// Stand-in for the DraneTra server: the lock command bytes it hands out, built with 002's packet
// code and the app's CryptoService, as the simulated Bluetooth locks check them.
using bLockManager.Services;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;
using DraneTra.ClientLibrary.API.v0.DTO.Locks;
using GALNEREL.BelviDor.Communication;
using GALNEREL.BelviDor.Services;

namespace DraneTraServer;

/// <summary>
/// contractorId = 8 bytes LE of the organisation id, userId = 4 bytes LE of the user id, deviceId =
/// the 6 bytes given at sign-in, chip id = the lock's SystemId reversed.
/// </summary>
public static class LockKeys
{
	static readonly CryptoService Crypto = new();
	static readonly UtcIso8601DateTimeService Time = new();
	static readonly LockCommandPacketFactory Factory = new(Crypto, Time);

	static byte[] ContractorId(int organisationId) => BitConverter.GetBytes((long)organisationId);
	public static byte[] ChipId(byte[] systemId) => Enumerable.Reverse(systemId).ToArray();

	public static byte[] SetParameters(int organisationId, int userId, byte[] deviceId) =>
		Factory.CreateSetOfflineParametersCommand(ContractorId(organisationId), BitConverter.GetBytes(userId), deviceId).Data.ToArray();

	/// <summary>[command] + data of the unlock packet, offline-encrypted with the key of dayUtc's week.</summary>
	public static byte[] Unlock(Lock l, int organisationId, int userId, byte[] deviceId, DateTime dayUtc, long timestamp)
	{
		var packet = Factory.CreateUnlockCommand(ChipId(l.SystemId), timestamp, null, 0);
		var encryptor = new LockCommandEncryptor(Crypto);
		if (!encryptor.ComputeDerivedOfflineKey(l.OfflineKey, ContractorId(organisationId), BitConverter.GetBytes(userId), deviceId, Time.GetWeekNumber(dayUtc), Time.GetYear(dayUtc), out var key)
			|| !encryptor.OfflineEncryptPacket(packet, key))
			throw new InvalidOperationException("The unlock command could not be built.");
		return new[] { packet.Command }.Concat(packet.Data).ToArray();
	}

	/// <summary>A key valid now (timestamp: unix ms now).</summary>
	public static LockAccessDto OnlineKey(Lock l, int organisationId, Session s, int accessRightId) => new()
	{
		AccessRightId = accessRightId,
		SetParametersCommand = SetParameters(organisationId, s.User.UserId, s.DeviceId),
		UnlockCommand = Unlock(l, organisationId, s.User.UserId, s.DeviceId, DateTime.UtcNow, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
	};

	/// <summary>One key per (week, year) from 7 days ago to 28 days ahead (timestamp: the week's Monday, 00:00 UTC).</summary>
	public static List<OfflineAccessLockDto.LockAccessDto> OfflineKeys(Lock l, int organisationId, Session s)
	{
		var parameters = SetParameters(organisationId, s.User.UserId, s.DeviceId);
		return Enumerable.Range(-7, 36).Select(d => DateTime.UtcNow.Date.AddDays(d))
			.GroupBy(day => (Week: Time.GetWeekNumber(day), Year: Time.GetYear(day)))
			.Select(g =>
			{
				var monday = g.First().AddDays(-(((int)g.First().DayOfWeek + 6) % 7));
				var start = new DateTimeOffset(monday, TimeSpan.Zero).ToUnixTimeMilliseconds();
				return new OfflineAccessLockDto.LockAccessDto
				{
					Week = g.Key.Week,
					Year = g.Key.Year,
					SetParametersCommand = parameters,
					UnlockCommand = Unlock(l, organisationId, s.User.UserId, s.DeviceId, g.First(), start)
				};
			}).ToList();
	}

	/// <summary>[command, flags] + data of the configure packet, encrypted with the installation key.</summary>
	public static byte[] Configure(Lock l, RequestHardwareConfigurationDataDto keys)
	{
		var packet = Factory.CreateConfigureCommand(ChipId(l.SystemId), keys.OnlineKey, keys.OfflineKey);
		if (!new LockCommandEncryptor(Crypto).InstallEncryptPacket(packet, keys.InstallationKey))
			throw new InvalidOperationException("The configure command could not be built.");
		return new[] { packet.Command, packet.Flags }.Concat(packet.Data).ToArray();
	}

	/// <summary>
	/// [command, flags] + data of the reset packet and of the dispose packet (carrying the requested
	/// installation key), both encrypted with the lock's installation key.
	/// </summary>
	public static HardwareDisposeDataDto Dispose(Lock l, RequestHardwareDisposeDataDto keys, Guid guid)
	{
		byte[] Encrypted(ILockCommandPacket packet) =>
			new LockCommandEncryptor(Crypto).InstallEncryptPacket(packet, l.InstallationKey)
				? new[] { packet.Command, packet.Flags }.Concat(packet.Data).ToArray()
				: throw new InvalidOperationException("The dispose commands could not be built.");
		return new() { RequestValidationGuid = guid, SetParametersCommand = Encrypted(Factory.CreateResetCommand()), DisposeLockCommand = Encrypted(Factory.CreateDisposeCommand(keys.InstallationKey, ChipId(l.SystemId))) };
	}
}
