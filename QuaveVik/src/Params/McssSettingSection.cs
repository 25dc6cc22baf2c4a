/*
 * Settings sections with implicit values, Web 0 and Overview 1. IsValid rejects all other numbers.
 */
namespace QuaveVik.Params
{
	public enum McssSettingSection
	{
		Web,
		Overview
	}

	public static class McssSettingSectionExtensions
	{
		public static bool IsValid(this McssSettingSection @this) => Enum.IsDefined(typeof(McssSettingSection), @this);
	}
}
