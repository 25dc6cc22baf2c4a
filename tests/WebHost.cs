/*
 * Builds the program's logic and its web host for one test and gives the test an HTTP client aimed
 * at that host. The constructor resets the program folder unless told not to, creates Mcss, sets a
 * free port and any caller changes on Globals.McssSettings, and only then creates InternalServer.
 * SignIn and Send wrap the /auth route and keyed requests; Dispose turns the web API off and
 * applies the change.
 */
using Core;
using LogicLayer;
using Newtonsoft.Json.Linq;
using QuaveVik;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Tests;

/// <summary>
/// The program's logic and web host in a fresh program folder, on a free port, with a client
/// that accepts the host's own certificate.
/// </summary>
public sealed class WebHost : IDisposable
{
    public Mcss Logic { get; }
    public InternalServer Server { get; }
    public HttpClient Client { get; }

    public WebHost(Action<Core.Configuration.McssSettings> configure = null, bool resetFolder = true)
    {
        if (resetFolder)
            ProgramFolder.Reset();
        Logic = new Mcss();
        // The port and the configure callback are applied after Mcss is built and before
        // InternalServer, so the host starts with them.
        Globals.McssSettings.RemoteAccessPort = (ushort)GameServerFolder.FreePort();
        configure?.Invoke(Globals.McssSettings);
        Server = new InternalServer(Logic);
        // Accepting every certificate lets the client reach the host's own HTTPS certificate.
        Client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true })
        {
            BaseAddress = new Uri($"{(Globals.McssSettings.EnableWebSsl ? "https" : "http")}://localhost:{Globals.McssSettings.RemoteAccessPort}/")
        };
    }

    /// <summary>
    /// Signs in through /auth and returns the answer.
    /// </summary>
    public JObject SignIn(string username = "admin", string password = "admin")
    {
        var response = Client.PostAsync("auth", Json(new { username, password })).Result;
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JObject.Parse(response.Content.ReadAsStringAsync().Result);
    }

    public HttpResponseMessage Send(HttpMethod method, string path, string key, object body = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = body == null ? null : Json(body) };
        // A null key sends no apiKey header, for testing unsigned requests.
        if (key != null)
            request.Headers.Add("apiKey", key);
        return Client.SendAsync(request).Result;
    }

    public static StringContent Json(object body) => new(Newtonsoft.Json.JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

    public void Dispose()
    {
        // Turning EnableWebApi off and applying the change stops the host before the client is
        // disposed.
        Globals.McssSettings.EnableWebApi = false;
        Logic.ApplyApiServerChanges();
        Client.Dispose();
    }
}
