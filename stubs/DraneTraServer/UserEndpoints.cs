// Stand-in for the DraneTra server: the organisation's users and roles.
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles;
using DraneTra.ClientLibrary.API.v0.DTO.Users;

namespace DraneTraServer;

public static class UserEndpoints
{
	const string O = "organisation/{orgId:int}/";

	public static void Map(RouteGroupBuilder api, Store store)
	{
		void ValidateUser(User self, string userName, string email, string firstName, string lastName, List<int> roleIds, params (bool, string, string)[] more) =>
			Http.Validate(more.Concat(new[]
			{
				(string.IsNullOrWhiteSpace(userName), "UserName", "The user name is required."),
				(store.Users.Any(u => u != self && Store.Same(u.UserName, userName)), "UserName", "The user name is taken."),
				(string.IsNullOrWhiteSpace(email) || !email.Contains('@'), "Email", "A valid e-mail address is required."),
				(store.Users.Any(u => u != self && Store.Same(u.Email, email)), "Email", "The e-mail address is taken."),
				(string.IsNullOrWhiteSpace(firstName), "FirstName", "The first name is required."),
				(string.IsNullOrWhiteSpace(lastName), "LastName", "The last name is required."),
				(roleIds.Any(id => store.Roles.All(r => r.OrganisationRoleId != id)), "OrganisationRoleIds", "Unknown role id.")
			}).ToArray());

		api.MapGet(O + "users", (HttpContext c, int orgId) =>
		{
			store.Auth(c, orgId, Privilege.ViewUsers);
			bool withRoles = c.QBool("includeOrganisationRoles", false), hidden = c.QBool("includeHidden", true);
			return Http.Json(store.Users.Where(u => hidden || !u.IsHidden).Select(u => store.ToDto(u, withRoles))
				.Filter(c, "isHidden", "isActive", "isDisabled", "userName", "firstName", "lastName", "companyName", "email")
				.Tracked(c).Page(c, "UserId_asc"));
		});

		api.MapGet(O + "users/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.ViewUsers);
			return Http.Json(store.ToDto(store.UserById(id), c.QBool("includeOrganisationRoles", false)));
		});

		// Giving roles needs SetUserOrganisationRoles as well.
		api.MapPost(O + "users", async (HttpContext c, int orgId) =>
		{
			var s = store.Auth(c, orgId, Privilege.AddUser);
			var dto = await Http.Body<CreateUserDto>(c);
			var roleIds = dto.OrganisationRoleIds?.ToList() ?? new();
			if (roleIds.Count > 0)
				store.Need(s.User, Privilege.SetUserOrganisationRoles);
			ValidateUser(null, dto.UserName, dto.Email, dto.FirstName, dto.LastName, roleIds, AuthEndpoints.PasswordCheck(dto.Password));
			var u = Store.Copy<User>(dto);
			(u.UserId, u.RoleIds) = (store.NewId(), roleIds);
			store.Touch(u, s.User, true);
			store.Users.Add(u);
			store.Log(Store.UserLog, Store.Information, "{0} created user {1}", Store.Ref(s.User), Store.Ref(u));
			store.Notify("UserChanged", u.UserId, "created");
			if (dto.SendInvitationEmail)
				store.Invite(u);
			return Http.Json(store.ToDto(u, true));
		});

