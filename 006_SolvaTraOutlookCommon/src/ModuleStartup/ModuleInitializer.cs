/*
 * Supplies the Initialize hook that DelegateBinder calls; every member here has an empty body, and
 * NoInlining keeps each call from being inlined away.
 */
using System.Runtime.CompilerServices;

namespace ModuleStartup
{
	internal class ModuleInitializer
	{
		private static bool initialized;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ModuleInitializer()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ModuleInitializer()
		{
		}
	}
}
