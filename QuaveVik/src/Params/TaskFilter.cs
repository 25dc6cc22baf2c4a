/*
 * Scheduler task filters. IsValid rejects any cast number outside the four declared values.
 */
using Core.WebApi;

namespace QuaveVik.Params
{
	public enum TaskFilter
	{
		None = 0,
		FixedTime,
		Interval,
		Timeless,
	}

	public static class TaskFilterExtensions
	{
		public static bool IsValid(this TaskFilter @this) => Enum.IsDefined(typeof(TaskFilter), @this);
	}
}
