/*
 * Backup filter modes. IsValid rejects numbers cast in without a declared member, such as 7.
 */
using Core.Security;

namespace QuaveVik.Params
{
	public enum BackupFilter
	{
		None = 0,
		WithoutHistory,
	}

	public static class BackupFilterExtensions
	{
		public static bool IsValid(this BackupFilter @this) => Enum.IsDefined(typeof(BackupFilter), @this);
	}
}
