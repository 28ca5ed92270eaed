/*
 * Search event arguments that request a search for Term in the window whose handle goes to the
 * SuperSearchEventArgs base; only the term is logged.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events.Search
{
    public sealed class InvokeSearchEventArgs : SuperSearchEventArgs
    {
        public string Term { get; private set; }

        public InvokeSearchEventArgs(IntPtr windowHandle, string term) :
            base(windowHandle)
        {
            Term = term;
        }

        protected override string GetArgsString()
        {
            return "Term: " + Term;
        }
    }
}
