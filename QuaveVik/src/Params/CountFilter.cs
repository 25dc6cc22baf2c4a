/*
 * Server count filters. IsValid rejects numbers outside None through ByServerType, here 0 to 3.
 */
namespace QuaveVik.Params
{
	public enum CountFilter
	{
		None = 0,
		Online,
		Offline,
		ByServerType,
	}

	public static class CountFilterExtensions
	{
		public static bool IsValid(this CountFilter @this) => Enum.IsDefined(typeof(CountFilter), @this);
	}
}
