/*
 * Version payload whose constructor fills every field from global state except the API version,
 * which the caller passes in as text.
 */
namespace QuaveVik.Payloads
{
	public class ApiVersion
	{
		public bool IsDevBuild { get; set; }
		public string McssVersion { get; set; }
		public string McssApiVersion { get; set; }

		public string UniqueIdentifier { get; set; }

		public bool YouAreAwesome { get; set; }

		public ApiVersion(string apiVersion)
		{
			IsDevBuild = Core.Globals.IsDevBuild;
			McssVersion = Core.Globals.GetVersion();
			McssApiVersion = apiVersion;
			// The telemetry GUID is turned into text, so it travels as a string.
			UniqueIdentifier = Core.Globals.McssSettings.ServerTelemetryGuid.ToString();
			YouAreAwesome = true;
		}
	}
}
