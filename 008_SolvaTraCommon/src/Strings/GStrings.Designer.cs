namespace SolvaTra.Common.Strings {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class GStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal GStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SolvaTra.Common.Strings.GStrings", typeof(GStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Addin_ReportIssue {
            get {
                return ResourceManager.GetString("Addin_ReportIssue", resourceCulture);
            }
        }
        
        public static string AutoUpdate_Failed {
            get {
                return ResourceManager.GetString("AutoUpdate_Failed", resourceCulture);
            }
        }
        
        public static string DayOfMonth_10th {
            get {
                return ResourceManager.GetString("DayOfMonth_10th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_11th {
            get {
                return ResourceManager.GetString("DayOfMonth_11th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_12th {
            get {
                return ResourceManager.GetString("DayOfMonth_12th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_13th {
            get {
                return ResourceManager.GetString("DayOfMonth_13th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_14th {
            get {
                return ResourceManager.GetString("DayOfMonth_14th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_15th {
            get {
                return ResourceManager.GetString("DayOfMonth_15th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_16th {
            get {
                return ResourceManager.GetString("DayOfMonth_16th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_17th {
            get {
                return ResourceManager.GetString("DayOfMonth_17th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_18th {
            get {
                return ResourceManager.GetString("DayOfMonth_18th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_19th {
            get {
                return ResourceManager.GetString("DayOfMonth_19th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_1st {
            get {
                return ResourceManager.GetString("DayOfMonth_1st", resourceCulture);
            }
        }
        
        public static string DayOfMonth_20th {
            get {
                return ResourceManager.GetString("DayOfMonth_20th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_21st {
            get {
                return ResourceManager.GetString("DayOfMonth_21st", resourceCulture);
            }
        }
        
        public static string DayOfMonth_22nd {
            get {
                return ResourceManager.GetString("DayOfMonth_22nd", resourceCulture);
            }
        }
        
        public static string DayOfMonth_23rd {
            get {
                return ResourceManager.GetString("DayOfMonth_23rd", resourceCulture);
            }
        }
        
        public static string DayOfMonth_24th {
            get {
                return ResourceManager.GetString("DayOfMonth_24th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_25th {
            get {
                return ResourceManager.GetString("DayOfMonth_25th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_26th {
            get {
                return ResourceManager.GetString("DayOfMonth_26th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_27th {
            get {
                return ResourceManager.GetString("DayOfMonth_27th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_28th {
            get {
                return ResourceManager.GetString("DayOfMonth_28th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_2nd {
            get {
                return ResourceManager.GetString("DayOfMonth_2nd", resourceCulture);
            }
        }
        
        public static string DayOfMonth_3rd {
            get {
                return ResourceManager.GetString("DayOfMonth_3rd", resourceCulture);
            }
        }
        
        public static string DayOfMonth_4th {
            get {
                return ResourceManager.GetString("DayOfMonth_4th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_5th {
            get {
                return ResourceManager.GetString("DayOfMonth_5th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_6th {
            get {
                return ResourceManager.GetString("DayOfMonth_6th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_7th {
            get {
                return ResourceManager.GetString("DayOfMonth_7th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_8th {
            get {
                return ResourceManager.GetString("DayOfMonth_8th", resourceCulture);
            }
        }
        
        public static string DayOfMonth_9th {
            get {
                return ResourceManager.GetString("DayOfMonth_9th", resourceCulture);
            }
        }
        
        public static string DayOfWeek_Friday {
            get {
                return ResourceManager.GetString("DayOfWeek_Friday", resourceCulture);
            }
        }
        
        public static string DayOfWeek_Monday {
            get {
                return ResourceManager.GetString("DayOfWeek_Monday", resourceCulture);
            }
        }
        
        public static string DayOfWeek_Saturday {
            get {
                return ResourceManager.GetString("DayOfWeek_Saturday", resourceCulture);
            }
        }
        
        public static string DayOfWeek_Sunday {
            get {
                return ResourceManager.GetString("DayOfWeek_Sunday", resourceCulture);
            }
        }
        
        public static string DayOfWeek_Thursday {
            get {
                return ResourceManager.GetString("DayOfWeek_Thursday", resourceCulture);
            }
        }
        
        public static string DayOfWeek_Tuesday {
            get {
                return ResourceManager.GetString("DayOfWeek_Tuesday", resourceCulture);
            }
        }
        
        public static string DayOfWeek_Wednesday {
            get {
                return ResourceManager.GetString("DayOfWeek_Wednesday", resourceCulture);
            }
        }
        
        public static string EditCollaboratorsControl_PostOptions_SpecificPeople {
            get {
                return ResourceManager.GetString("EditCollaboratorsControl_PostOptions_SpecificPeople", resourceCulture);
            }
        }
        
        public static string EditCollaboratorsControl_PostToOptions_InAPlace {
            get {
                return ResourceManager.GetString("EditCollaboratorsControl_PostToOptions_InAPlace", resourceCulture);
            }
        }
        
        public static string ExternalUsersWarning {
            get {
                return ResourceManager.GetString("ExternalUsersWarning", resourceCulture);
            }
        }
        
        public static string G_Cancel {
            get {
                return ResourceManager.GetString("G_Cancel", resourceCulture);
            }
        }
        
        public static string G_ChangeContainer {
            get {
                return ResourceManager.GetString("G_ChangeContainer", resourceCulture);
            }
        }
        
        public static string G_Close {
            get {
                return ResourceManager.GetString("G_Close", resourceCulture);
            }
        }
        
        public static string G_DateTime_LessThenAMinute {
            get {
                return ResourceManager.GetString("G_DateTime_LessThenAMinute", resourceCulture);
            }
        }
        
        public static string G_FailedDataFromServer {
            get {
                return ResourceManager.GetString("G_FailedDataFromServer", resourceCulture);
            }
        }
        
        public static string G_Insert {
            get {
                return ResourceManager.GetString("G_Insert", resourceCulture);
            }
        }
        
        public static string G_Loading {
            get {
                return ResourceManager.GetString("G_Loading", resourceCulture);
            }
        }
        
        public static string G_No {
            get {
                return ResourceManager.GetString("G_No", resourceCulture);
            }
        }
        
        public static string G_NoConnectionToServer {
            get {
                return ResourceManager.GetString("G_NoConnectionToServer", resourceCulture);
            }
        }
        
        public static string G_NoResults {
            get {
                return ResourceManager.GetString("G_NoResults", resourceCulture);
            }
        }
        
        public static string G_Ok {
            get {
                return ResourceManager.GetString("G_Ok", resourceCulture);
            }
        }
        
        public static string G_OptionsAndHelp_About_BarButton {
            get {
                return ResourceManager.GetString("G_OptionsAndHelp_About_BarButton", resourceCulture);
            }
        }
        
        public static string G_OptionsAndHelp_Accounts_BarToolTip {
            get {
                return ResourceManager.GetString("G_OptionsAndHelp_Accounts_BarToolTip", resourceCulture);
            }
        }
        
        public static string G_OptionsAndHelp_Help_BarButton {
            get {
                return ResourceManager.GetString("G_OptionsAndHelp_Help_BarButton", resourceCulture);
            }
        }
        
        public static string G_OptionsAndHelp_Options_BarButton {
            get {
                return ResourceManager.GetString("G_OptionsAndHelp_Options_BarButton", resourceCulture);
            }
        }
        
        public static string G_OptionsAndHelp_Options_BarToolTip {
            get {
                return ResourceManager.GetString("G_OptionsAndHelp_Options_BarToolTip", resourceCulture);
            }
        }
        
        public static string G_OptionsAndHelp_Options_DisableNotificationPreview_Label {
            get {
                return ResourceManager.GetString("G_OptionsAndHelp_Options_DisableNotificationPreview_Label", resourceCulture);
            }
        }
        
        public static string G_OptionsAndHelp_Options_Title {
            get {
                return ResourceManager.GetString("G_OptionsAndHelp_Options_Title", resourceCulture);
            }
        }
        
        public static string G_OptionsAndHelp_Update_BarButton {
            get {
                return ResourceManager.GetString("G_OptionsAndHelp_Update_BarButton", resourceCulture);
            }
        }
        
        public static string G_OptionsAndHelp_Update_BarToolTip {
            get {
                return ResourceManager.GetString("G_OptionsAndHelp_Update_BarToolTip", resourceCulture);
            }
        }
        
        public static string G_Post_AtMention_ToolTip {
            get {
                return ResourceManager.GetString("G_Post_AtMention_ToolTip", resourceCulture);
            }
        }
        
        public static string G_RefineSearch {
            get {
                return ResourceManager.GetString("G_RefineSearch", resourceCulture);
            }
        }
        
        public static string G_Remove {
            get {
                return ResourceManager.GetString("G_Remove", resourceCulture);
            }
        }
        
        public static string G_Retry {
            get {
                return ResourceManager.GetString("G_Retry", resourceCulture);
            }
        }
        
        public static string G_Save {
            get {
                return ResourceManager.GetString("G_Save", resourceCulture);
            }
        }
        
        public static string G_TagsTextBoxInfo {
            get {
                return ResourceManager.GetString("G_TagsTextBoxInfo", resourceCulture);
            }
        }
        
        public static string G_UnableToRetrieve {
            get {
                return ResourceManager.GetString("G_UnableToRetrieve", resourceCulture);
            }
        }
        
        public static string G_Yes {
            get {
                return ResourceManager.GetString("G_Yes", resourceCulture);
            }
        }
        
        public static string Item_Visibility_Anyone {
            get {
                return ResourceManager.GetString("Item_Visibility_Anyone", resourceCulture);
            }
        }
        
        public static string Item_Visibility_Between1 {
            get {
                return ResourceManager.GetString("Item_Visibility_Between1", resourceCulture);
            }
        }
        
        public static string Item_Visibility_Between2 {
            get {
                return ResourceManager.GetString("Item_Visibility_Between2", resourceCulture);
            }
        }
        
        public static string Item_Visibility_Between3 {
            get {
                return ResourceManager.GetString("Item_Visibility_Between3", resourceCulture);
            }
        }
        
        public static string Item_Visibility_Between4 {
            get {
                return ResourceManager.GetString("Item_Visibility_Between4", resourceCulture);
            }
        }
        
        public static string Item_Visibility_Between5 {
            get {
                return ResourceManager.GetString("Item_Visibility_Between5", resourceCulture);
            }
        }
        
        public static string Item_Visibility_JustYou {
            get {
                return ResourceManager.GetString("Item_Visibility_JustYou", resourceCulture);
            }
        }
        
        public static string Item_Visibility_Others {
            get {
                return ResourceManager.GetString("Item_Visibility_Others", resourceCulture);
            }
        }
        
        public static string Item_Visibility_Single {
            get {
                return ResourceManager.GetString("Item_Visibility_Single", resourceCulture);
            }
        }
        
        public static string JView_ActionRemoveOutcome_Error {
            get {
                return ResourceManager.GetString("JView_ActionRemoveOutcome_Error", resourceCulture);
            }
        }
        
        public static string JView_ActionSetOutcome_Error {
            get {
                return ResourceManager.GetString("JView_ActionSetOutcome_Error", resourceCulture);
            }
        }
        
        public static string Like {
            get {
                return ResourceManager.GetString("Like", resourceCulture);
            }
        }
        
        public static string Like_Error {
            get {
                return ResourceManager.GetString("Like_Error", resourceCulture);
            }
        }
        
        public static string Liked {
            get {
                return ResourceManager.GetString("Liked", resourceCulture);
            }
        }
        
        public static string LogOut {
            get {
                return ResourceManager.GetString("LogOut", resourceCulture);
            }
        }
        
        public static string MinevioPublishValidationError_FileSizeExceeded {
            get {
                return ResourceManager.GetString("MinevioPublishValidationError_FileSizeExceeded", resourceCulture);
            }
        }
        
        public static string O_JView_ActionDownloadFile {
            get {
                return ResourceManager.GetString("O_JView_ActionDownloadFile", resourceCulture);
            }
        }
        
        public static string O_JView_ActionMarkAnswer_Error {
            get {
                return ResourceManager.GetString("O_JView_ActionMarkAnswer_Error", resourceCulture);
            }
        }
        
        public static string O_JView_ActionMarkCorrectAnswer {
            get {
                return ResourceManager.GetString("O_JView_ActionMarkCorrectAnswer", resourceCulture);
            }
        }
        
        public static string O_JView_ActionMarkHelpfulAnswer {
            get {
                return ResourceManager.GetString("O_JView_ActionMarkHelpfulAnswer", resourceCulture);
            }
        }
        
        public static string O_JView_ActionRefreshJView {
            get {
                return ResourceManager.GetString("O_JView_ActionRefreshJView", resourceCulture);
            }
        }
        
        public static string O_JView_ActionStopFutureNotifications {
            get {
                return ResourceManager.GetString("O_JView_ActionStopFutureNotifications", resourceCulture);
            }
        }
        
        public static string O_JView_ActionStopFutureNotifications_Error {
            get {
                return ResourceManager.GetString("O_JView_ActionStopFutureNotifications_Error", resourceCulture);
            }
        }
        
        public static string O_JView_ActionStopFutureNotifications_Success {
            get {
                return ResourceManager.GetString("O_JView_ActionStopFutureNotifications_Success", resourceCulture);
            }
        }
        
        public static string O_JView_ActionUnmarkCorrectAnswer {
            get {
                return ResourceManager.GetString("O_JView_ActionUnmarkCorrectAnswer", resourceCulture);
            }
        }
        
        public static string O_JView_ActionUnmarkHelpfulAnswer {
            get {
                return ResourceManager.GetString("O_JView_ActionUnmarkHelpfulAnswer", resourceCulture);
            }
        }
        
        public static string O_JView_Actions {
            get {
                return ResourceManager.GetString("O_JView_Actions", resourceCulture);
            }
        }
        
        public static string O_JView_BackToShareItem {
            get {
                return ResourceManager.GetString("O_JView_BackToShareItem", resourceCulture);
            }
        }
        
        public static string O_JView_Comment_InResponseTo_Label {
            get {
                return ResourceManager.GetString("O_JView_Comment_InResponseTo_Label", resourceCulture);
            }
        }
        
        public static string O_JView_Comment_Reply_Button {
            get {
                return ResourceManager.GetString("O_JView_Comment_Reply_Button", resourceCulture);
            }
        }
        
        public static string O_JView_CommentsCount {
            get {
                return ResourceManager.GetString("O_JView_CommentsCount", resourceCulture);
            }
        }
        
        public static string O_JView_ContainerTemplate_Label {
            get {
                return ResourceManager.GetString("O_JView_ContainerTemplate_Label", resourceCulture);
            }
        }
        
        public static string O_JView_ConversationBetween1 {
            get {
                return ResourceManager.GetString("O_JView_ConversationBetween1", resourceCulture);
            }
        }
        
        public static string O_JView_ConversationBetween2 {
            get {
                return ResourceManager.GetString("O_JView_ConversationBetween2", resourceCulture);
            }
        }
        
        public static string O_JView_ConversationBetween3 {
            get {
                return ResourceManager.GetString("O_JView_ConversationBetween3", resourceCulture);
            }
        }
        
        public static string O_JView_ConversationBetween4 {
            get {
                return ResourceManager.GetString("O_JView_ConversationBetween4", resourceCulture);
            }
        }
        
        public static string O_JView_ConversationBetween5 {
            get {
                return ResourceManager.GetString("O_JView_ConversationBetween5", resourceCulture);
            }
        }
        
        public static string O_JView_ConversationSingle {
            get {
                return ResourceManager.GetString("O_JView_ConversationSingle", resourceCulture);
            }
        }
        
        public static string O_JView_CorrectAnswerBy {
            get {
                return ResourceManager.GetString("O_JView_CorrectAnswerBy", resourceCulture);
            }
        }
        
        public static string O_JView_CreatedBy_Label {
            get {
                return ResourceManager.GetString("O_JView_CreatedBy_Label", resourceCulture);
            }
        }
        
        public static string O_JView_HelpfulAnswerBy {
            get {
                return ResourceManager.GetString("O_JView_HelpfulAnswerBy", resourceCulture);
            }
        }
        
        public static string O_JView_OnBehalfOf_Label {
            get {
                return ResourceManager.GetString("O_JView_OnBehalfOf_Label", resourceCulture);
            }
        }
        
        public static string O_JView_Reply_Button {
            get {
                return ResourceManager.GetString("O_JView_Reply_Button", resourceCulture);
            }
        }
        
        public static string O_JView_Share_Label {
            get {
                return ResourceManager.GetString("O_JView_Share_Label", resourceCulture);
            }
        }
        
        public static string O_JView_SingleComment {
            get {
                return ResourceManager.GetString("O_JView_SingleComment", resourceCulture);
            }
        }
        
        public static string O_JView_ViewAsEmail_Button {
            get {
                return ResourceManager.GetString("O_JView_ViewAsEmail_Button", resourceCulture);
            }
        }
        
        public static string O_JView_ViewCount {
            get {
                return ResourceManager.GetString("O_JView_ViewCount", resourceCulture);
            }
        }
        
        public static string O_JView_ViewSharedItem {
            get {
                return ResourceManager.GetString("O_JView_ViewSharedItem", resourceCulture);
            }
        }
        
        public static string Outcomes_Decision {
            get {
                return ResourceManager.GetString("Outcomes_Decision", resourceCulture);
            }
        }
        
        public static string Outcomes_Final {
            get {
                return ResourceManager.GetString("Outcomes_Final", resourceCulture);
            }
        }
        
        public static string Outcomes_Helpful {
            get {
                return ResourceManager.GetString("Outcomes_Helpful", resourceCulture);
            }
        }
        
        public static string Outcomes_Official {
            get {
                return ResourceManager.GetString("Outcomes_Official", resourceCulture);
            }
        }
        
        public static string Outcomes_Outdated {
            get {
                return ResourceManager.GetString("Outcomes_Outdated", resourceCulture);
            }
        }
        
        public static string Outcomes_Resolved {
            get {
                return ResourceManager.GetString("Outcomes_Resolved", resourceCulture);
            }
        }
        
        public static string Outcomes_Success {
            get {
                return ResourceManager.GetString("Outcomes_Success", resourceCulture);
            }
        }
        
        public static string ProviderSelectControl_MessageText {
            get {
                return ResourceManager.GetString("ProviderSelectControl_MessageText", resourceCulture);
            }
        }
        
        public static string PublishCommon_UnknownErrorPleaseReportIssue {
            get {
                return ResourceManager.GetString("PublishCommon_UnknownErrorPleaseReportIssue", resourceCulture);
            }
        }
        
        public static string PublishForm_DocumentCategoriesLabel {
            get {
                return ResourceManager.GetString("PublishForm_DocumentCategoriesLabel", resourceCulture);
            }
        }
        
        public static string PublishForm_DocumentTagsLabel {
            get {
                return ResourceManager.GetString("PublishForm_DocumentTagsLabel", resourceCulture);
            }
        }
        
        public static string PublishForm_ValidationWaitForm {
            get {
                return ResourceManager.GetString("PublishForm_ValidationWaitForm", resourceCulture);
            }
        }
        
        public static string ReplyForm_Cancel_AreYouSureMessage {
            get {
                return ResourceManager.GetString("ReplyForm_Cancel_AreYouSureMessage", resourceCulture);
            }
        }
        
        public static string Report_CollectingData {
            get {
                return ResourceManager.GetString("Report_CollectingData", resourceCulture);
            }
        }
        
        public static string Report_DescribeIssueText {
            get {
                return ResourceManager.GetString("Report_DescribeIssueText", resourceCulture);
            }
        }
        
        public static string Streams_InboxStream {
            get {
                return ResourceManager.GetString("Streams_InboxStream", resourceCulture);
            }
        }
        
        public static string SwitchAccountsQuestion {
            get {
                return ResourceManager.GetString("SwitchAccountsQuestion", resourceCulture);
            }
        }
    }
}
