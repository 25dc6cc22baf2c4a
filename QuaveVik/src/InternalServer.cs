using GenHTTP.Engine;

using GenHTTP.Modules.Compression;
using GenHTTP.Modules.IO;
using GenHTTP.Modules.Layouting;
using GenHTTP.Modules.Layouting.Provider;
using GenHTTP.Modules.Security;
using GenHTTP.Modules.StaticWebsites;
using GenHTTP.Modules.Webservices;

using LogicLayer;

using Logging;

using QuaveVik.Authentication;
using QuaveVik.Controllers;
using QuaveVik.Handlers;
using QuaveVik.Networking;

namespace QuaveVik
{
	/// <summary>
	/// Hosts the web panel, the v1 and v2 APIs, the backend and auth services, and rebuilds the
	/// host when the logic layer asks for a restart.
	/// </summary>
	public class InternalServer
	{
		private Mcss _logic;
		private GenHTTP.Api.Infrastructure.IServerHost _webserver;

		/// <summary>
		/// Primary web-server that includes the Web Panel and/or Restful API.
		/// </summary>
		/// <param name="logic">Logic Layer reference.</param>
		public InternalServer(Mcss logic)
		{
			_logic = logic;

			// The running host is stopped before a new one is built, so the new bindings do not
			// collide with the old ports.
			_logic.RequestServerRestart += () =>
			{
				if (IsServerRunning)
				{
					_webserver?.Stop();
				}
				// If the web API has been disabled since the last start, the host stays stopped
				// after a restart request.
				CreateWebServerIfAllowed();
			};

			CreateWebServerIfAllowed();
		}


		#region Getters / Setters

		/// <summary>
		/// <c>bool</c> IsServerRunning
		/// </summary>
		public bool IsServerRunning => _webserver?.Instance != null;

		#endregion


		/// <summary>
		/// Creates an external server that contains Web Panel and/or RESTful API if allowed by configuration.
		/// </summary>
		private void CreateWebServerIfAllowed()
		{
			// When the web API is disabled no host is created, and IsServerRunning reports false.
			if (Core.Globals.McssSettings.EnableWebApi)
			{
				CreateWebServer();
			}
		}


		/// <summary>
		/// Create the server instance.
		/// </summary>
		private void CreateWebServer()
		{
			#region Setup layout
			// Any failure while building, binding or starting is logged as fatal and swallowed, so
			// the caller never sees the exception and the host may be left unstarted.
			try
			{
				var v1ControllerInstance = new ApiControllerV1(_logic.ServerManager);
				var v2ControllerInstance = new ApiController(_logic);

				var apiLayout = Layout.Create()
					.Index(new IndexHandlerBuilder())
					.Add("v1", ServiceResource.From(v1ControllerInstance)) // Legacy v1 API definition
					.Add("v2", ServiceResource.From(v2ControllerInstance)); // v2 API definition

				// The key is read from the "key" query parameter or the "apiKey" header; a failed
				// check yields null, which rejects the request.
				var apiKeyConcern = CustomApiKeyAuthentication.Create()
					.WithQueryParameter("key")
					.WithHeader("apiKey")
					.Authenticator(async (request, key) => Core.Security.Auth.Authenticate(key, out var isAdmin, out var allServersAreAuthorized, out var permissions)
						? new RalnotiaApiKeyUser(key, isAdmin, allServersAreAuthorized ? BuildPermissionsFullAccess() : permissions)
						: null
				);

				// Attaches the key check to the whole API layout, so both v1 and v2 require a
				// valid key.
				CustomApiKeyAuthentication.Authentication<LayoutBuilder>(apiLayout, apiKeyConcern);

				var layout = Layout.Create()
					.Add("api", apiLayout)
					.Add("backend", ServiceResource.From(new ProtectedBackendController(_logic)))
					.AddService<AuthController>("auth");

				// Serve the web panel files if enabled, otherwise only the index.
				if (Core.Globals.McssSettings.EnableWebPanel)
				{
					var panelFiles = ResourceTree.FromDirectory(Core.Globals.PathPanelFiles);
					layout.Fallback(StaticWebsite.From(panelFiles));
				}
				else
				{
					// Without the panel, the root serves only the index handler.
					layout.Index(new IndexHandlerBuilder());
				}

				#endregion

				#region Setup web server

				_webserver = GenHTTP.Engine.Host.Create()
					.Handler(layout)
					.Add(CorsPolicy.Permissive())
					.SecureUpgrade(GenHTTP.Api.Infrastructure.SecureUpgrade.Allow)
					.Compression(CompressedContent.Default().Add(new DeflateCompression()));

				// Append bindings to the web server.
				foreach (var endpoint in EndpointConstructor.CreateEndpoints())
				{
					// Every endpoint gets the same certificate when SSL is on, so either all
					// bindings are secure or none are.
					if (endpoint.HasCertificate())
					{
						_webserver.Bind(endpoint.IPAddress, endpoint.Port, endpoint.Certificate);
					}
					else
					{
						_webserver.Bind(endpoint.IPAddress, endpoint.Port);
					}

					// A secure endpoint on 443 also gets a plain binding on 80 at the same
					// address, which lets insecure requests be upgraded.
					if (endpoint.Port == 443)
					{
						_webserver.Bind(endpoint.IPAddress, 80);
					}
				}


				// Start webserver
				_webserver.Start();

				// Open web browser with url
				if (Core.Globals.McssSettings.ShowWebPanelOnStartup)
				{
					// The scheme follows the SSL setting, while the host is always localhost on
					// the configured remote access port.
					string protocol = Core.Globals.McssSettings.EnableWebSsl ? "https" : "http";

					AppGlobals.UrlLauncher.Launch($"{protocol}://localhost:{Core.Globals.McssSettings.RemoteAccessPort}");
				}

				#endregion
			} catch (Exception e) // Catch any exceptions and log them.
			{
				Logger.Fatal(e, "Fatal error occurred with the internal server.", "InternalServer");
			}
		}

		/// <summary>
		/// Create a full admin permission collection for all servers.
		/// Primarily used for API keys.
		/// </summary>
		/// <returns></returns>
		private Dictionary<Guid, Core.WebApi.ServerPermissions> BuildPermissionsFullAccess()
		{
			// Each server maps to a default ServerPermissions value; servers added later are not
			// included.
			Dictionary<Guid, Core.WebApi.ServerPermissions> perms = new();

			_logic.ServerManager.ServerGuids.ForEach(guid => {
				perms.Add(guid, new());
			});

			return perms;
		}

	}
}
