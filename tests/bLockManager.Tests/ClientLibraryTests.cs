/*
 * Drives the client library's API classes straight against the DraneTra server, without the app's
 * pages. Through xUnit's IAsyncLifetime each test gets a fresh server: InitializeAsync starts it
 * and points a CommunicationService at its /api base, and DisposeAsync stops it. SignInAsync
 * requests a token through that same CommunicationService. The tests mostly discard its result, so
 * every later call depends on the shared service carrying the sign-in, and signing in again as
 * another user changes who the server sees. Results are checked through ApiRequestResult: Data or
 * Succeeded on success, RequestError on refusal.
 */
extern alias server;

using System;
using System.Linq;
using System.Threading.Tasks;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.AccessRights;
using DraneTra.ClientLibrary.API.v0.DTO.Authentication;
using DraneTra.ClientLibrary.API.v0.DTO.Keycards;
using DraneTra.ClientLibrary.API.v0.DTO.KeycardTemplates;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;
using DraneTra.ClientLibrary.API.v0.DTO.Locks;
using DraneTra.ClientLibrary.API.v0.DTO.Organisations;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using GALNEREL.BelviDor.Communication;
using server::DraneTraServer;
using Xunit;

namespace bLockManager.Tests
{
	// 003's own API classes against the DraneTra server stand-in, started in-process on a free port.
	public class ClientLibraryTests : IAsyncLifetime
	{
		/// <summary>
		/// Set in InitializeAsync, so it is null until xUnit has run that method.
		/// </summary>
		private Server server;
		private CommunicationService communication;

		public async Task InitializeAsync()
		{
			server = await Server.StartAsync();
			communication = new CommunicationService(server.BaseUrl + "/api");
		}

		public async Task DisposeAsync() => await server.DisposeAsync();

		/// <summary>
		/// The device id and organisation GUID are fixed; the result is returned so that a refused
		/// sign-in can be checked, as for the disabled user below.
		/// </summary>
		private Task<ApiRequestResult<AuthenticationTokenDto>> SignInAsync(string user, string password) =>
			new AuthenticationApi(communication).RequestTokenAsync(new RequestTokenDto
			{
				UserNameOrEmail = user,
				Password = password,
				DeviceId = new byte[] { 1, 2, 3, 4, 5, 6 },
				OrganisationGuid = Guid.Parse("5b0f3c2e-8d1a-4f6b-9c3e-2a7d4e1f6b90")
			});

		[Fact]
		public async Task OwnersManageOrganisationsMembersSeeTheirOwn()
		{
			await SignInAsync("admin", "admin123");
			var organisations = new OrganisationApi(communication);
			var added = (await organisations.AddOrganisationAsync(new AddOrganisationDto { Name = "Second", OrganisationEmail = "office@second.example" })).Data;
			Assert.Equal("admin", added.CreatedBy.UserName);
			await organisations.UpdateOrganisationAsync(added.OrganisationId, new UpdateOrganisationDto { Name = "Second Ltd", OrganisationEmail = "office@second.example" });
			Assert.Equal("Second Ltd", (await organisations.GetOrganisationAsync(added.OrganisationId)).Data.Name);
			// Filtering with "ltd" in lower case finds the renamed "Second Ltd" and not the seeded
			// organisation.
			Assert.Equal(added.OrganisationId, Assert.Single((await organisations.GetOrganisationsAsync(1, 25, null, "ltd", null)).Data.Content).OrganisationId);
			// Organisation 1 is refused with BadRequest, while the added one is deleted and then
			// gives ResourceNotFound.
			Assert.Equal(RequestError.BadRequest, (await organisations.DeleteOrganisationAsync(1)).RequestError);
			Assert.True((await organisations.DeleteOrganisationAsync(added.OrganisationId)).Succeeded);
			Assert.Equal(RequestError.ResourceNotFound, (await organisations.GetOrganisationAsync(added.OrganisationId)).RequestError);

			// Signing in as Alice replaces the admin's sign-in on the shared service; as a member
			// she is Forbidden to add and lists only her own organisation.
			await SignInAsync("alice", "alice123");
			Assert.Equal(RequestError.Forbidden, (await organisations.AddOrganisationAsync(new AddOrganisationDto { Name = "Third" })).RequestError);
			Assert.Equal("Demo Organisation", Assert.Single((await organisations.GetOrganisationsAsync(1, 25, null, null, null)).Data.Content).Name);
		}

