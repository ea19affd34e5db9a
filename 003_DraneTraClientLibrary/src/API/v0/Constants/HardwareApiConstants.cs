namespace DraneTra.ClientLibrary.API.v0.Constants
{
	/// <summary>
	/// Field sizes for the lock hardware, in bytes. They must match what the device
	/// expects.
	/// </summary>
	public static class HardwareApiConstants
	{
		public const int KeySize = 16;
		public const int LockIdSize = 8;
		public const int MaintainerIdSize = 8;
		public const int UserIdSize = 4;
		public const int DeviceIdSize = 6;
	}

	/// <summary>
	/// Stored as short. The numbers are part of the contract, so keep existing values when adding
	/// members.
	/// </summary>
	public enum LockAccessAction : short
	{
		Unlocked = 0,
		Locked = 1,
		Opened = 2,
		Closed = 3,
		OpeningPossible = 4,
		OpeningNotPossible = 5
	}

	/// <summary>
	/// No explicit values, so Custom is 0 and Owner is 1; reordering the members changes both.
	/// </summary>
	public enum OrganisationRoleType
	{
		Custom,
		Owner
	}

	/// <summary>
	/// Numeric codes are fixed and grouped by area; new privileges take the next free number after
	/// 29.
	/// </summary>
	public enum Privilege
	{
		// User.
		ViewUsers = 1,
		AddUser = 2,
		RemoveUser = 3,
		UpdateUser = 4,

		// Organisation role.
		ViewOrganisationRoles = 5,
		AddOrganisationRole = 6,
		RemoveOrganisationRole = 7,
		UpdateOrganisationRole = 8,

		// Lock.
		ViewLocks = 9,
		AddLock = 10,
		RemoveLock = 11,
		UpdateLock = 12,

		// Access rights.
		ViewAccessRights = 13,
		AddAccessRight = 14,
		RemoveAccessRight = 15,
		UpdateAccessRight = 16,

		// Access history.
		ViewAccessHistory = 17,

		// User organisation roles.
		ViewUserOrganisationRoles = 18,
		SetUserOrganisationRoles = 19,

		// Lock keys.
		ViewLockKeys = 20,
		UpdateLockKeys = 21,

		// Keycards.
		ViewKeycards = 22,
		AddKeycard = 23,
		UpdateKeycard = 24,
		RemoveKeycard = 25,

		// Keycard templates.
		ViewKeycardTemplates = 26,
		AddKeycardTemplate = 27,
		UpdateKeycardTemplate = 28,
		RemoveKeycardTemplate = 29,
	}
}
