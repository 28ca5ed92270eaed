/*
 * Settable property bag filled from a server's description of itself. The rest of the program
 * reads it for limits, addresses and feature switches.
 */
using System;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// What a service provider's server tells about itself: versions, limits and addresses.
    /// </summary>
    public class SbsServerInfo
    {
        public string InstanceName { get; set; }

        public string BaseUrl { get; set; }

        /// <summary>
        /// Version values compare by component, so 3.10 is greater than 3.2, unlike a string
        /// comparison.
        /// </summary>
        public Version ServiceVersion { get; set; }

        public Version CoreApiVersion { get; set; }

        public Version ExtendedApisVersion { get; set; }

        public string ExtendedApisPath { get; set; }

        /// <summary>
        /// A count limit held as an int, while MaxFileSize is a long so it can exceed the int
        /// range.
        /// </summary>
        public int PostAttachmentLimit { get; set; }

        public long MaxFileSize { get; set; }

        public bool CanInsertImageInComment { get; set; }

        public string ReportIssueMailAddress { get; set; }

        public bool DisableCCInReportIssue { get; set; }

        public bool QuestionByDefault { get; set; }

        public bool DisableUserContainerDiscussions { get; set; }

        public string NotificationEmailPrefix { get; set; }

        public string EmailServerAddress { get; set; }

        public string HelpUrl { get; set; }

        public string LoginType { get; set; }

        public bool ForceSecure { get; set; }

        public bool DisableSsoKeepAlive { get; set; }

        public string BrandingData { get; set; }
    }
}
