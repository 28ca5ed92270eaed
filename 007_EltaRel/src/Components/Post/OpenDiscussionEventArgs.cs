/*
 * Immutable event argument carrying the kind of discussion to open, its subject and an optional
 * dictionary of extra post properties. All values are fixed in the constructor and only read
 * afterwards.
 */
using System.Collections.Generic;
using SolvaTra.Common.Context;
using SolvaTra.Outlook.Common.Entities;

namespace EltaRel.Components.Post
{
    /// <summary>
    /// Holds information to describe which discussion to open and what are its extra params.
    /// </summary>
    internal sealed class OpenDiscussionEventArgs : SolvaTraContextEventArgs
    {
        private readonly DiscussionType _discussionType;
        private readonly string _subject;
        private readonly Dictionary<PostPropertyNames, string> _extraParams;

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenDiscussionEventArgs" /> class.
        /// </summary>
        /// <param name="discussionType">Type of the discussion.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="extraParams">The extra params.</param>
        public OpenDiscussionEventArgs(DiscussionType discussionType, string subject, Dictionary<PostPropertyNames, string> extraParams = null)
        {
            _discussionType = discussionType;
            _subject = subject;
            // Stored as given, not copied: it is null when the caller omits it, and later changes
            // to the caller's dictionary show through ExtraParams.
            _extraParams = extraParams;
        }

        /// <summary>
        /// Gets the type of the discussion.
        /// </summary>
        /// <value>The type of the discussion.</value>
        public DiscussionType DiscussionType
        {
            get { return _discussionType; }
        }

        /// <summary>
        /// Gets the subject.
        /// </summary>
        /// <value>The subject.</value>
        public string Subject
        {
            get { return _subject; }
        }

        /// <summary>
        /// Gets the extra params.
        /// </summary>
        /// <value>The extra params.</value>
        public Dictionary<PostPropertyNames, string> ExtraParams
        {
            get { return _extraParams; }
        }

        /// <summary>
        /// Gets the args string.
        /// </summary>
        /// <returns></returns>
        protected override string GetArgsString()
        {
            // Extra params are left out of the text; a subject of Budget yields "DiscussionType:
            // <type>, Subject: Budget".
            return string.Format("DiscussionType: {0}, Subject: {1}", _discussionType, _subject);
        }
    }
}
