/*
 * MAPI folder-open flags; [Flags] lets the two bits be combined with OR.
 */
using System;

namespace SolvaTra.Outlook.Common.Mapi
{
	[Flags]
	public enum MapiFolderFlags
	{
		MAPI_NO_CACHE = 0x200,
		MAPI_BEST_ACCESS = 0x10
	}
}
