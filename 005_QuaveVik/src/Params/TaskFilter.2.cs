using Core.Games;
using Core.WebApi;

namespace QuaveVik.Params
{
    public enum TaskFilter
    {
        /// <summary>
        /// Zero, so an unset filter is None. FixedTime is 1 and Timeless 3.
        /// </summary>
        None = 0,
        FixedTime,
        Interval,
        Timeless,
    }
}
