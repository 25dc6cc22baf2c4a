using Core.Games;
using Core.Security;

namespace QuaveVik.Params
{
    public enum BackupFilter
    {
        /// <summary>
        /// Zero, so an unset filter is None. WithoutHistory is 1.
        /// </summary>
        None = 0,
        WithoutHistory,
    }
}
