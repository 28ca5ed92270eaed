/*
 * Holds per-inspector state for the window handle given at construction. The two nullable flags
 * stay null until a caller sets them, so an unknown value can be told apart from a known false.
 */
using System;
using System.Runtime.CompilerServices;

namespace SolvaTra.Outlook.Common
{
    public sealed class InspectorContext
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public InspectorContext(IntPtr inspectorId)
        {
            InspectorId = inspectorId;
        }

        public IntPtr InspectorId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public bool? IsMinevioPostItem { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public bool? HasAttachment { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
