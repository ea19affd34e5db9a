// Stand-in for the DraneTra lock server: started from the command line
// (dotnet run --project stubs/DraneTraServer -- --urls http://127.0.0.1:5080 --invite demo.invite)
// or in-process by tests (Server.StartAsync() on 127.0.0.1 port 0); the notification hub.
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;

namespace DraneTraServer;

/// <summary>/hubs/notifications: the server tells the apps AccessRightChanged, LockChanged and UserChanged (int id, string action).</summary>
public class NotificationHub : Hub
{
}

public sealed class Server : IAsyncDisposable
{
	public WebApplication App { get; private init; }
	public Store Store { get; private init; }
	/// <summary>The bound address, e.g. http://127.0.0.1:5080; the API is at BaseUrl + "/api", the hubs at BaseUrl + "/hubs".</summary>
	public string BaseUrl { get; private init; }

	/// <summary>
	/// Starts on url (port 0 picks a free one) with a fresh copy of the seed; command-line args
	/// (--urls, --invite) win over url.
	/// </summary>
	public static async Task<Server> StartAsync(string url = "http://127.0.0.1:0", string[] args = null)
	{
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? [], ApplicationName = typeof(Server).Assembly.GetName().Name });
		builder.WebHost.UseUrls((args != null ? builder.Configuration["urls"] : null) ?? url);
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		builder.Services.AddSignalR();
		var store = Store.LoadSeed();
		var app = builder.Build();

		var hub = app.Services.GetRequiredService<IHubContext<NotificationHub>>();
		store.Notify = (method, id, action) => hub.Clients.All.SendAsync(method, id, action);

		// One API request at a time; errors as problem details. The hub takes the bearer token as
		// a header or, for WebSockets and SSE, as the access_token query.
		app.Use(async (c, next) =>
		{
			bool api = c.Request.Path.StartsWithSegments("/api"), hubs = c.Request.Path.StartsWithSegments("/hubs");
			if (!api && !hubs)
			{
				await next();
				return;
			}
			await store.Gate.WaitAsync();
			try
			{
				if (hubs)
					store.Auth(c);
				else
					await next();
			}
			catch (ApiError e)
			{
				await Http.Problem(c, e);
				return;
			}
			catch (Exception e) when (e is FormatException or OverflowException or JsonException)
			{
				await Http.Problem(c, ApiError.Invalid("query", e.Message));
				return;
			}
			finally
			{
				store.Gate.Release();
			}
			if (hubs)
				await next();
		});

		app.MapHub<NotificationHub>("/hubs/notifications");
		var v01 = app.MapGroup("/api/v0.1");
		AuthEndpoints.Map(v01, store);
		UserEndpoints.Map(v01, store);
		LockEndpoints.Map(v01, store);
		AccessEndpoints.Map(v01, store);
		OrganisationEndpoints.Map(v01, store);
		KeycardEndpoints.Map(v01, store);

		await app.StartAsync();
		return new Server { App = app, Store = store, BaseUrl = app.Urls.First().TrimEnd('/') };
	}

	public Task StopAsync() => App.StopAsync();

	public async ValueTask DisposeAsync()
	{
		await App.StopAsync();
		await App.DisposeAsync();
	}
}

public static class Program
{
	public static async Task Main(string[] args)
	{
		await using var server = await Server.StartAsync("http://127.0.0.1:5080", args);
		Console.WriteLine($"DraneTra server stand-in: API {server.BaseUrl}/api, hub {server.BaseUrl}/hubs/notifications (Ctrl+C stops it)");
		if (server.App.Configuration["invite"] is { Length: > 0 } invite)
		{
			Invite.Write(invite, server);
			Console.WriteLine($"Invitation file written: {Path.GetFullPath(invite)}");
		}
		await server.App.WaitForShutdownAsync();
	}
}
