/*
 * Server detail levels. IsValid accepts only the declared values 0, 1 and 2.
 */
namespace QuaveVik.Params
{
	public enum DetailsFilter
	{
		None = 0,
		Minimal,
		Status,
	}

	public static class DetailsFilterExtensions
	{
		public static bool IsValid(this DetailsFilter @this) => Enum.IsDefined(typeof(DetailsFilter), @this);
	}
}
