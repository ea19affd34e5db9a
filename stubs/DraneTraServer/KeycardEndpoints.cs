// Stand-in for the DraneTra server: the organisation's keycards (one per user and name) and keycard
// templates.
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.Keycards;
using DraneTra.ClientLibrary.API.v0.DTO.KeycardTemplates;

namespace DraneTraServer;

public static class KeycardEndpoints
{
	const string O = "organisation/{orgId:int}/";

	static void ValidateName(string name) => Http.Validate((string.IsNullOrWhiteSpace(name), "Name", "The name is required."));

	public static void Map(RouteGroupBuilder api, Store store)
	{
		KeycardDto ToDto(Keycard k)
		{
			var d = Store.Copy<KeycardDto>(k);
			d.User = Store.Copy<KeycardDto.UserDto>(store.UserById(k.UserId));
			d.Organisation = new() { OrganisationId = store.Organisation.Id, Name = store.Organisation.Name };
			return d;
		}

		api.MapGet(O + "keycards", (HttpContext c, int orgId) =>
		{
			store.Auth(c, orgId, Privilege.ViewKeycards);
			var hidden = c.QBool("includeHidden", true);
			return Http.Json(store.Keycards.Where(k => hidden || !store.UserById(k.UserId).IsHidden).Select(ToDto)
				.Where(k => c.Q("userFullName") is not string n || $"{k.User.FirstName} {k.User.LastName}".Contains(n, StringComparison.OrdinalIgnoreCase))
				.Filter(c, "name").Tracked(c).Page(c, "KeycardId_asc"));
		});

		api.MapGet(O + "keycards/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.ViewKeycards);
			return Http.Json(ToDto(store.KeycardById(id)));
		});

		api.MapPost(O + "keycards", async (HttpContext c, int orgId) =>
		{
			var s = store.Auth(c, orgId, Privilege.AddKeycard);
			var dto = await Http.Body<AddKeycardDto>(c);
			Http.Validate((string.IsNullOrWhiteSpace(dto.Name), "Name", "The name is required."), (store.Users.All(u => u.UserId != dto.UserId), "UserId", "Unknown user."));
			var k = new Keycard { KeycardId = store.NewId(), UserId = dto.UserId, Name = dto.Name };
			store.Touch(k, s.User, true);
			store.Keycards.Add(k);
			store.Log(Store.KeycardLog, Store.Information, "{0} created keycard {1} for {2}", Store.Ref(s.User), (k.Name, null), Store.Ref(store.UserById(k.UserId)));
			return Http.Json(ToDto(k));
		});

		api.MapPost(O + "keycards/{id:int}", async (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.UpdateKeycard);
			var k = store.KeycardById(id);
			var dto = await Http.Body<UpdateKeycardDto>(c);
			ValidateName(dto.Name);
			k.Name = dto.Name;
			store.Touch(k, s.User, false);
			store.Log(Store.KeycardLog, Store.Information, "{0} updated keycard {1} for {2}", Store.Ref(s.User), (k.Name, null), Store.Ref(store.UserById(k.UserId)));
			return Http.Json(ToDto(k));
		});

		api.MapDelete(O + "keycards/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.RemoveKeycard);
			var k = store.KeycardById(id);
			store.Keycards.Remove(k);
			store.Log(Store.KeycardLog, Store.Warning, "{0} deleted keycard {1} for {2}", Store.Ref(s.User), (k.Name, null), Store.Ref(store.UserById(k.UserId)));
			return Results.Ok();
		});

		//
		// Keycard templates: a name each (003's filter offers userFullName too; a template has no user, so it is not applied).
		//

		KeycardTemplateDto TemplateDto(KeycardTemplate t)
		{
			var d = Store.Copy<KeycardTemplateDto>(t);
			d.Organisation = new() { OrganisationId = store.Organisation.Id, Name = store.Organisation.Name };
			return d;
		}

		api.MapGet(O + "keycardTemplates", (HttpContext c, int orgId) =>
		{
			store.Auth(c, orgId, Privilege.ViewKeycardTemplates);
			return Http.Json(store.KeycardTemplates.Select(TemplateDto).Filter(c, "name").Tracked(c).Page(c, "KeycardTemplateId_asc"));
		});

		api.MapGet(O + "keycardTemplates/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			store.Auth(c, orgId, Privilege.ViewKeycardTemplates);
			return Http.Json(TemplateDto(store.TemplateById(id)));
		});

		api.MapPost(O + "keycardTemplates", async (HttpContext c, int orgId) =>
		{
			var s = store.Auth(c, orgId, Privilege.AddKeycardTemplate);
			var dto = await Http.Body<AddKeycardTemplateDto>(c);
			ValidateName(dto.Name);
			var t = new KeycardTemplate { KeycardTemplateId = store.NewId(), Name = dto.Name };
			store.Touch(t, s.User, true);
			store.KeycardTemplates.Add(t);
			store.Log(Store.KeycardTemplateLog, Store.Information, "{0} created keycard template {1}", Store.Ref(s.User), (t.Name, null));
			return Http.Json(TemplateDto(t));
		});

		api.MapPost(O + "keycardTemplates/{id:int}", async (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.UpdateKeycardTemplate);
			var t = store.TemplateById(id);
			var dto = await Http.Body<UpdateKeycardTemplateDto>(c);
			ValidateName(dto.Name);
			t.Name = dto.Name;
			store.Touch(t, s.User, false);
			store.Log(Store.KeycardTemplateLog, Store.Information, "{0} updated keycard template {1}", Store.Ref(s.User), (t.Name, null));
			return Http.Json(TemplateDto(t));
		});

		api.MapDelete(O + "keycardTemplates/{id:int}", (HttpContext c, int orgId, int id) =>
		{
			var s = store.Auth(c, orgId, Privilege.RemoveKeycardTemplate);
			var t = store.TemplateById(id);
			store.KeycardTemplates.Remove(t);
			store.Log(Store.KeycardTemplateLog, Store.Warning, "{0} deleted keycard template {1}", Store.Ref(s.User), (t.Name, null));
			return Results.Ok();
		});
	}
}
