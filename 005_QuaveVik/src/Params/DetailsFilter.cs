namespace QuaveVik.Params
{
	/// <summary>
	/// Level of detail for server listings.
	/// </summary>
	public enum DetailsFilter
	{
		Full,
		Minimal,
		StatusOnly
	}

	public static class DetailsFilterExtensions
	{
		public static bool IsValid(this DetailsFilter @this) => Enum.IsDefined(typeof(DetailsFilter), @this);
	}
}