		[Fact]
		public async Task KeycardsAreAddedRenamedFilteredAndDeleted()
		{
			await SignInAsync("admin", "admin123");
			var keycards = new KeycardsApi(communication);
			var card = (await keycards.AddKeycardAsync(1, new AddKeycardDto { UserId = 2, Name = "Alice card" })).Data;
			await keycards.AddKeycardAsync(1, new AddKeycardDto { UserId = 3, Name = "Bob card" });
			await keycards.UpdateKeycardAsync(1, card.KeycardId, new UpdateKeycardDto { Name = "Alice badge" });
			// The full-name filter matches "alice member" in lower case, so only the card of user
			// 2 comes back, under its new name.
			Assert.Equal("Alice badge", Assert.Single((await keycards.GetKeycardsAsync(1, 1, 25, null, true, null, new KeycardRequestFilter { UserFullName = "alice member" })).Data.Content).Name);
			// No card matches "carol", and the result is an empty page rather than an error.
			Assert.Empty((await keycards.GetKeycardsAsync(1, 1, 25, null, true, null, new KeycardRequestFilter { Name = "carol" })).Data.Content);
			Assert.True((await keycards.DeleteKeycardAsync(1, card.KeycardId)).Succeeded);
			Assert.Equal(RequestError.ResourceNotFound, (await keycards.GetKeycardAsync(1, card.KeycardId)).RequestError);

			var templates = new KeycardTemplatesApi(communication);
			var staff = (await templates.AddKeycardTemplateAsync(1, new AddKeycardTemplateDto { Name = "Staff" })).Data;
			await templates.AddKeycardTemplateAsync(1, new AddKeycardTemplateDto { Name = "Visitor" });
			await templates.UpdateKeycardTemplateAsync(1, staff.KeycardTemplateId, new UpdateKeycardTemplateDto { Name = "Staff card" });
			Assert.Equal("Staff card", Assert.Single((await templates.GetKeycardTemplatesAsync(1, 1, 25, null, null, new KeycardTemplateRequestFilter { Name = "staff" })).Data.Content).Name);
			// Both templates were created by the admin, so filtering by creator "bob" finds none.
			Assert.Empty((await templates.GetKeycardTemplatesAsync(1, 1, 25, null, null, new KeycardTemplateRequestFilter { CreatedBy = "bob" })).Data.Content);
			Assert.True((await templates.DeleteKeycardTemplateAsync(1, staff.KeycardTemplateId)).Succeeded);
			Assert.Equal(RequestError.ResourceNotFound, (await templates.GetKeycardTemplateAsync(1, staff.KeycardTemplateId)).RequestError);
		}

		[Fact]
		public async Task UsersGetRolesAndAreHiddenAndDisabled()
		{
			await SignInAsync("admin", "admin123");
			var users = new UsersApi(communication);
			// Roles 1 and 2 are given to user 3, who then reports two organisation roles.
			await users.SetOrganisationRolesAsync(1, 3, new SetOrganisationRolesDto { OrganisationRoleIds = new[] { 1, 2 } });
			Assert.Equal(2, (await users.GetUserAsync(1, 3, true)).Data.OrganisationRoles.Count);
			await users.HideUserAsync(1, 3);
			await users.DisableUserAsync(1, 3);
			var hiddenAndDisabled = new UserRequestFilter { IsHidden = true, IsDisabled = true };
			Assert.Equal("bob", Assert.Single((await users.GetUsersAsync(1, false, 1, 25, null, true, null, hiddenAndDisabled)).Data.Content).UserName);
			// With Bob hidden and disabled, his sign-in is refused with BadRequest.
			Assert.Equal(RequestError.BadRequest, (await SignInAsync("bob", "bob123")).RequestError);

			await users.UnhideUserAsync(1, 3);
			await users.EnableUserAsync(1, 3);
			// Unhiding and enabling takes Bob out of the hidden-and-disabled filter.
			Assert.Empty((await users.GetUsersAsync(1, false, 1, 25, null, true, null, hiddenAndDisabled)).Data.Content);
			// Disabling user 1 is refused with BadRequest.
			Assert.Equal(RequestError.BadRequest, (await users.DisableUserAsync(1, 1)).RequestError);
		}

