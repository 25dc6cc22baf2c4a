using Core.Security;

namespace Core.Configuration
{
    /// <summary>
    /// Settings shared with the web panel's backend routes for this run of the program.
    /// </summary>
    public class RemoteSettings
    {
        /// <summary>
        /// Secret that signs the panel's backend requests, made once per run.
        /// </summary>
        public string SharedAccessSignature { get; set; } = Auth.GenerateApiKey();
    }
}