		api.MapPost(O + "users/{id:int}", async (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.UpdateUser);
			var u = store.UserById(id);
			var dto = await Http.Body<UpdateUserDto>(c);
			var roleIds = dto.OrganisationRoleIds?.ToList();
			if (roleIds != null && !roleIds.Order().SequenceEqual(u.RoleIds.Order()))
				store.Need(s.User, Privilege.SetUserOrganisationRoles);
			ValidateUser(u, dto.UserName, dto.Email, dto.FirstName, dto.LastName, roleIds ?? u.RoleIds);
			Store.Populate(dto, u);
			u.RoleIds = roleIds ?? u.RoleIds;
			store.Touch(u, s.User, false);
			store.Log(Store.UserLog, Store.Information, "{0} updated user {1}", Store.Ref(s.User), Store.Ref(u));
			store.Notify("UserChanged", u.UserId, "updated");
			return Http.Json(store.ToDto(u, true));
		});

		api.MapDelete(O + "users/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.RemoveUser);
			var u = store.UserById(id);
			Http.Validate((u == s.User, "UserId", "You cannot delete yourself."), (u.IsFixedSystemUser, "UserId", "A fixed system user cannot be deleted."));
			store.RemoveRights(a => a.UserId == id);
			store.Keycards.RemoveAll(k => k.UserId == id);
			store.Users.Remove(u);
			store.Sessions.RemoveAll(x => x.User == u);
			store.Log(Store.UserLog, Store.Warning, "{0} deleted user {1}", Store.Ref(s.User), (u.FullName, null));
			store.Notify("UserChanged", id, "deleted");
			return Results.Ok();
		});

		api.MapPost(O + "users/{id:int}/resend-invitation", (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.AddUser);
			store.Invite(store.UserById(id));
			return Results.Ok();
		});

		// hide, unhide, enable, disable (UpdateUser); nobody disables themselves or a fixed system user.
		foreach (var (action, done, hide, disable) in new (string, string, bool?, bool?)[]
			{ ("hide", "hid", true, null), ("unhide", "unhid", false, null), ("enable", "enabled", null, false), ("disable", "disabled", null, true) })
			api.MapPost(O + "users/{id:int}/" + action, (HttpContext c, int orgId, int id) =>
			{
				var s = store.Auth(c, orgId, Privilege.UpdateUser);
				var u = store.UserById(id);
				Http.Validate((disable == true && u == s.User, "UserId", "You cannot disable yourself."),
					(disable == true && u.IsFixedSystemUser, "UserId", "A fixed system user cannot be disabled."));
				(u.IsHidden, u.IsDisabled) = (hide ?? u.IsHidden, disable ?? u.IsDisabled);
				store.Touch(u, s.User, false);
				store.Log(Store.UserLog, Store.Information, "{0} " + done + " user {1}", Store.Ref(s.User), Store.Ref(u));
				store.Notify("UserChanged", u.UserId, "updated");
				return Results.Ok();
			});

		api.MapPost(O + "users/{id:int}/setroles", async (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.SetUserOrganisationRoles);
			var u = store.UserById(id);
			var roleIds = (await Http.Body<SetOrganisationRolesDto>(c)).OrganisationRoleIds?.Distinct().ToList() ?? new();
			Http.Validate((roleIds.Any(r => store.Roles.All(x => x.OrganisationRoleId != r)), "OrganisationRoleIds", "Unknown role id."));
			u.RoleIds = roleIds;
			store.Touch(u, s.User, false);
			store.Log(Store.UserLog, Store.Information, "{0} set the roles of user {1}", Store.Ref(s.User), Store.Ref(u));
			store.Notify("UserChanged", u.UserId, "updated");
			return Results.Ok();
		});

		//
		// Roles. The owner role is fixed and has every privilege.
		//

		void ValidateRole(Role self, string name, IEnumerable<Privilege> privileges) => Http.Validate(
			(string.IsNullOrWhiteSpace(name), "Name", "The name is required."),
			(store.Roles.Any(r => r != self && Store.Same(r.Name, name)), "Name", "A role with this name exists."),
			(privileges?.Any(p => !Enum.IsDefined(p)) == true, "Privileges", "Unknown privilege."),
			(self?.IsFixedSystemRole == true, "OrganisationRoleId", "A fixed system role cannot be changed."));

		void TellMembers(Role r, string action)
		{
			foreach (var u in store.Users.Where(u => u.RoleIds.Contains(r.OrganisationRoleId)))
				store.Notify("UserChanged", u.UserId, action);
		}

		api.MapGet("organisationRoles/privileges", (HttpContext c) =>
		{
			store.Auth(c);
			string Category(Privilege p) => (int)p switch
			{
				<= 4 => "Users", <= 8 => "Organisation roles", <= 12 => "Locks", <= 16 => "Access rights", 17 => "Access history",
				<= 19 => "User organisation roles", <= 21 => "Lock keys", <= 25 => "Keycards", _ => "Keycard templates"
			};
			return Http.Json(Enum.GetValues<Privilege>().Select(p => new PrivilegeInfoDto { PrivilegeId = (int)p, Name = p.ToString(), Category = Category(p) }));
		});

		api.MapGet(O + "organisationRoles", (HttpContext c, int orgId) =>
		{
			store.Auth(c, orgId, Privilege.ViewOrganisationRoles);
			var withPrivileges = c.QBool("includePrivileges", false);
			return Http.Json(store.Roles.Select(r => store.ToDto(r, withPrivileges)).Filter(c, "name", "description").Tracked(c).Page(c, "OrganisationRoleId_asc"));
		});

		api.MapGet(O + "organisationRoles/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.ViewOrganisationRoles);
			return Http.Json(store.ToDto(store.RoleById(id), c.QBool("includePrivileges", false)));
		});

		api.MapPost(O + "organisationRoles", async (HttpContext c, int orgId) =>
		{
			var s = store.Auth(c, orgId, Privilege.AddOrganisationRole);
			var dto = await Http.Body<AddOrganisationRoleDto>(c);
			ValidateRole(null, dto.Name, dto.Privileges);
			var r = new Role { OrganisationRoleId = store.NewId(), Name = dto.Name, Description = dto.Description, Privileges = dto.Privileges?.Distinct().ToList() ?? new() };
			store.Touch(r, s.User, true);
			store.Roles.Add(r);
			store.Log(Store.RoleLog, Store.Information, "{0} created role {1}", Store.Ref(s.User), Store.Ref(r));
			return Http.Json(store.ToDto(r, true));
		});

		api.MapPost(O + "organisationRoles/{id:int}", async (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.UpdateOrganisationRole);
			var r = store.RoleById(id);
			var dto = await Http.Body<UpdateOrganisationRoleDto>(c);
			ValidateRole(r, dto.Name, dto.Privileges);
			(r.Name, r.Description, r.Privileges) = (dto.Name, dto.Description, dto.Privileges?.Distinct().ToList() ?? r.Privileges);
			store.Touch(r, s.User, false);
			store.Log(Store.RoleLog, Store.Information, "{0} updated role {1}", Store.Ref(s.User), Store.Ref(r));
			TellMembers(r, "updated");
			return Http.Json(store.ToDto(r, true));
		});

		api.MapDelete(O + "organisationRoles/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.RemoveOrganisationRole);
			var r = store.RoleById(id);
			Http.Validate((r.IsFixedSystemRole, "OrganisationRoleId", "A fixed system role cannot be deleted."));
			TellMembers(r, "updated");
			store.Users.ForEach(u => u.RoleIds.Remove(id));
			store.Roles.Remove(r);
			store.Log(Store.RoleLog, Store.Warning, "{0} deleted role {1}", Store.Ref(s.User), (r.Name, null));
			return Results.Ok();
		});
	}
}
