extern alias server;

using System;
using System.Linq;
using System.Threading.Tasks;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.Authentication;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using server::DraneTraServer;
using Xunit;

namespace bLockManager.Tests
{
	// 003's own API classes against the DraneTra server stand-in, started in-process on a free port.
	public class ClientLibraryTests : IAsyncLifetime
	{
		private Server server;
		private CommunicationService communication;

		public async Task InitializeAsync()
		{
			server = await Server.StartAsync();
			communication = new CommunicationService(server.BaseUrl + "/api");
		}

		public async Task DisposeAsync() => await server.DisposeAsync();

		private Task<ApiRequestResult<AuthenticationTokenDto>> SignInAsync(string user, string password) =>
			new AuthenticationApi(communication).RequestTokenAsync(new RequestTokenDto
			{
				UserNameOrEmail = user,
				Password = password,
				DeviceId = new byte[] { 1, 2, 3, 4, 5, 6 },
				OrganisationGuid = Guid.Parse("5b0f3c2e-8d1a-4f6b-9c3e-2a7d4e1f6b90")
			});

		[Fact]
		public async Task SignInNeedsTheRightPassword()
		{
			var refused = await SignInAsync("admin", "wrong");
			Assert.Equal(RequestError.BadRequest, refused.RequestError);
			Assert.Contains("Password", refused.ValidationResults.Errors.Keys);
			Assert.Equal(RequestError.Unauthorized, (await new UsersApi(communication).GetMeAsync()).RequestError);

			var signedIn = await SignInAsync("admin@demo.example", "admin123");
			Assert.Equal("full", signedIn.Data.AccessLevel);
			Assert.Equal("Ada", (await new UsersApi(communication).GetMeAsync()).Data.FirstName);
		}

		[Fact]
		public async Task UsersComePagedSortedAndSearched()
		{
			await SignInAsync("admin", "admin123");
			var users = new UsersApi(communication);

			var page = (await users.GetUsersAsync(1, false, 2, 2, new[] { new OrderByParameter("UserName", OrderByDirection.Ascending) }, true, null, null)).Data;
			Assert.Equal((2, 2, 3), (page.PageIndex, page.PageCount, page.Total));
			Assert.Equal("bob", Assert.Single(page.Content).UserName);

			var found = (await users.GetUsersAsync(1, false, 1, 25, null, true, "member ali", null)).Data;
			Assert.Equal("alice", Assert.Single(found.Content).UserName);
		}

		[Fact]
		public async Task MembersAreDeniedAndInvalidInputIsNamedPerField()
		{
			await SignInAsync("alice", "alice123");
			Assert.Equal(RequestError.Forbidden, (await new UsersApi(communication).GetUsersAsync(1, false, 1, 25, null, true, null, null)).RequestError);

			await SignInAsync("admin", "admin123");
			var invalid = await new UsersApi(communication).AddUserAsync(1, new CreateUserDto
			{
				UserName = "alice", Email = "carol@demo.example", FirstName = "", LastName = "Carol", Password = "123"
			});
			Assert.Equal(RequestError.BadRequest, invalid.RequestError);
			Assert.Equal(new[] { "FirstName", "Password", "UserName" }, invalid.ValidationResults.Errors.Keys.OrderBy(k => k));
		}
	}
}
