namespace QuaveVik.Params
{
	/// <summary>
	/// Selects which server count is returned.
	/// </summary>
	public enum CountFilter
	{
		ServerCount,
		RunningServerCount,
	}

	public static class CountFilterExtensions
	{
		public static bool IsValid(this CountFilter @this) => Enum.IsDefined(typeof(CountFilter), @this);
	}
}
