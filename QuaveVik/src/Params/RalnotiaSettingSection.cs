/*
 * Names sections of settings; the zero value marks an invalid or empty section.
 */
namespace QuaveVik.Params
{
    public enum RalnotiaSettingSection
    {

        InvalidOrEmpty = 0,
        All,
        Backups
    }

}
