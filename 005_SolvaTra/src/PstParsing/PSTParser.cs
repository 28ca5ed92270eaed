using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Outlook.Components.Indexing.Entities;
using System.Reflection;
using SolvaTra.Common.Logging;

using SolvaTra.Common.Utilities;
using System.Text.RegularExpressions;
using SolvaTra.Common.Objects;
using PstItems;
using IndexingCollections;
using IndexingResults;
using IndexingHelpers;

namespace PstParsing
{
    internal sealed class PstParser
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<string, Dictionary<string, HashSet<string>>> _pstParsedContactsProfile =
            new Dictionary<string, Dictionary<string, HashSet<string>>>();

        public ParsedIndexingData BuildIndexData(string profileName, 
                                    ICollection<PstItemData> indexingDataItems)
        {
            IndexingDataCollection profileCollection = new IndexingDataCollection(profileName, IndexItemType.Mail, false);
            IndexingDataCollection attachmentCollection = new IndexingDataCollection(profileName, IndexItemType.Attachment, false);
            IndexingDataCollection appointmentCollection = new IndexingDataCollection(profileName, IndexItemType.Appointment, false);
            IndexingDataCollection contactCollection = new IndexingDataCollection(profileName, IndexItemType.Contact, false);
            if (!_pstParsedContactsProfile.ContainsKey(profileName))
            {
                _pstParsedContactsProfile[profileName] = new Dictionary<string, HashSet<string>>();
            }
            Dictionary<string, HashSet<string>> pstParsedContact = _pstParsedContactsProfile[profileName];
            foreach (PstItemData indexingDataPart in indexingDataItems)
            {
                try
                {
                    ParseProfileMailData(indexingDataPart, profileCollection);
                    ParseMailAttachmentData(indexingDataPart, attachmentCollection);
                    ParseAppointmentData(indexingDataPart, appointmentCollection);
                    ParseSenderAndAttendeeAsContact(indexingDataPart, contactCollection, pstParsedContact);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormatEx("Error while parsing ItemId {0}",ex, indexingDataPart.GetItemId());
                }
            }
            return new ParsedIndexingData(profileCollection,
                                            attachmentCollection,
                                            appointmentCollection,
                                            contactCollection);
        }

        private static void ParseProfileMailData(PstItemData indexingDataPart, IndexingDataCollection profileCollection)
        {
            if (indexingDataPart.GetMessageClass().StartsWith("IPM.Note", StringComparison.InvariantCultureIgnoreCase))
            {
                IndexingData indexingData = new IndexingData()
                {
                    Body = indexingDataPart.GetBody(),
                    From = indexingDataPart.GetSender() == null ? string.Empty : string.Format("{0} <{1}>", indexingDataPart.GetSender().DisplayName, indexingDataPart.GetSender().Email),
                    Subject = indexingDataPart.GetSubject(),
                    Attachments = CommonUtils.JoinStrings(indexingDataPart.GetAttachmentNames(), ";"),
                    To = indexingDataPart.GetRecipients()
                };

                IndexingMetadata indexingMetadata = new IndexingMetadata()
                {
                    ItemId = indexingDataPart.GetItemId(),
                    LastModified = indexingDataPart.GetLastModified(),
                    ConversationId = PstHelpers.GetConversationId(indexingDataPart.GetConversationIndex()),
                    ConversationIndex = indexingDataPart.GetConversationIndex(),
                    Type = IndexItemType.Mail,
                    DisplayTime = indexingDataPart.GetDisplayTime()
                };
                profileCollection.GetItems().Add(indexingData, indexingMetadata);
            }
        }

        private static void ParseMailAttachmentData(PstItemData indexingDataPart, IndexingDataCollection attCollection)
        {
            if (indexingDataPart.GetAttachmentNames() != null)
            {
                if (indexingDataPart.GetMessageClass().StartsWith("IPM.Note", StringComparison.InvariantCultureIgnoreCase)
                    || indexingDataPart.GetMessageClass().StartsWith("IPM.Post", StringComparison.InvariantCultureIgnoreCase))
                {
                    for (int counter = 0; counter < indexingDataPart.GetAttachmentNames().Count; counter++)
                    {
                        string attachmentName = indexingDataPart.GetAttachmentNames()[counter];
                        if (attachmentName.IsNullOrEmpty())
                        {
                            continue;
                        }

                        IndexingData indexingData = new IndexingData()
                        {
                            From = indexingDataPart.GetSender() == null ? string.Empty : string.Format("{0} <{1}>", indexingDataPart.GetSender().DisplayName, indexingDataPart.GetSender().Email),
                            To = indexingDataPart.GetRecipients(),
                            Subject = attachmentName
                        };

                        IndexingMetadata indexingMetadata = new IndexingMetadata()
                        {
                            ItemId = indexingDataPart.GetItemId(),
                            SeconderyItemId = counter.ToString(),
                            LastModified = indexingDataPart.GetLastModified(),
                            Title = attachmentName,
                            Type = IndexItemType.Attachment,
                            DisplayTime = indexingDataPart.GetDisplayTime()
                        };
                        attCollection.GetItems().Add(indexingData, indexingMetadata);
                    }
                }
            }
        }

