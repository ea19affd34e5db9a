// Stand-in for the DraneTra server: sign-in, tokens, passwords (the mails are printed) and users/me.
using System.Security.Cryptography;
using DraneTra.ClientLibrary.API.v0.DTO.Authentication;

namespace DraneTraServer;

public static class AuthEndpoints
{
	static bool TooShort(string password) => password == null || password.Length < 6;
	const string ShortPassword = "The password must have at least 6 characters.";

	public static void Map(RouteGroupBuilder api, Store store)
	{
		// Failures answer 400, not 401: a 401 would make the client try to refresh its tokens.
		api.MapPost("authentication/request-token", async (HttpContext c) =>
		{
			var dto = await Http.Body<RequestTokenDto>(c);
			var user = store.Users.FirstOrDefault(u => Store.Same(u.UserName, dto.UserNameOrEmail) || Store.Same(u.Email, dto.UserNameOrEmail));
			Http.Validate(
				(dto.OrganisationGuid != store.Organisation.Guid, "OrganisationGuid", "Unknown organisation."),
				(dto.DeviceId?.Length != 6, "DeviceId", "The device id must have 6 bytes."),
				(user == null || user.Password != dto.Password, "Password", "Wrong user name, e-mail or password."),
				(user?.IsDisabled == true, "UserNameOrEmail", "The user is disabled."));
			return Http.Json(store.NewSession(user, dto.DeviceId));
		});

		api.MapPost("authentication/refresh-token", async (HttpContext c) =>
		{
			var dto = await Http.Body<RefreshTokenDto>(c);
			var old = store.Sessions.FirstOrDefault(s => s.Token == dto.Token && s.RefreshToken == dto.RefreshToken);
			Http.Validate((old == null || !store.Users.Contains(old.User) || old.User.IsDisabled, "RefreshToken", "Unknown token."));
			store.Sessions.Remove(old);
			return Http.Json(store.NewSession(old.User, old.DeviceId));
		});

		// Answers 200 for unknown addresses too, as the app tells the user ("if the address is valid").
		api.MapPost("authentication/forgot-password", async (HttpContext c) =>
		{
			var dto = await Http.Body<ForgotPasswordDto>(c);
			Http.Validate((string.IsNullOrWhiteSpace(dto.Email), "Email", "The e-mail address is required."));
			var user = store.Users.FirstOrDefault(u => Store.Same(u.Email, dto.Email));
			if (user == null || dto.OrganisationGuid != null && dto.OrganisationGuid != store.Organisation.Guid)
			{
				Console.WriteLine($"(DraneTra stand-in: no user with the e-mail address {dto.Email}, no mail sent)");
				return Results.Ok();
			}
			user.Password = RandomNumberGenerator.GetString("abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789", 10);
			user.MustResetPassword = true;
			store.Mail(user, "Your temporary password", $"your temporary password for {store.Organisation.Name} is: {user.Password}\n" +
				"Sign in with it; you will then be asked to choose a new password.");
			store.Log(Store.PasswordLog, Store.Warning, "A temporary password was sent to {0}", Store.Ref(user));
			return Results.Ok();
		});

		api.MapPost("authentication/reset-password", async (HttpContext c) =>
		{
			var s = store.Auth(c);
			var dto = await Http.Body<ResetPasswordDto>(c);
			Http.Validate((dto.TempPassword != s.User.Password, "TempPassword", "The temporary password is wrong."), (TooShort(dto.NewPassword), "NewPassword", ShortPassword));
			(s.User.Password, s.User.MustResetPassword) = (dto.NewPassword, false);
			store.Log(Store.PasswordLog, Store.Information, "{0} set a new password", Store.Ref(s.User));
			return Results.Ok();
		});

		api.MapPost("authentication/change-password", async (HttpContext c) =>
		{
			var s = store.Auth(c);
			var dto = await Http.Body<ChangePasswordDto>(c);
			Http.Validate((dto.CurrentPassword != s.User.Password, "CurrentPassword", "The current password is wrong."), (TooShort(dto.NewPassword), "NewPassword", ShortPassword));
			(s.User.Password, s.User.MustResetPassword) = (dto.NewPassword, false);
			store.Log(Store.PasswordLog, Store.Information, "{0} changed the password", Store.Ref(s.User));
			return Results.Ok();
		});

		api.MapGet("users/me", (HttpContext c) => Http.Json(store.Me(store.Auth(c).User)));
	}

	public static (bool, string, string) PasswordCheck(string password) => (TooShort(password), "Password", ShortPassword);
}
