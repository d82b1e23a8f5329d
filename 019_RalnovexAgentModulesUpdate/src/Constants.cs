/*
 * Holds the module name string "Update" as a public constant.
 */
namespace Ralnovex.Agent.Modules.Update
{
	public static class Constants
	{
		public const string Name = "Update";
	}
}
