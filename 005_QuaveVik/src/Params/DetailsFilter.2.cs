using Core.Games;

namespace QuaveVik.Params
{
    public enum DetailsFilter
    {
        /// <summary>
        /// Zero, so an unset filter is None. Minimal is 1 and Status 2.
        /// </summary>
        None = 0,
        Minimal,
        Status,
    }
}
