/*
 * Builds the server-side properties for a discussion from an `RDOPostItem` and hides a fixed set
 * of inspector command bar controls. `GetPropertiesForPostDiscussion` reads the post's user
 * properties and picks a reply, converted-mail or plain create property object. For a converted
 * mail it first loads cached attachments through `GetConvertedAttachments` and splits the stored
 * mail body. It then calls `GetAttachments`, which saves the post's own attachments to temp files
 * and rewrites `cid:` image references in the HTML body to file names. Contacts travel through
 * user properties as XML, and categories and recipients as `^`/`;` delimited strings, with helpers
 * here for both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Office.Common.Interop;
using SolvaTra.Common;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;
using System.Xml.Linq;

namespace EltaRel.Components.Post
{
    /// <summary>
    /// Stateless helpers; the only shared member is the logger.
    /// </summary>
    internal static class PostUtils
    {
        #region Fields

        /// <summary>
        /// The logger is named after the declaring type, found through reflection at type
        /// initialisation.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Hides each listed control id on the inspector's command bars through
        /// `OutlookHelper.HideControl`. A null inspector is a no-op.
        /// </summary>
        public static void Hide2003PostButtons(IInspector inspector)
        {
            if (inspector == null)
                return;

            // Any exception is logged as a warning and swallowed, so ids after a failing call are
            // not processed.
            try
            {
                // The `using` block scopes the `CommandBars` COM object to the releaser, which is
                // disposed even when a `HideControl` call throws.
                using (var releaser = ComReleaser.Create(inspector.CommandBars))
                {
                    OutlookHelper.HideControl(releaser.ComObject, 2575);
                    OutlookHelper.HideControl(releaser.ComObject, 1074);
                    OutlookHelper.HideControl(releaser.ComObject, 1075);
                    OutlookHelper.HideControl(releaser.ComObject, 2988);
                    OutlookHelper.HideControl(releaser.ComObject, 1679);
                    OutlookHelper.HideControl(releaser.ComObject, 1676);
                    OutlookHelper.HideControl(releaser.ComObject, 30131);
                    OutlookHelper.HideControl(releaser.ComObject, 5563);
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to hide 2003 post buttons. Ignore.", ex);
            }
        }

        /// <summary>
        /// gets item's attachments.
        /// </summary>
        /// <param name="postItem"></param>
        /// <param name="body">will create copy of the html body, and will use cid atttachment instead of attachment name</param>
        /// <returns></returns>
        public static List<SolvaTraAttachment> GetAttachments(RDOPostItem postItem, ref string body)
        {
            // Builds one `SolvaTraAttachment` per kept attachment, each backed by a temp file, and
            // returns the rewritten body through the `ref` parameter.
            List<SolvaTraAttachment> attachmentsList = new List<SolvaTraAttachment>();
            // Replacements build up on a local copy that is written back at the end. This happens
            // even after an exception, so a failure keeps the replacements and attachments
            // gathered up to that point.
            string updatedBody = body;
            try
            {
                using (var ca = ComReleaser.Create(postItem.Attachments))
                {
                    // Without an attachments collection the list stays empty and the body is
                    // returned unchanged.
                    if (ca.HasComObject)
                    {
                        int count = ca.ComObject.Count;
                        // The COM collection is indexed from 1 to `Count` inclusive.
                        for (int i = 1; i <= count; i++)
                        {
                            using (var attachmentReleaser = ComReleaser.Create(ca.ComObject[i]))
                            {
                                string contentID = attachmentReleaser.ComObject.ContentID;
                                string attachmentName = attachmentReleaser.ComObject.FileName;
                                string attachmentMimeTag = attachmentReleaser.ComObject.MimeTag;
                                var perceivedType = CommonUtils.GetPerceivedType(attachmentName);
                                long attachmentSize = attachmentReleaser.ComObject.FileSize;

                                // With no MIME tag on the attachment, the type is looked up from
                                // the file name.
                                if (attachmentMimeTag.IsNullOrEmpty())
                                {
                                    attachmentMimeTag = CommonUtils.GetContentType(attachmentName);
                                    _log.InfoFormat("Didn't find mimetype in attachment {1}. Content type from registry {0}", attachmentMimeTag, attachmentName);
                                }
                                else
                                    _log.InfoFormat("Got mime tag {0} for attachment {1}", attachmentMimeTag, attachmentName);

                                // `num` keeps the collection index, so skipped embedded
                                // attachments leave gaps. For example, if item 2 is skipped, the
                                // list holds numbers 1 and 3.
                                int num = i;
                                // A non-null content ID marks the attachment as embedded. Its
                                // exact reference `src="cid:abc"` becomes `src="logo.png"` for
                                // content ID `abc` and file name `logo.png`; only this
                                // double-quoted form is matched.
                                if (contentID != null)
                                {
                                    var tmpBody = updatedBody.Replace(string.Format("src=\"cid:{0}\"", contentID), string.Format("src=\"{0}\"", attachmentName));
                                    // If the replacement changed nothing, the body does not
                                    // reference this attachment. It is then neither saved nor
                                    // returned.
                                    if (tmpBody == updatedBody)
                                    {
                                        _log.InfoFormat("Skipping embedded attachment {0} because it is not in use.", attachmentName);
                                        continue;
                                    }
                                    else
                                        updatedBody = tmpBody;
                                    // Embedded attachments whose MIME tag is empty or contains
                                    // "unknown" in any case are labelled `image/jpg`.
                                    if (attachmentMimeTag.IsNullOrEmpty() || attachmentMimeTag.ToLower().Contains("unknown"))
                                        attachmentMimeTag = "image/jpg";
                                }
                                // Each kept attachment gets its own random temp path, and the
                                // returned object points at that file.
                                var tmpFilePath = TempFileHandler.GetRandom(false);
                                attachmentReleaser.ComObject.SaveAsFile(tmpFilePath.FilePath);
                                var solvaTraAttachment = new SolvaTraAttachment(attachmentName, tmpFilePath.FilePath, num, attachmentMimeTag, perceivedType,
                                                                                contentID, attachmentSize);
                                attachmentsList.Add(solvaTraAttachment);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error ends the loop. Attachments already collected are still returned.
                _log.Error("Error", ex);
            }
            body = updatedBody;
            return attachmentsList;
        }

        public static List<SolvaTraAttachment> GetConvertedAttachments(string convertedMailGuid)
        {
            // Loads the attachments cached for a converted mail from the folder named by the GUID
            // under `PostComponent.AttachmentsCacheFolderPath`. A missing folder or `Data.txt`
            // gives an empty list.
            var attachments = new List<SolvaTraAttachment>();
            var mailDir = Path.Combine(PostComponent.AttachmentsCacheFolderPath, convertedMailGuid);
            if (!Directory.Exists(mailDir))
                return attachments;
            var dataFile = Path.Combine(mailDir, "Data.txt");
            if (!File.Exists(dataFile))
                return attachments;
            var fileData = File.ReadAllText(dataFile);
            using (var data = new StringReader(fileData))
            {
                int i = 0;
                string line;
                // Each line of `Data.txt` describes one attachment as `flag^mime^name`, and the
                // n-th line pairs with file `n.bin`. For example, a second line
                // `1^image/png^logo.png` yields an embedded `image/png` attachment named
                // `logo.png` read from `2.bin`.
                while ((line = data.ReadLine()) != null)
                {
                    i++;
                    int pos = line.IndexOf('^');
                    // Only the flag `1` marks an attachment as embedded; any other text before the
                    // first caret means a regular attachment.
                    bool isEmbedded = line.Substring(0, pos) == "1";
                    pos++;
                    var pos2 = line.IndexOf('^', pos);
                    var mimeType = line.Substring(pos, pos2 - pos);
                    // Everything after the second caret is the name, so the name may itself
                    // contain carets.
                    var originalName = line.Substring(pos2 + 1);
                    var attachmentFilePath = Path.Combine(mailDir, i + ".bin");
                    // A missing `.bin` file makes `FileInfo.Length` throw out of this method.
                    long fileSize = new FileInfo(attachmentFilePath).Length;
                    var perceivedType = CommonUtils.GetPerceivedType(originalName);
                    // For embedded entries the original name doubles as the content ID, matching
                    // how `GetAttachments` rewrites `cid:` sources to file names.
                    attachments.Add(new SolvaTraAttachment(originalName, attachmentFilePath, i,
                                                           mimeType, perceivedType, isEmbedded ? originalName : null, fileSize));
                }
            }
            return attachments;
        }

        /// <summary>
        /// Builds the server-side properties from the user properties stored on the post. A Reply
        /// gets ReplyItemProperties. A converted mail gets ConvertedDiscussionProperties, which also
        /// carries create settings, while anything else is a plain create. Every non-reply path
        /// sets question, visibility, place or private recipient data.
        /// </summary>
        public static BaseItemProperties GetPropertiesForPostDiscussion(RDOPostItem item, HtmlParserHandler htmlParser)
        {
            // The discussion type is stored as text and compared against enum names.
            var mailType = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.DiscussionType.ToString());
            BaseItemProperties itemProperties;

            // The service provider id is copied onto whichever property type is created below.
            string serviceProviderId = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.ServiceProviderId.ToString());
            // A reply takes only the ids of the item being answered and its root. Question,
            // visibility and tag settings are not read for it.
            if(mailType == DiscussionType.ReplyFromPreview.ToString())
            {
                itemProperties = new ReplyItemProperties();
                itemProperties.ServiceProviderId = serviceProviderId;
                ((ReplyItemProperties)itemProperties).BrowseId = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.ReplyBrowseId.ToString());
                ((ReplyItemProperties)itemProperties).ItemId = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.ReplyItemId.ToString());
                ((ReplyItemProperties)itemProperties).ItemType = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.ReplyItemType.ToString());
                ((ReplyItemProperties)itemProperties).RootItemId = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.RootItemId.ToString());
                ((ReplyItemProperties)itemProperties).RootItemType = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.RootItemType.ToString());
            }
            else
            {
                if (mailType == DiscussionType.ConvertEmail.ToString())
                {
                    itemProperties = new ConvertedDiscussionProperties();
                    itemProperties.ServiceProviderId = serviceProviderId;
                    var itemPropsCD = ((ConvertedDiscussionProperties)itemProperties);
                    var messageId = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.MessageId.ToString());
                    // Without a stored message id, a new GUID is used so the converted discussion
                    // still carries one.
                    if (messageId == null)
                        messageId = Guid.NewGuid().ToString();
                    itemPropsCD.MessageId = messageId;
                    // The sender and recipients are XML written by `ToXml` and `MultiToXml`. A
                    // parse failure yields a null sender or an empty recipient array.
                    var sender = FromXml(MapiHelper.GetUserPropertyValue(item, PostPropertyNames.Sender.ToString()));
                    ((ConvertedDiscussionProperties)itemProperties).Recipients = MultiFromXml(MapiHelper.GetUserPropertyValue(item, PostPropertyNames.Recipients.ToString()));
                    ((ConvertedDiscussionProperties)itemProperties).NotifyRecipients = CommonUtils.SafeParseBool(MapiHelper.GetUserPropertyValue(item, PostPropertyNames.NotifyRecipients.ToString()), false);
                    var mailBody = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.ConvertedMailBody.ToString());
                    var convertedMailGuid = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.ConvertedMailGuid.ToString());
                    ((ConvertedDiscussionProperties)itemProperties).ConvertedMailGuid = convertedMailGuid;
                    // Tags are `;`-separated with empty entries dropped, so `a;;b` gives `a` and
                    // `b`.
                    var tags = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.Tags.ToString());
                    ((CreateItemProperties)itemProperties).Tags = tags.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!string.IsNullOrEmpty(mailBody)) //If mail body exists, create the attachments and sub-discussions from the mail
                    {
                        // Cached attachments become the discussion's attachments. Whether there
                        // are any is passed to `SplitMail`.
                        itemProperties.Attachments = GetConvertedAttachments(convertedMailGuid).ToArray();
                        IMinevioServiceProvider serviceProvider = null;
                        try
                        {//For internal accounts try to get the coresponding MinevioService for the account that posted the mail. This is required for resolution of unresolved names to inernal users.
                            serviceProvider = OutlookContext.Context.ProvidersManager.GetProviderById(itemProperties.ServiceProviderId);
                        }  catch (Exception e)
                        {
                            // When the provider lookup fails, the failure is logged at debug level
                            // and `SplitMail` is still called with a null provider.
                            _log.DebugFormat("Can't get a provider for id [{0}],  the resolution of internal discussion can't be done and unresolved names will be considered as Guests in the converted discussion [{1}]",itemProperties.ServiceProviderId, e.Message); 
                        }
                        var itemPropsJD = ((ConvertedDiscussionProperties)itemProperties);
                        // The split result is copied into the converted properties by
                        // `PopulatedSplittedEmail`.
                        var splittedMail = htmlParser.SplitMail(mailBody, itemProperties.Attachments.Any(), sender, itemPropsJD.Recipients, serviceProvider);
                        itemPropsJD.PopulatedSplittedEmail(splittedMail);
                    }
                }
                else
                {
                    itemProperties = new CreateItemProperties();
                    itemProperties.ServiceProviderId = serviceProviderId;
                    var tags = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.Tags.ToString());
                    ((CreateItemProperties)itemProperties).Tags = tags.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                }

                ((CreateItemProperties)itemProperties).MarkAsQuestion = CommonUtils.SafeParseBool(MapiHelper.GetUserPropertyValue(item, PostPropertyNames.MarkAsQuestion.ToString()), false);
                // The visibility property is parsed as an integer and cast to
                // `DiscussionVisibilityTypes`. A missing or non-numeric value throws `int.Parse`'s
                // exception.
                var visibilityTypeVal = int.Parse(MapiHelper.GetUserPropertyValue(item, PostPropertyNames.DiscussionVisibilityType.ToString()));
                ((CreateItemProperties)itemProperties).VisibilityType = (DiscussionVisibilityTypes)visibilityTypeVal;
                if (visibilityTypeVal == (int)DiscussionVisibilityTypes.Place)
                {
                    //Got to get the container ID from the folder id property
                    var contianerMapiString = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.FolderId.ToString()); //The folder id mapi String in the form "x^y^z" where x^y can be  the folder Identifier and z is the container Identifier
                    // The order in which parts go to MinevioObjectId is 1, 0, 2 of "x^y^z". For
                    // example, "5^100^7" gives (100, 5, 7).
                    var tmpArray = contianerMapiString.Split('^');
                    MinevioObjectId contianerId = new MinevioObjectId(Convert.ToInt64(tmpArray[1]), Convert.ToInt32(tmpArray[0]), Convert.ToInt64(tmpArray[2]));
                    ((CreateItemProperties)itemProperties).FolderId = contianerId;
                    // Place categories are stored as `id^name` pairs separated by `;`.
                    var catProp = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.PlaceCategories.ToString());
                    ((CreateItemProperties)itemProperties).Categories = ExtractCategoriesFromString(catProp).ToArray();
                }
                else if (visibilityTypeVal == (int)DiscussionVisibilityTypes.Private)
                {
                    // Private recipients are `;`-separated entries, and only the part before the
                    // first `^` is used, as a person id. For example, `42^x;7^y` gives person ids
                    // 42 and 7.
                    var recipientsProp = MapiHelper.GetUserPropertyValue(item, PostPropertyNames.PrivateRecipients.ToString());
                    ((CreateItemProperties)itemProperties).RecipientIds = (from s in recipientsProp.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                                                                           select new MinevioObjectId(Convert.ToInt64(s.Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries)[0]), MinevioObjectTypes.PERSON)).ToArray();
                }
            }
            // Subject and body are set for every discussion type, replies included.
            itemProperties.Subject = item.Subject;
            var body = item.HTMLBody;
            // `GetAttachments` rewrites the `cid:` references in this local body copy. The
            // rewritten copy, not `item.HTMLBody`, is what gets stored.
            var attachments = GetAttachments(item, ref body);
            // Outside the converted-mail case, the post's own attachments are the discussion attachments.
            // For a converted mail they belong to the comment, because the cached ones were already assigned
            // above.
            if (mailType != DiscussionType.ConvertEmail.ToString())
                itemProperties.Attachments = attachments.ToArray();
            else
                ((ConvertedDiscussionProperties)itemProperties).CommentAttachments = attachments.ToArray();
            itemProperties.HtmlBody = body;

            return itemProperties;
        }

        #region Extracting contacts from XML format

        #region Public Methods

        public static string MultiToXml(IEnumerable<Contact> contacts)
        {
            // Produces a `Contacts` root with one `Contact` child per contact. A null sequence
            // gives an empty root element.
            XElement root = new XElement("Contacts");
            if (contacts != null)
            {
                foreach (var c in contacts)
                {
                    root.Add(ToXmlElement(c));
                }
            }
            return root.ToString();
        }

        public static string ToXml(Contact contact)
        {
            // A null contact yields null instead of XML.
            if (contact != null)
                return ToXmlElement(contact).ToString();
            return null;
        }

        #endregion

        #region Private Methods

        private static XElement ToXmlElement(Contact contact)
        {
            // Null e-mail or display name values are written as empty attributes, so both
            // attributes are always present.
            return new XElement("Contact",
                                new XAttribute("Email", contact.Email ?? string.Empty),
                                new XAttribute("DisplayName", contact.DisplayName ?? string.Empty));
        }

        private static Contact[] MultiFromXml(string xml)
        {
            // Any parse failure, including null or malformed input, is logged and gives an empty
            // array. Only direct `Contact` children of the root are read.
            try
            {
                var root = XElement.Parse(xml);
                var contactElements = root.Elements("Contact");
                var contacts = from s in contactElements
                               select FromXmlElement(s);
                return contacts.ToArray();
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to parse xml", ex);
            }
            return new Contact[0];
        }

        private static Contact FromXml(string xml)
        {
            try
            {
                // The parsed root element itself is the contact, which matches the single-element
                // output of `ToXml`.
                var root = XElement.Parse(xml);
                return FromXmlElement(root);
            }
            catch (Exception ex)
            {
                // A parse failure is logged and gives null.
                _log.Warn("Failed to parse xml", ex);
            }
            return null;
        }

        private static Contact FromXmlElement(XElement element)
        {
            // Reads back the two attributes that `ToXmlElement` writes.
            return new Contact(element.GetAttributeValueOrNull("Email"), element.GetAttributeValueOrNull("DisplayName"));
        }

        #endregion

        #endregion

        #region Get Categories from string
        /// <summary>
        /// Parses `id^name` pairs separated by `;`, so `3^News;7^Sales` yields categories 3 "News"
        /// and 7 "Sales". The iterator is lazy; parsing runs only on enumeration, as in the
        /// `ToArray` call above.
        /// </summary>
        public static IEnumerable<MinevioCategory> ExtractCategoriesFromString(string str)
        {
            foreach (var cat_str in str.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Empty parts are removed before indexing, so `^` runs are collapsed. An entry
                // still needs both an id and a name.
                var tmpArray = cat_str.Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                yield return new MinevioCategory { Id = Convert.ToInt64(tmpArray[0]), Name = tmpArray[1] };
            }
        }
        #endregion 

        #endregion

        #endregion
    }
}