        private static void ParseSenderAndAttendeeAsContact(PstItemData indexingDataPart, 
                                        IndexingDataCollection profileContactCollection, 
                                        Dictionary<string, HashSet<string>> pstParsedContact)
        {
            if (indexingDataPart.GetSender() != null && !string.IsNullOrEmpty(indexingDataPart.GetSender().Email))
            {
                ParseAndAddContact(indexingDataPart.GetSender().DisplayName, 
                                    indexingDataPart.GetSender().Email, 
                                    profileContactCollection, 
                                    pstParsedContact);
            }

            if (indexingDataPart.GetAttendees() != null)
            {
                foreach (Contact contact in indexingDataPart.GetAttendees())
                {
                    if (!string.IsNullOrEmpty(contact.DisplayName))
                    {
                        ParseAndAddContact(contact.DisplayName, 
                                            contact.Email, 
                                            profileContactCollection, 
                                            pstParsedContact);
                    }
                }
            }
        }
        

        private static void ParseAppointmentData(PstItemData indexingDataPart, IndexingDataCollection appointmentCollection)
        {
            if (indexingDataPart.GetMessageClass() == "IPM.Appointment")
            {
                IndexingData indexingData = new IndexingData()
                {
                    Body = indexingDataPart.GetBody(),
                    Subject = indexingDataPart.GetSubject(),
                    From = indexingDataPart.GetSender() == null ? string.Empty : string.Format("{0} <{1}>", indexingDataPart.GetSender().DisplayName, indexingDataPart.GetSender().Email),
                    Attachments = CommonUtils.JoinStrings(indexingDataPart.GetAttachmentNames(), ";"),
                    To = indexingDataPart.GetRecipients()
                };

                IndexingMetadata indexingMetadata = new IndexingMetadata()
                {
                    ItemId = indexingDataPart.GetItemId(),
                    LastModified = indexingDataPart.GetLastModified(),
                    CustomData = indexingDataPart.GetSender() == null ? string.Empty : indexingDataPart.GetSender().DisplayName,
                    ConversationId = PstHelpers.GetConversationId(indexingDataPart.GetConversationIndex()),
                    ConversationIndex = indexingDataPart.GetConversationIndex(),
                    Type = IndexItemType.Appointment,
                    DisplayTime = indexingDataPart.GetDisplayTime()
                };
                appointmentCollection.GetItems().Add(indexingData, indexingMetadata);
            }
        }

        private static void ParseAndAddContact(string displayName, 
                                    string emailAddress, 
                                    IndexingDataCollection profileContactCollection,
                                    Dictionary<string, HashSet<string>> pstParsedContact)
        {
            try
            {
                if (!emailAddress.IsNullOrEmpty())
                {
                    if (pstParsedContact.ContainsKey(emailAddress))
                    {
                        if (displayName == null)
                        {
                            return;
                        }
                        if (pstParsedContact[emailAddress].Contains(displayName))
                        {
                            return;
                        }

                        pstParsedContact[emailAddress].Add(displayName);
                    }
                    else
                    {
                        pstParsedContact[emailAddress] = new HashSet<string>();
                        if (displayName != null)
                        {
                            pstParsedContact[emailAddress].Add(displayName);
                        }
                    }

                    NormalizeDisplayName(ref displayName, ref emailAddress);

                    string indexedName = string.Format("{0} <{1}>", displayName, emailAddress);

                    IndexingData indexingData = new IndexingData()
                    {
                        From = indexedName
                    };

                    IndexingMetadata indexingMetadata = new IndexingMetadata()
                    {
                        ItemId = emailAddress,
                        SeconderyItemId = displayName,
                        LastModified = DateTime.UtcNow,
                        Type = IndexItemType.Contact,
                        IsReady = true,
                        DisplayTime = DateTime.UtcNow
                    };

                    profileContactCollection.GetItems().Add(indexingData, indexingMetadata);
                }
                else
                {
                    Log.WarnFormat("Attendee {0} doesn't have email address", displayName);
                }
            }
            catch(Exception ex)
            {
                Log.ErrorFormatEx("Error while Processing Adding displayName {0} SMTP address {1}", ex, displayName, emailAddress);
            }
        }


        private static void NormalizeDisplayName(ref string displayName, ref string emailAddress)
        {
            //If display name is not found use sender address as display name, as we want to index its display name as well.
            if (displayName.IsNullOrEmpty())
            {
                displayName = emailAddress;
                return;
            }
            //For Example PST contains RECIPIENT_TYPE:SMTP 
            if (displayName.Contains("RECIPIENT_TYPE"))
            {
                displayName = emailAddress;
                return;
            }
            //Example: displayName = 'admin admin (admin@mail.example)' and emailAddress = admin@mail.example
            if (displayName.IndexOf(emailAddress, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                displayName = emailAddress;
                return;
            }

            displayName = displayName.Trim();
            displayName = displayName.Trim(new char[] {'\'', '\"'});

            displayName = Regex.Replace(displayName, "^,$|^, $|^ ,$|, $|^ , $|,$|,(?=,)", "", RegexOptions.Multiline);
        }
    }
}
