namespace Core.ServerAssets.Installer
{
    /// <summary>
    /// The mod loader installer a server file is, or NA when it is none.
    /// </summary>
    public enum JarInstaller
    {
        Forge,
        Fabric,
        NA,
        NeoForge
    }
}
