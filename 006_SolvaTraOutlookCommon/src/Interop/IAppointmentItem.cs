/*
 * Declares a managed COM interop view of an appointment item, so .NET code can read and change its
 * subject, times, attendees, reminders, recurrence and attachments, and can call Save, Send,
 * Display, Move or Respond on it. The runtime wraps the COM object and casts it to this interface
 * by the Guid below. Each call then goes through the vtable slot that matches the member's
 * position or, when late bound, through IDispatch using its DispId. Related objects such as
 * attachments, recipients and the session come back as other interfaces from this namespace.
 */
namespace SolvaTra.Outlook.Common.Interop
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  /// <summary>
  /// The Guid is the interface ID the runtime asks for through QueryInterface when a COM object is
  /// cast to this interface; if the object doesn't expose it, the cast throws InvalidCastException.
  /// </summary>
  [Guid("00063033-0000-0000-C000-000000000046")]
  [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
  [ComImport]
  public interface IAppointmentItem
  {
    /// <summary>
    /// With ComImport and no InterfaceType attribute the interface is treated as dual, so
    /// declaration order after IDispatch's methods fixes each vtable slot, with each get and set
    /// accessor taking one; inserting, removing or reordering members makes early-bound calls land
    /// on the wrong method.
    /// </summary>
    [DispId(61440)]
    IApplication Application { [DispId(61440)] get; }
    [DispId(61450)]
    OlObjectClass Class { [DispId(61450)] get; }
    [DispId(61451)]
    INameSpace Session { [DispId(61451)] get; }
    [DispId(61441)]
    object Parent { [DispId(61441)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    [DispId(63511)]
    object Actions { [DispId(63511)] get; }
    [DispId(63509)]
    IAttachments Attachments { [DispId(63509)] get; }
    [DispId(34101)]
    string BillingInformation { [DispId(34101)] get; [param: In] [DispId(34101)] set; }
    [DispId(37120)]
    string Body { [DispId(37120)] get; [param: In] [DispId(37120)] set; }
    [DispId(36865)]
    string Categories { [DispId(36865)] get; [param: In] [DispId(36865)] set; }
    [DispId(34107)]
    string Companies { [DispId(34107)] get; [param: In] [DispId(34107)] set; }
    [DispId(113)]
    string ConversationIndex { [DispId(113)] get; }
    [DispId(112)]
    string ConversationTopic { [DispId(112)] get; }
    [DispId(12295)]
    DateTime CreationTime { [DispId(12295)] get; }
    [DispId(61470)]
    string EntryID { [DispId(61470)] get; }
    [DispId(61589)]
    object FormDescription { [DispId(61589)] get; }
    /// <summary>
    /// GetInspector is a property despite its name; reading it is what makes the COM call.
    /// </summary>
    [DispId(61502)]
    IInspector GetInspector { [DispId(61502)] get; }
    [DispId(23)]
    OlImportance Importance { [DispId(23)] get; [param: In] [DispId(23)] set; }
    [DispId(12296)]
    DateTime LastModificationTime { [DispId(12296)] get; }
    [DispId(61696)]
    object MAPIOBJECT { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(61696)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
    [DispId(26)]
    string MessageClass { [DispId(26)] get; [param: In] [DispId(26)] set; }
    [DispId(34100)]
    string Mileage { [DispId(34100)] get; [param: In] [DispId(34100)] set; }
    [DispId(34062)]
    bool NoAging { [DispId(34062)] get; [param: In] [DispId(34062)] set; }
    [DispId(34130)]
    int OutlookInternalVersion { [DispId(34130)] get; }
    [DispId(34132)]
    string OutlookVersion { [DispId(34132)] get; }
    /// <summary>
    /// Saved has only a getter, so no code can mark the item saved or unsaved by assignment.
    /// </summary>
    [DispId(61603)]
    bool Saved { [DispId(61603)] get; }
    [DispId(54)]
    OlSensitivity Sensitivity { [DispId(54)] get; [param: In] [DispId(54)] set; }
    [DispId(3592)]
    int Size { [DispId(3592)] get; }
    [DispId(55)]
    string Subject { [DispId(55)] get; [param: In] [DispId(55)] set; }
    [DispId(61468)]
    bool UnRead { [DispId(61468)] get; [param: In] [DispId(61468)] set; }
    [DispId(63510)]
    IUserProperties UserProperties { [DispId(63510)] get; }

    [DispId(61475)]
    void Close([In] OlInspectorClose saveMode);
    [DispId(61490)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object Copy();
    [DispId(61514)]
    void Delete();
    /// <summary>
    /// The modal argument is an optional VARIANT; passing Type.Missing leaves it out, which COM
    /// sees as an omitted parameter.
    /// </summary>
    [DispId(61606)]
    void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object modal);
    [DispId(61492)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object Move([In] IMAPIFolder destFldr);
    [DispId(61491)]
    void PrintOut();
    [DispId(61512)]
    void Save();
    /// <summary>
    /// Only path is required; type is an optional VARIANT that can be passed as Type.Missing.
    /// </summary>
    [DispId(61521)]
    void SaveAs([In] string path, [In, Optional, MarshalAs(UnmanagedType.Struct)] object type);

    [DispId(33301)]
    bool AllDayEvent { [DispId(33301)] get; [param: In] [DispId(33301)] set; }
    /// <summary>
    /// BusyStatus, Duration and MeetingStatus are plain ints, so no enum type limits the values
    /// callers assign.
    /// </summary>
    [DispId(33285)]
    int BusyStatus { [DispId(33285)] get; [param: In] [DispId(33285)] set; }
    [DispId(33299)]
    int Duration { [DispId(33299)] get; [param: In] [DispId(33299)] set; }
    [DispId(33294)]
    DateTime End { [DispId(33294)] get; [param: In] [DispId(33294)] set; }
    /// <summary>
    /// Members marked FHidden are only hidden from type-library browsers; they still bind and can
    /// be called like the rest.
    /// </summary>
    [DispId(33344)]
    bool IsOnlineMeeting { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(33344)] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In] [DispId(33344)] set; }
    [DispId(33315)]
    bool IsRecurring { [DispId(33315)] get; }
    [DispId(33288)]
    string Location { [DispId(33288)] get; [param: In] [DispId(33288)] set; }
    [DispId(33303)]
    int MeetingStatus { [DispId(33303)] get; [param: In] [DispId(33303)] set; }
    [DispId(33348)]
    bool NetMeetingAutoStart { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(33348)] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In] [DispId(33348)] set; }
    [DispId(33347)]
    string NetMeetingOrganizerAlias { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(33347)] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In] [DispId(33347)] set; }
    [DispId(33346)]
    string NetMeetingServer { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(33346)] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In] [DispId(33346)] set; }
    [DispId(33345)]
    int NetMeetingType { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(33345)] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In] [DispId(33345)] set; }
    [DispId(3587)]
    string OptionalAttendees { [DispId(3587)] get; [param: In] [DispId(3587)] set; }
    [DispId(66)]
    string Organizer { [DispId(66)] get; }
    [DispId(63508)]
    IRecipients Recipients { [DispId(63508)] get; }
    [DispId(62789)]
    int RecurrenceState { [DispId(62789)] get; }
    [DispId(34049)]
    int ReminderMinutesBeforeStart { [DispId(34049)] get; [param: In] [DispId(34049)] set; }
    [DispId(34076)]
    bool ReminderOverrideDefault { [DispId(34076)] get; [param: In] [DispId(34076)] set; }
    [DispId(34078)]
    bool ReminderPlaySound { [DispId(34078)] get; [param: In] [DispId(34078)] set; }
    [DispId(34051)]
    bool ReminderSet { [DispId(34051)] get; [param: In] [DispId(34051)] set; }
    [DispId(34079)]
    string ReminderSoundFile { [DispId(34079)] get; [param: In] [DispId(34079)] set; }
    [DispId(33312)]
    DateTime ReplyTime { [DispId(33312)] get; [param: In] [DispId(33312)] set; }
    [DispId(3588)]
    string RequiredAttendees { [DispId(3588)] get; [param: In] [DispId(3588)] set; }
    [DispId(3586)]
    string Resources { [DispId(3586)] get; [param: In] [DispId(3586)] set; }
    [DispId(99)]
    bool ResponseRequested { [DispId(99)] get; [param: In] [DispId(99)] set; }
    [DispId(33304)]
    int ResponseStatus { [DispId(33304)] get; }
    [DispId(33293)]
    DateTime Start { [DispId(33293)] get; [param: In] [DispId(33293)] set; }

    [DispId(61605)]
    void ClearRecurrencePattern();
    [DispId(62791)]
    IMailItem ForwardAsVcal();
    /// <summary>
    /// Returned as object with no MarshalAs, so the caller must cast or late-bind the pattern it
    /// gets.
    /// </summary>
    [DispId(61604)]
    object GetRecurrencePattern();
    /// <summary>
    /// The response is a raw int and both flags are optional VARIANTs; the result comes back typed
    /// as IMeetingItem.
    /// </summary>
    [DispId(62722)]
    IMeetingItem Respond([In] int response, [In, Optional, MarshalAs(UnmanagedType.Struct)] object fNoUI, [In, Optional, MarshalAs(UnmanagedType.Struct)] object fAdditionalTextDialog);
    [DispId(61557)]
    void Send();

    [DispId(33351)]
    string NetMeetingDocPathName { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(33351)] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In] [DispId(33351)] set; }
    [DispId(33352)]
    string NetShowURL { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(33352)] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In] [DispId(33352)] set; }
    /// <summary>
    /// Links and Conflicts come back as plain object, so callers need a cast or late binding to
    /// reach their members.
    /// </summary>
    [DispId(62469)]
    object Links { [DispId(62469)] get; }
    [DispId(33350)]
    bool ConferenceServerAllowExternal { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(33350)] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In] [DispId(33350)] set; }
    [DispId(33353)]
    string ConferenceServerPassword { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(33353)] get; [TypeLibFunc(TypeLibFuncFlags.FHidden)] [param: In] [DispId(33353)] set; }
    [DispId(64009)]
    IItemProperties ItemProperties { [DispId(64009)] get; }
    [DispId(64077)]
    OlDownloadState DownloadState { [DispId(64077)] get; }
    [DispId(64011)]
    void ShowCategoriesDialog();
    [DispId(16350)]
    int InternetCodepage { [DispId(16350)] get; [param: In] [DispId(16350)] set; }
    [DispId(34161)]
    int MarkForDownload { [DispId(34161)] get; [param: In] [DispId(34161)] set; }
    [DispId(64164)]
    bool IsConflict { [DispId(64164)] get; }
    [DispId(33289)]
    string MeetingWorkspaceURL { [DispId(33289)] get; }
    [DispId(64186)]
    bool AutoResolvedWinner { [DispId(64186)] get; }
    [DispId(64187)]
    object Conflicts { [DispId(64187)] get; }
    [DispId(64253)]
    IPropertyAccessor PropertyAccessor { [DispId(64253)] get; }
    [DispId(64209)]
    IAccount SendUsingAccount { [DispId(64209)] get; [param: In] [DispId(64209)] set; }
    [DispId(64509)]
    string GlobalAppointmentID { [DispId(64509)] get; }
    [DispId(62778)]
    bool ForceUpdateToAllAttendees { [DispId(62778)] get; [param: In] [DispId(62778)] set; }
    /// <summary>
    /// DateTime crosses COM as an OLE Automation DATE, which has no Kind, so whether a time is UTC
    /// or in a named zone is decided by which property is used: StartUTC and EndUTC, Start and End,
    /// or the zone-specific pair below.
    /// </summary>
    [DispId(33384)]
    DateTime StartUTC { [DispId(33384)] get; [param: In] [DispId(33384)] set; }
    [DispId(33385)]
    DateTime EndUTC { [DispId(33385)] get; [param: In] [DispId(33385)] set; }
    [DispId(33382)]
    DateTime StartInStartTimeZone { [DispId(33382)] get; [param: In] [DispId(33382)] set; }
    [DispId(33383)]
    DateTime EndInEndTimeZone { [DispId(33383)] get; [param: In] [DispId(33383)] set; }
    /// <summary>
    /// The real COM value is a client time-zone object, so it is marshalled as an object.
    /// </summary>
    [DispId(64551)]
    object StartTimeZone { [DispId(64551)] get; [param: In] [DispId(64551)] set; }
    /// <summary>
    /// Like StartTimeZone, the end zone is exchanged as object, so an assigned value must be the
    /// kind of COM object this getter returns.
    /// </summary>
    [DispId(64552)]
    object EndTimeZone { [DispId(64552)] get; [param: In] [DispId(64552)] set; }
  }
}
