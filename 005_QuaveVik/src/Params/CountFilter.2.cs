using Core.Games;

namespace QuaveVik.Params
{
    public enum CountFilter
    {
        /// <summary>
        /// Zero, so an unset filter is None. Online is 1 and ByServerType 3; reordering shifts
        /// these.
        /// </summary>
        None = 0,
        Online,
        Offline,
        ByServerType,
    }
}
