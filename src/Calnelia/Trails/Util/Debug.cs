/*
 * The Debug the AI task files name in development builds in place of UnityEngine.Debug. They call
 * none of its members.
 */
namespace Calnelia.Trails.Util {
	public static class Debug {
	}
}
