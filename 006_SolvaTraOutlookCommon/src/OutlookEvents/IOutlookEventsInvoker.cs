/*
 * Internal entry point that raises a named Outlook event with any number of arguments.
 */
namespace SolvaTra.Outlook.Common.OutlookEvents
{
    internal interface IOutlookEventsInvoker
	{
		void InvokeOutlookEvent(OutlookEventsEnum outlookEvent, params object[] args);
    }
}