		[Fact]
		public async Task OneAccessRightIsAddedDisabledAndEnabled()
		{
			await SignInAsync("admin", "admin123");
			var rights = new AccessRightsApi(communication);
			var added = (await rights.AddAccessRightAsync(1, new AddAccessRightDto { UserId = 3, LockBarrelId = 2, Name = "Bob back door", Start = DateTime.Today, End = DateTime.Today.AddDays(7) })).Data;
			// The added right comes back with its user and barrel filled in: user 3 is Bob, and
			// barrel 2 is the Back door.
			Assert.Equal(("Bob", "Back door"), (added.User.FirstName, added.LockBarrel.Description));
			var disabled = new AccessRightRequestFilter { IsDisabled = true };
			await rights.DisableAccessRightAsync(1, added.AccessRightId);
			Assert.Equal(added.AccessRightId, Assert.Single((await rights.GetAccessRightsAsync(1, 1, 25, null, true, null, disabled)).Data.Content).AccessRightId);
			await rights.EnableAccessRightAsync(1, added.AccessRightId);
			Assert.Empty((await rights.GetAccessRightsAsync(1, 1, 25, null, true, null, disabled)).Data.Content);
			// The unknown barrel id 99 is refused with BadRequest.
			Assert.Equal(RequestError.BadRequest, (await rights.AddAccessRightAsync(1, new AddAccessRightDto { UserId = 3, LockBarrelId = 99 })).RequestError);
		}

		[Fact]
		public async Task LockHardwareIsDisposedOnlyWhenTheRequestIsValidated()
		{
			await SignInAsync("admin", "admin123");
			var locks = new LocksApi(communication);
			var keys = new RequestHardwareDisposeDataDto { OfflineKey = new byte[16], InstallationKey = Enumerable.Repeat((byte)7, 16).ToArray() };
			// The dispose request returns the command for the lock and a GUID that a later
			// validate or invalidate call names.
			var dropped = (await locks.RequestHardwareDisposeAsync(1, 1, keys)).Data;
			// The command starts with the Dispose command byte, followed by the InstallEncrypted
			// flags byte.
			Assert.Equal(new[] { (byte)LockCommand.Dispose, (byte)LockCommandFlags.InstallEncrypted }, dropped.DisposeLockCommand.Take(2));
			var request = new ValidateHardwareChangeDto { RequestGuid = dropped.RequestValidationGuid };
			Assert.True((await locks.InvalidateHardwareChangeAsync(1, 1, request)).Succeeded);
			// Once invalidated, the same GUID can no longer be validated.
			Assert.Equal(RequestError.BadRequest, (await locks.ValidateHardwareChangeAsync(1, 1, request)).RequestError);

			// A new request gives a new GUID; validating it stores the installation key that was
			// sent, sixteen bytes of 7.
			request.RequestGuid = (await locks.RequestHardwareDisposeAsync(1, 1, keys)).Data.RequestValidationGuid;
			Assert.True((await locks.ValidateHardwareChangeAsync(1, 1, request)).Succeeded);
			Assert.Equal(keys.InstallationKey, (await locks.GetLockAsync(1, 1, true)).Data.InstallationKey);
		}

		[Fact]
		public async Task OneLogAndOneLockAccessLogAreRead()
		{
			await SignInAsync("admin", "admin123");
			var logs = new LogsApi(communication);
			// Hiding Bob makes the server write a log entry, which the test expects to be the
			// first one listed.
			await new UsersApi(communication).HideUserAsync(1, 3);
			var log = (await logs.GetLogAsync(1, (await logs.GetLogsAsync(1, 1, 1, null, null, null)).Data.Content.First().LogId)).Data;
			// The message keeps its {0} and {1} placeholders, and Param2 carries the hidden user's
			// full name.
			Assert.Equal(("{0} hid user {1}", "Bob Member"), (log.LocalizedMessage, log.Param2));
			Assert.Equal(RequestError.ResourceNotFound, (await logs.GetLogAsync(1, 99999)).RequestError);

			var accessLogs = new LockAccessLogsApi(communication);
			// Barrel index 1 of lock 1 reads back as the barrel described "Back door", with the
			// action kept.
			var posted = (await accessLogs.AddLockAccessLogAsync(1, new AddLockAccessLogDto { LockId = 1, LockBarrelIndex = 1, Action = LockAccessAction.Opened })).Data;
			var read = (await accessLogs.GetLockAccessLogAsync(1, posted.LockAccessLogId)).Data;
			Assert.Equal(("Back door", LockAccessAction.Opened), (read.LockBarrel.Description, read.Action));
		}
	}
}
