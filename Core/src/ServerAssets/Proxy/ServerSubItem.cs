namespace Core.ServerAssets.Proxy
{
    /// <summary>
    /// One server entry of a proxy's config.yml.
    /// </summary>
    public class ServerSubItem
    {
        public string Address { get; set; }
        public string Motd { get; set; }
        public bool Restricted { get; set; }
    }
}
