// Stand-in for the DraneTra server: the organisations (organisations[/{id}]). Only the served
// organisation has users, locks and access rights; those added here are records of their own.
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.Organisations;

namespace DraneTraServer;

/// <summary>
/// No privilege names organisations, so: every signed-in user sees their own organisation; a user
/// holding an owner role sees them all and adds, updates and deletes them (not their own, which
/// holds everything else).
/// </summary>
public static class OrganisationEndpoints
{
	public static void Map(RouteGroupBuilder api, Store store)
	{
		bool IsOwner(Session s) => store.RolesOf(s.User).Any(r => r.RoleType == OrganisationRoleType.Owner);

		Session Owner(HttpContext c)
		{
			var s = store.Auth(c);
			return IsOwner(s) ? s : throw ApiError.Forbidden("Only an owner manages organisations.");
		}

		OrganisationDto ToDto(Organisation o)
		{
			var d = Store.Copy<OrganisationDto>(o);
			(d.OrganisationId, d.OrganisationAddress, d.OrganisationEmail, d.OrganisationWebsite) = (o.Id, o.Address, o.Email, o.Website);
			return d;
		}

		// The DTO's fields onto the organisation (Add- and UpdateOrganisationDto carry the same ones).
		void Apply(Organisation o, UpdateOrganisationDto d, Organisation self)
		{
			Http.Validate((string.IsNullOrWhiteSpace(d.Name), "Name", "The name is required."),
				(store.Organisations.Any(x => x != self && Store.Same(x.Name, d.Name)), "Name", "An organisation with this name exists."));
			Store.Populate(d, o);
			(o.Address, o.Email, o.Website) = (d.OrganisationAddress, d.OrganisationEmail, d.OrganisationWebsite);
		}

		api.MapGet("organisations", (HttpContext c) =>
		{
			var s = store.Auth(c);
			return Http.Json(store.Organisations.Where(o => IsOwner(s) || o == store.Organisation).Select(ToDto).Page(c, "OrganisationId_asc"));
		});

		api.MapGet("organisations/{id:int}", (HttpContext c, int id) =>
		{
			var s = store.Auth(c);
			var o = store.OrganisationById(id);
			return Http.Json(IsOwner(s) || o == store.Organisation ? ToDto(o) : throw ApiError.NotFound("Organisation"));
		});

		api.MapPost("organisations", async (HttpContext c) =>
		{
			var s = Owner(c);
			var dto = await Http.Body<AddOrganisationDto>(c);
			var o = new Organisation { Id = store.NewId(), Guid = Guid.NewGuid() };
			Apply(o, Store.Copy<UpdateOrganisationDto>(dto), null);
			store.Touch(o, s.User, true);
			store.Organisations.Add(o);
			store.Log(Store.OrganisationLog, Store.Information, "{0} created organisation {1}", Store.Ref(s.User), (o.Name, null));
			return Http.Json(ToDto(o));
		});

		api.MapPost("organisations/{id:int}", async (HttpContext c, int id) =>
		{
			var s = Owner(c);
			var o = store.OrganisationById(id);
			Apply(o, await Http.Body<UpdateOrganisationDto>(c), o);
			store.Touch(o, s.User, false);
			store.Log(Store.OrganisationLog, Store.Information, "{0} updated organisation {1}", Store.Ref(s.User), (o.Name, null));
			return Http.Json(ToDto(o));
		});

		api.MapDelete("organisations/{id:int}", (HttpContext c, int id) =>
		{
			var s = Owner(c);
			var o = store.OrganisationById(id);
			Http.Validate((o == store.Organisation, "OrganisationId", "The organisation you are signed in to cannot be deleted."));
			store.Organisations.Remove(o);
			store.Log(Store.OrganisationLog, Store.Warning, "{0} deleted organisation {1}", Store.Ref(s.User), (o.Name, null));
			return Results.Ok();
		});
	}
}
