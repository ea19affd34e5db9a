// Stand-in for the DraneTra server: writes an invitation file that points the app at this server,
// in the format ApplicationSettings.TryImportInvitationFile reads (DataObfuscator over a zip with data.json).
using System.IO.Compression;
using System.Security.Cryptography;
using bLockManager.Services;
using DraneTra.ClientLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DraneTraServer;

public static class Invite
{
	public static void Write(string path, Server server)
	{
		var org = server.Store.Organisation;
		var data = Store.Copy<OrganisationInviteData>(org);
		(data.ApiUrl, data.ApiRev, data.HubsUrl) = (server.BaseUrl + "/api", "0.1", server.BaseUrl + "/hubs");
		(data.OrganisationName, data.OrganisationAddress, data.OrganisationEmail, data.OrganisationWebsite) = (org.Name, org.Address, org.Email, org.Website);
		var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), Formatting = Formatting.Indented });

		using var zip = new MemoryStream();
		using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
		using (var writer = new StreamWriter(archive.CreateEntry("data.json").Open()))
			writer.Write(json);
		File.WriteAllBytes(path, new DataObfuscator().Obfuscate(zip.ToArray(), RandomNumberGenerator.GetBytes(16)));
	}
}
