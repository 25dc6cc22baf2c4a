namespace QuaveVik.Params
{
	/// <summary>
	/// Level of detail for task listings.
	/// </summary>
	public enum TaskFilter
	{
		Full,
		Limited
	}

	public static class TaskFilterExtensions
	{
		public static bool IsValid(this TaskFilter @this) => Enum.IsDefined(typeof(TaskFilter), @this);
	}
}
