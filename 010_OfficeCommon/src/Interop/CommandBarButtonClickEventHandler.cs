/*
 * Click handler; cancelDefault is passed by reference so the handler can change it.
 */
namespace Office.Common.Interop
{
    public delegate void CommandBarButtonClickEventHandler(ICommandBarButton ctrl, ref bool cancelDefault);
}
