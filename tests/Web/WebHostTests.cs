/*
 * Covers the web host's sign-in, key checks, avatar route, web panel, HTTPS certificate and
 * rebinding, each test building its own WebHost in a fresh program folder unless told otherwise.
 * Keys come from signing in or from Auth.AddApiKey, and are sent in the apiKey header or as the
 * key query parameter. Settings are changed through Globals.McssSettings, either before the host
 * starts through the configure callback or afterwards.
 */
using Core;
using Core.Security;
using Core.WebApi;
using QuaveVik.Logic;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Xunit;

namespace Tests;

[Collection("Globals")]
public class WebHostTests
{
    [Fact]
    public void TheApiIntroNeedsAPermanentOrTemporaryKeyFromQueryOrHeader()
    {
        using var host = new WebHost();
        // Registers a permanent key that needs no sign-in, to be tested beside the temporary key
        // from /auth.
        Auth.AddApiKey("ci", "permanent-key", false, false, new Dictionary<Guid, ServerPermissions>());
        string tempKey = (string)host.SignIn()["apiKey"];

        // The key is given in the query string here instead of the header; the intro page comes
        // back as HTML.
        var byQuery = host.Client.GetAsync("api?key=permanent-key").Result;
        Assert.Equal(HttpStatusCode.OK, byQuery.StatusCode);
        Assert.Equal("text/html", byQuery.Content.Headers.ContentType.MediaType);
        Assert.Equal(HttpStatusCode.OK, host.Send(HttpMethod.Get, "api", tempKey).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, host.Send(HttpMethod.Get, "api", null).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, host.Send(HttpMethod.Get, "api", "wrong").StatusCode);

        // With the intro page hidden, the same request answers with plain text.
        Globals.McssSettings.HideWebApiIntroPage = true;
        var plain = host.Send(HttpMethod.Get, "api", tempKey);
        Assert.Equal("text/plain", plain.Content.Headers.ContentType.MediaType);
    }

    [Fact]
    public void SignInAnswersWithAKeyAndRefusesMissingFieldsAndWrongPasswords()
    {
        using var host = new WebHost();
        var answer = host.SignIn();
        Assert.True((bool)answer["success"]);
        Assert.True((bool)answer["isAdmin"]);
        Assert.Equal(Globals.RemoteSettings.SharedAccessSignature, (string)answer["sharedAccessSignature"]);
        Assert.StartsWith("MCSS_AUTH_KEY_", (string)answer["apiKey"]);

        // A missing password gives 400, while a wrong one gives 401.
        Assert.Equal(HttpStatusCode.BadRequest, host.Client.PostAsync("auth", WebHost.Json(new { username = "admin" })).Result.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, host.Client.PostAsync("auth", WebHost.Json(new { username = "admin", password = "nope" })).Result.StatusCode);
    }

    [Fact]
    public void AvatarsAreServedForTheSharedSignatureOnly()
    {
        using var host = new WebHost();
        var user = Globals.McssSettings.WebApiUsers.Single();
        string sas = Globals.RemoteSettings.SharedAccessSignature;

        // Before any avatar is set, the route serves a 128 pixel wide PNG placeholder.
        var placeholder = host.Client.GetAsync($"backend/users/{user.Identifier}/avatar?sasKey={sas}").Result;
        Assert.Equal("image/png", placeholder.Content.Headers.ContentType.MediaType);
        using (var image = new Bitmap(placeholder.Content.ReadAsStreamAsync().Result))
            Assert.Equal(128, image.Width);

        // A new AvatarIdentifier and a saved 16x16 PNG make the route serve that image in place of
        // the placeholder.
        user.AvatarIdentifier = Guid.NewGuid();
        using (var own = new Bitmap(16, 16))
        using (var png = new MemoryStream())
        {
            own.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            Assert.True(FileHandler.SaveToAvatarLocation("data:image/png;base64," + Convert.ToBase64String(png.ToArray()), user.AvatarIdentifier));
        }
        using (var image = new Bitmap(host.Client.GetStreamAsync($"backend/users/{user.Identifier}/avatar?sasKey={sas}").Result))
            Assert.Equal(16, image.Width);

        // A wrong sasKey gives 401, an empty user Guid 400 and an unknown user 404.
        Assert.Equal(HttpStatusCode.Unauthorized, host.Client.GetAsync($"backend/users/{user.Identifier}/avatar?sasKey=wrong").Result.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, host.Client.GetAsync($"backend/users/{Guid.Empty}/avatar?sasKey={sas}").Result.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, host.Client.GetAsync($"backend/users/{Guid.NewGuid()}/avatar?sasKey={sas}").Result.StatusCode);
    }

    [Fact]
    public void TheShippedPanelIsServedWhenThePanelIsEnabled()
    {
        using var host = new WebHost(settings => settings.EnableWebPanel = true);
        // The root path serves index.html from the panel files folder as it is on disk.
        Assert.Equal(File.ReadAllText(Path.Combine(Globals.PathPanelFiles, "index.html")), host.Client.GetStringAsync("").Result);
    }

    [Fact]
    public void HttpsUsesTheGeneratedCertificateAndReusesItOnTheNextStart()
    {
        byte[] certificate;
        // The first host generates the certificate file; SaveConfigs writes the settings so the
        // second host, which keeps the folder, starts with them.
        using (var host = new WebHost(settings => settings.EnableWebSsl = true))
        {
            Assert.Equal(HttpStatusCode.OK, host.Client.PostAsync("auth", WebHost.Json(new { username = "admin", password = "admin" })).Result.StatusCode);
            certificate = File.ReadAllBytes(Globals.PathCertificateFile);
            host.Logic.SaveConfigs();
        }

        using (var host = new WebHost(settings => settings.EnableWebSsl = true, resetFolder: false))
        {
            host.SignIn();
            // The certificate's bytes are unchanged, so the second host reused the file.
            Assert.Equal(certificate, File.ReadAllBytes(Globals.PathCertificateFile));
        }
    }

    [Fact]
    public void ARestartRequestRebindsTheHost()
    {
        using var host = new WebHost();
        ushort oldPort = Globals.McssSettings.RemoteAccessPort;
        ushort newPort = (ushort)GameServerFolder.FreePort();
        Globals.McssSettings.RemoteAccessPort = newPort;
        // ApplyApiServerChanges rebinds the host to the new port: the new port answers 401 to an
        // unsigned request, and connecting to the old port throws.
        host.Logic.ApplyApiServerChanges();

        Assert.True(host.Server.IsServerRunning);
        using var client = new HttpClient();
        Assert.Equal(HttpStatusCode.Unauthorized, client.GetAsync($"http://localhost:{newPort}/api").Result.StatusCode);
        Assert.ThrowsAny<Exception>(() => new TcpClient("localhost", oldPort));
    }
}
