/*
 * Builds a problem-report email in Outlook from a menu entry: a command bar button before 2010, a
 * ribbon child item from 2010 on. A click first offers an update when a newer-version event has
 * been seen, then opens a new mail, addresses it and attaches a zip of recent log files plus a
 * text file of diagnostic sections. The newer-version flag is static, so every handler instance
 * shares it, and the update events each constructor subscribes to set or clear it. The system-info
 * text comes from running a table of section writers against one StreamWriter; each section is
 * guarded, so a failing one is logged and skipped. The logs zip is filled newest-first until a
 * size cap or an age cutoff is hit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Properties;
using Microsoft.Win32;
using Solvatra.Common.EldeVia.Events;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Outlook.Components.Indexing;
using SolvaTra.Outlook.Components.Indexing.Db;
using Office.Common;
using Office.Common.Interop;
using Office.Common.Ribbon;
using SolvatraRedLib;
using Environment = System.Environment;
using MessageBox = CommonUI.MessageBox;

namespace EltaRel.Components.Options
{
    /// <summary>
    /// Instances only add the menu entry and subscribe to the update events; all report building is
    /// static and reached through OnReportIssueButtonClick.
    /// </summary>
    public sealed class ReportIssueHandler
    {
        #region Members

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by OnNewVersionAvailable and cleared by OnCancelNewVersion. Being static, an event
        /// received through any instance affects the static click handler. It starts false, so no
        /// update prompt appears until the event fires.
        /// </summary>
        private static bool _newVersionAvailable;

        #endregion

        #region Ctor

         /// <summary>
         /// Upper bound in bytes for Logs.zip, compared with the zip's FileInfo.Length in
         /// GetLogsZip; 3145728 is 3 × 1024 × 1024.
         /// </summary>
         private const int MaxLogsZipSize = 3145728;
         

        #region c'tor

        /// <summary>
        /// Only a pre-2010 host with a non-null menuTag gets a command bar button here; otherwise
        /// no button is added, but the update events are still subscribed.
        /// </summary>
        public ReportIssueHandler(string menuTag)
        {
            //// ribbon menu is handled in ribbon item
            if (SolvaTraContext.IsBefore2010() && menuTag != null)
            {
                // The button callback ignores its args and goes straight to the shared static
                // click handler.
                OutlookContext.Context.BarsManager.AddCommandBarButton(menuTag,
                   null,
                   GStrings.Addin_ReportIssue,
                   GStrings.Addin_ReportIssue,
                   args => OnReportIssueButtonClick(),
                   null,
                   MsoButtonStyle.msoButtonIconAndCaption,
                   CachedResources.Bars_ReportIssue_16);
            }

            // Each constructed instance adds its own pair of handlers; duplicate subscriptions all
            // write the same static flag, so its value is unaffected by how many there are.
            OutlookContext.Context.GetEventHolder<NewVersionAvailableEventArgs>().Event += OnNewVersionAvailable;
            OutlookContext.Context.GetEventHolder<CancelNewVersionEventArgs>().Event += OnCancelNewVersion;
        }

        /// <summary>
        /// Ribbon counterpart of the other constructor: the child item is added only on 2010 or
        /// later, while the update events are subscribed on every host version.
        /// </summary>
        public ReportIssueHandler(IRibbonControlItem menu)
        {
            if (SolvaTraContext.Is2010OrAbove())
            {
                menu.AddItemChild(GStrings.Addin_ReportIssue, GStrings.Addin_ReportIssue, CachedResources.Bars_ReportIssue_16,
                    args=>OnReportIssueButtonClick());
            }
            OutlookContext.Context.GetEventHolder<NewVersionAvailableEventArgs>().Event += OnNewVersionAvailable;
            OutlookContext.Context.GetEventHolder<CancelNewVersionEventArgs>().Event += OnCancelNewVersion;
        }

        #endregion

        #endregion

        #region Private Members

        private void OnCancelNewVersion(object sender, CancelNewVersionEventArgs e)
        {
            _newVersionAvailable = false;
        }

        private void OnNewVersionAvailable(object sender, NewVersionAvailableEventArgs e)
        {
            _newVersionAvailable = true;
        }

        /// <summary>
        /// Entry point for both menu paths. When an update is known, a Yes answer raises the
        /// install event and ends without a report. A No answer, or no known update, falls through
        /// to building the mail.
        /// </summary>
        internal static void OnReportIssueButtonClick()
        {
            if (_newVersionAvailable)
            {
                _log.Info("We found a newer version when the user tried to report an issue.");
                if (MessageBox.ShowQuestionYesNo(OStrings.Report_NewerVersionQuestion))
                {
                    _log.Info("The user chose to update the version before reporting the issue.");
                    // Returning here means no mail item is created; only the install event is
                    // raised.
                    SolvaTraContext.Context.Invoke(typeof(ReportIssueHandler), new InstallNewUpdatePressedEventArgs());
                    return;
                }

                _log.Info("The user chose to report the issue even that there is a newer version available.");
            }

            // NDC and ODC scopes wrap the whole operation; odc.Successful is set only after the
            // wait-form call returns without throwing, so any exception leaves it false.
            using (NDC.Push("ReportIssue"))
            using (var odc = new ODC("ReportIssue"))
            {
                try
                {
                    _log.Info("Create and display mail item...");
                    // The mail is created and displayed before any data collection, so the draft
                    // window is already open when the wait form runs the slower work.
                    IMailItem mailItem = (IMailItem)OutlookContext.Context.HostApplication.CreateItem(OlItemType.olMailItem);
                    mailItem.Display(Type.Missing);

                    // A prompt line followed by a blank line; this becomes the whole body and is
                    // assigned before any attachments are added.
                    var body = GStrings.Report_DescribeIssueText + Environment.NewLine + Environment.NewLine;

                    // Subject, recipients, body and attachments are set inside the wait-form
                    // delegate under their own NDC/ODC scope; asyncOdc.Successful is set only once
                    // CollectData returns.
                    WaitFormHandler.RunWithWaitForm(GStrings.Report_CollectingData, () =>
                    {
                        using (NDC.Push("ReportIssue"))
                        using (var asyncOdc = new ODC("ReportIssue", "Async"))
                        {
                            // Set mail item properties
                            _log.Info("Set mail item properties...");
                            mailItem.Subject = "Report Minevio for Outlook issue";
                            SetReportToDestination(mailItem);
                            mailItem.Body = body;

                            // Collect data and add to attachments
                            _log.Info("Collect data and add to attachments...");
                            CollectData(mailItem);
                            asyncOdc.Successful = true;
                        }
                    });
                    odc.Successful = true;
                }
                catch (Exception ex)
                {
                    // Exceptions caught here are logged and shown as an error message box instead
                    // of escaping to the menu callback; a draft already displayed is left open.
                    _log.Error("Failed to show report issue", ex);
                    MessageBox.ShowErrorOk(OStrings.Report_UnableToCreateReportMesaage);
                }
            }
        }

        /// <summary>
        /// Picks recipients from the default provider. If the provider, its SbsServerInfo and a
        /// non-empty ReportIssueMailAddress are all present, that address goes in To, and the fixed
        /// support address is added as CC unless DisableCCInReportIssue is set. If any piece is
        /// missing, the mail goes to the fixed support address with no CC.
        /// </summary>
        private static void SetReportToDestination(IMailItem mailItem)
        {
            var serverProvider = SolvaTraContext.Context.ProvidersManager.GetDefaultProvider();
            if (serverProvider != null &&
                serverProvider.SbsServerInfo != null &&
                !serverProvider.SbsServerInfo.ReportIssueMailAddress.IsNullOrEmpty())
            {
                mailItem.To = serverProvider.SbsServerInfo.ReportIssueMailAddress;
                //send CC
                if (!serverProvider.SbsServerInfo.DisableCCInReportIssue)
                {
                    mailItem.CC = "outlooksupport@support.example";
                }
            }
            else
            {
                mailItem.To = "outlooksupport@support.example";
            }
        }

        /// <summary>
        /// Adds two attachments: Logs.zip at position 1 and SystemInfo.txt at position 2. Each is
        /// built in its own try, so a failure in one is logged and the other is still attempted.
        /// The Attachments collection is released when the outer using ends.
        /// </summary>
        private static void CollectData(IMailItem mailItem)
        {
            using (new ODC("CollectData", true))
            {
                using (var attachments = ComReleaser.Create(mailItem.Attachments))
                {
                    //// Collect Logs file
                    try
                    {
                        var logsZip = GetLogsZip();
                        // The Attachment returned by Add is wrapped only so it is released; the
                        // empty block releases it straight after the add.
                        using (ComReleaser.Create(attachments.ComObject.Add(
                            logsZip,
                            OlAttachmentType.olByValue,
                            1, //// bodyPosition (required for .msg files)
                            "Logs.zip")))
                        {
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error("Failed to collect logs", e);
                    }

                    //// Collect System info file
                    try
                    {
                        // GetSystemInfoFile returns its path even when writing failed, so a
                        // missing file makes Add throw into the catch below.
                        var systemInfoFile = GetSystemInfoFile();
                        using (ComReleaser.Create(attachments.ComObject.Add(
                            systemInfoFile,
                            OlAttachmentType.olByValue,
                            2, //// bodyPosition (required for .msg files)
                            "SystemInfo.txt")))
                        {
                        }

                        // Reading the file back copies the full diagnostic text into the add-in
                        // log as well as into the attachment.
                        _log.InfoFormat("System info data:{0}{1}", Environment.NewLine, File.ReadAllText(systemInfoFile));
                    }
                    catch (Exception e)
                    {
                        _log.Error("Failed to collect system info", e);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a title line, then one section per table entry, into a temp file and returns the
        /// file's path. Every section writer gets the same StreamWriter. A section's exception is
        /// logged with that entry's key and the next section still runs, so a partially filled file
        /// is expected. A failure opening the file itself is only logged, and the path is returned
        /// regardless.
        /// </summary>
        private static string GetSystemInfoFile()
        {
            var sysInfoFilePath = TempFileHandler.GetTempFileInSubDirectory("SystemInfo.txt");

            try
            {
                using (var writer = new StreamWriter(sysInfoFilePath))
                {
                    writer.WriteLine(@"Minevio for Outlook - Syetem Info");
                    writer.WriteLine(@"-----------");

                    // Keys serve only as labels in the debug and error log lines.
                    // GetFrameworkVersion takes a TextWriter, yet it still fits
                    // Action<StreamWriter> because delegate parameter types are contravariant.
                    new Dictionary<String, Action<StreamWriter>>
                    {
                        {"GetGeneralInfo", GetGeneralInfo},
                        {"GetMinevioProvidersInfo", GetMinevioProvidersInfo},
                        {"GetAccountsInfo", GetAccountsInfo},
                        {"GetContextsInfo", GetContextsInfo},
                        {"GetProfileInfo", GetProfileInfo},
                        {"GetIndexing", GetIndexing},
                        {"GetSocialEntitiesLog", GetSocialEntitiesLog},
                        {"GetComAddIns", GetComAddIns},
                        {"GetFrameworkVersion", GetFrameworkVersion},
                        {"GetAssemblies", GetAssemblies},
                        {"GetLangaugeSettings", GetLangaugeSettings},
                        {"GetSystemInfo", GetSystemInfo},
                        {"GetOutlookData", GetOutlookData},
                        {"GetPerformanceCounters", GetPerformanceCounters},
                        {"GetMachineSettingsData", GetMachineSettingsData},
                        {"GetWin32HandlesData", GetWin32HandlesData}
                    }.ToList().ForEach(i =>
                    {
                        try
                        {
                            _log.DebugFormat("Collect system info... [{0}]", i.Key);
                            i.Value(writer);
                        }
                        catch (Exception e)
                        {
                            _log.ErrorFormatEx("Exception in system info data collection [{0}]", e, i.Key);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to collect data", ex);
            }

            return sysInfoFilePath;
        }

        /// <summary>
        /// Writes one line per entry from GetFrameworkVersions; an empty list leaves just the
        /// section header.
        /// </summary>
        private static void GetFrameworkVersion(TextWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@".NET:");
            writer.WriteLine(new string('-', 10));

            foreach (var version in GetFrameworkVersions())
            {
                writer.WriteLine(@"{0}: {1}", ".NET Framework", version);
            }
        }

        /// <summary>
        /// Scans every subkey of the machine-wide Active Setup Installed Components key. It keeps
        /// the Version value of each subkey whose default value contains ".NET Framework", matched
        /// ordinally and case-sensitively. A missing root key yields an empty list; a matching
        /// subkey without a Version value adds null.
        /// </summary>
        private static IList<string> GetFrameworkVersions()
        {
            var versions = new List<string>();

            var ndpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Active Setup\\Installed Components");
            if (ndpKey != null)
            {
                foreach (var subKeyName in ndpKey.GetSubKeyNames())
                {
                    var subKey = ndpKey.OpenSubKey(subKeyName);
                    if (subKey != null)
                    {
                        var name = (string)subKey.GetValue(null);
                        if (name != null && name.IndexOf(".NET Framework", StringComparison.Ordinal) >= 0)
                        {
                            var version = (string)subKey.GetValue("Version");
                            versions.Add(version);
                        }
                    }
                }
            }

            return versions;
        }

        private static void GetGeneralInfo(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"General:");
            writer.WriteLine(new string('-', 10));

            // The K specifier appends the time zone: the local line gets the UTC offset, such as
            // +02:00, and the UTC line gets Z.
            writer.WriteLine(@"{0}: {1}", "Time", DateTime.Now.ToString("dd/MM/yy HH:mm:ss 'GMT'K"));
            writer.WriteLine(@"{0}: {1}", "UTC Time", DateTime.UtcNow.ToString("dd/MM/yy HH:mm:ss 'GMT'K"));

            writer.WriteLine(@"{0}: {1}", "ComputerName", SystemInformation.ComputerName);
            writer.WriteLine(@"{0}: {1}", "UserName", SystemInformation.UserName);
            writer.WriteLine(@"{0}: {1}", "UserDomainName", SystemInformation.UserDomainName);
            writer.WriteLine(@"{0}: {1}", "ClientId", AnalyticsUtils.GetClientId());
            writer.WriteLine(@"{0}: {1}", "Addin Version", Assembly.GetExecutingAssembly().GetName().Version);
            // Application.ProductVersion comes from the hosting process and is labelled as the
            // Outlook version; the x64/x86 tag reflects the current process's bitness.
            writer.WriteLine(@"{0}: {1} ({2})", "Outlook version", Application.ProductVersion,
                Win32Helper.Is64BitProcess() ? "x64" : "x86");
            writer.WriteLine(@"{0}: {1}", "OS Version", Environment.OSVersion);
            writer.WriteLine(@"{0}: {1}", "IE Version", RegistryUtils.TryGetValue(RegHkey.HKEY_LOCAL_MACHINE,
                @"Software\Microsoft\Internet Explorer", "Version", "Unknown"));
            // Max compares the version strings as text rather than numerically, so "4.8" ranks
            // above "10.0". It skips nulls and returns null for an empty list instead of throwing,
            // which leaves the value empty.
            writer.WriteLine(@"{0}: {1}", ".NET Version", GetFrameworkVersions().Max());
            writer.WriteLine(@"{0}: {1}", "OutlookProfileName", OutlookHelper.GetOutlookProfileName());
            writer.WriteLine(@"{0}: {1}", "ExchangeConnectionMode",
                MapiHelper.MapiSession.ExchangeConnectionMode);
            // The cached-mode months value is queried only on 2013 or later, and the default store
            // wrapper is disposed right after the read.
            if (SolvaTraContext.Is2013OrAbove())
            {
                using (var store = MapiHelper.DefaultStore)
                {
                    writer.WriteLine(@"{0}: {1}",
                        "ExchangeConnectionModeCacheMonths",
                        IndexingComponent.GetPartialCachedModeMonths(store.ComObject));
                }
            }
            var defaultProvider = OutlookContext.Context.ProvidersManager.GetDefaultProvider();
            // Not found is written when there is no default provider.
            writer.WriteLine(@"{0}: {1}", "DefaultMinevioAccount", defaultProvider != null ? defaultProvider.DisplayName : "Not found");
        }

        /// <summary>
        /// Writes one block per COM add-in registered with the host. The COMAddIns collection is
        /// 1-based, so i runs from 1 to Count inclusive.
        /// </summary>
        private static void GetComAddIns(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"COM Addins:");
            writer.WriteLine(new string('-', 10));

            using (var comAddIns = ComReleaser.Create(OutlookContext.Context.HostApplication.COMAddIns))
            {
                for (var i = 1; i <= comAddIns.ComObject.Count; i++)
                {
                    var comAddIn = comAddIns.ComObject.Item(i);
                    writer.WriteLine();
                    writer.WriteLine(@"Addin:");
                    writer.WriteLine(@"{0}: {1}", "Guid", comAddIn.Guid);
                    writer.WriteLine(@"{0}: {1}", "Connect", comAddIn.Connect);
                    writer.WriteLine(@"{0}: {1}", "Description", comAddIn.Description);
                    writer.WriteLine(@"{0}: {1}", "ProgId", comAddIn.ProgId);
                }
            }
        }

        /// <summary>
        /// Three blocks: overall progress from the indexing database, per-store counts for each
        /// cached store, and the size of every file under the indexing folder.
        /// </summary>
        private static void GetIndexing(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Indexing:");
            writer.WriteLine(new string('-', 10));

            var progress = IndexingDBHandler.GetIndexingProgress();
            writer.WriteLine(@"{0}: {1}", "Status", progress.Status);
            writer.WriteLine(@"{0}: {1}", "TotalItems", progress.TotalItems.ToString("N0"));
            writer.WriteLine(@"{0}: {1}", "IndexedItems", progress.IndexedItems.ToString("N0"));
            writer.WriteLine(@"{0}: {1}%", "IndexingPercentage", progress.IndexingPercentage);
            // The rate is shown per second with two decimals and per minute rounded to a whole
            // number. For example, 2.5 items/sec prints "2.50 (150 PerMin)".
            writer.WriteLine(@"{0}: {1} ({2} PerMin)", "ItemsPerSec", progress.ItemsPerSec.ToString("N2"), (progress.ItemsPerSec * 60d).ToString("N0"));
            // GetNiceTimeSpanString takes milliseconds, so EstimatedTimeLeft is multiplied by 1000
            // while the other durations are passed unchanged.
            writer.WriteLine(@"{0}: {1}", "EstimatedTimeLeft", GetNiceTimeSpanString(progress.EstimatedTimeLeft * 1000));
            writer.WriteLine(@"{0}: {1}", "TotalTime", GetNiceTimeSpanString(progress.TotalTime));
            writer.WriteLine(@"{0}: {1}", "SleepTime", GetNiceTimeSpanString(progress.SleepTime));
            writer.WriteLine(@"{0}: {1}", "WaitTime", GetNiceTimeSpanString(progress.WaitTime));

            writer.WriteLine();
            writer.WriteLine(@"Indexing per store:");
            writer.WriteLine(new string('-', 10));
            foreach (var store in OutlookContext.Context.OutlookCache.StoresData)
            {
                // Item1 holds the indexed folder count and Item2 the indexed item count, matching
                // the labels below.
                var storeIndexedCount = IndexingDBHandler.GetStoreIndexedCount(store.StoreId);
                writer.WriteLine(@"{0}: {1}", "Id", store.StoreId);
                writer.WriteLine(@"{0}: {1}", "Size", store.FileSize.ToString("N0"));
                writer.WriteLine(@"{0}: {1}", "Indexed Folders", storeIndexedCount.Item1.ToString("N0"));
                writer.WriteLine(@"{0}: {1}", "Indexed Items", storeIndexedCount.Item2.ToString("N0"));
            }

            writer.WriteLine();
            writer.WriteLine(@"Indexing DBs:");
            writer.WriteLine(new string('-', 10));
            // Recursive listing. Each file prints as parent-folder\name with its size in whole KB
            // by integer division, so a 1023-byte file shows 0 KB.
            foreach (var file in Directory.GetFiles(OutlookContext.IndexingPath, "*", SearchOption.AllDirectories))
            {
                FileInfo fileInfo = new FileInfo(file);
                writer.WriteLine(@"{0}\{1}: {2} KB", fileInfo.Directory != null ? fileInfo.Directory.Name : fileInfo.DirectoryName, fileInfo.Name, (fileInfo.Length / 1024).ToString("N0"));
            }
        }

        /// <summary>
        /// Splits milliseconds with integer division and remainders. For 3723004: hours 1, minutes
        /// 62 % 60 = 2, seconds 3723 % 60 = 3, and remainder 4, giving "01:02:03.4". The
        /// millisecond part is not zero-padded.
        /// </summary>
        private static string GetNiceTimeSpanString(int milisec)
        {
            return String.Format("{0:00}:{1:00}:{2:00}.{3}", (milisec / (1000 * 60 * 60)) % 60, (milisec / (1000 * 60)) % 60, (milisec / 1000) % 60, milisec % 1000);
        }

        /// <summary>
        /// Writes one block per key in the social manager's logs: a Contact header, a dash rule of
        /// the same length, then each message indented two spaces. A null manager writes one notice
        /// line and returns.
        /// </summary>
        private static void GetSocialEntitiesLog(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Social Entities:");
            writer.WriteLine(new string('-', 10));

            if (OutlookContext.Context.SocialManager == null)
            {
                writer.WriteLine("No Social Manager");
                return;
            }

            foreach (var log in OutlookContext.Context.SocialManager.GetLogs())
            {
                var contactLine = String.Format("Contact: {0}", log.Key);
                writer.WriteLine(contactLine);
                writer.WriteLine(new string('-', contactLine.Length));
                foreach (var socialEntityLogMessage in log.Value)
                {
                    writer.WriteLine("  {0}", socialEntityLogMessage);
                }

                writer.WriteLine();
            }
        }

        /// <summary>
        /// Writes session-level values and then a Store block for each MAPI store, 1-based. A store
        /// whose details throw gets the exception text written into the report and logged, and the
        /// loop continues with the next store.
        /// </summary>
        private static void GetProfileInfo(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Profile:");
            writer.WriteLine(new string('-', 10));

            var mapiSession = MapiHelper.MapiSession;
            writer.WriteLine(@"{0}: {1}", "ProfileName", OutlookHelper.GetOutlookProfileName());
            writer.WriteLine(@"{0}: {1}", "ExchangeConnectionMode", mapiSession.ExchangeConnectionMode);
            if (SolvaTraContext.Is2013OrAbove())
            {
                using (var store = MapiHelper.DefaultStore)
                {
                    writer.WriteLine(@"{0}: {1}",
                        "ExchangeConnectionModeCacheMonths",
                        IndexingComponent.GetPartialCachedModeMonths(store.ComObject));
                }
            }
            writer.WriteLine(@"{0}: {1}", "ExchangeMailboxServerName", mapiSession.ExchangeMailboxServerName);
            writer.WriteLine(@"{0}: {1}", "ExchangeMailboxServerVersion", mapiSession.ExchangeMailboxServerVersion);
            writer.WriteLine(@"{0}: {1}", "Mapi Version", mapiSession.Version);

            using (var stores = ComReleaser.Create(mapiSession.Stores))
            {
                for (var i = 1; i <= stores.ComObject.Count; i++)
                {
                    writer.WriteLine();
                    writer.WriteLine(@"Store:");
                    using (var store = ComReleaser.Create(stores.ComObject.Item(i)))
                    {
                        try
                        {
                            GetStoreInfo(writer, store.ComObject);
                        }
                        catch (Exception e)
                        {
                            writer.WriteLine(@"Failed to collect store data: " + e);
                            _log.Error("Failed to collect store data", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dumps one store's identity fields, then the account bound to it, then its backing file.
        /// The path comes from PstPath for a PST store or from OstPath for an Exchange mailbox
        /// store; other kinds leave it null and skip the file lines. FileInfo.Length throws for a
        /// path that does not exist, and GetProfileInfo's catch reports that.
        /// </summary>
        private static void GetStoreInfo(StreamWriter writer, RDOStore store)
        {
            writer.WriteLine(@"{0}: {1}", "Name", store.Name);
            writer.WriteLine(@"{0}: {1}", "EntryID", store.EntryID);
            writer.WriteLine(@"{0}: {1}", "PstScope", store.GetStoreRecordKey());
            writer.WriteLine(@"{0}: {1}", "Default", store.Default);
            writer.WriteLine(@"{0}: {1}", "IsExchangeMailStore", store.IsExchangeMailStore());
            writer.WriteLine(@"{0}: {1}", "IsExchangePublicFoldersStore", store.IsExchangePublicFoldersStore());
            writer.WriteLine(@"{0}: {1}", "StoreKind", store.StoreKind);
            writer.WriteLine(@"{0}: {1}", "DisplayName", store.Fields[PropertiesMapping.PR_DISPLAY_NAME]);

            String filePath = null;
            var pstStore = store as RDOPstStore;
            if (pstStore != null)
            {
                filePath = pstStore.PstPath;
            }
            var exchangeStore =store as RDOExchangeMailboxStore;;
            if (exchangeStore != null)
            {
                filePath = exchangeStore.OstPath;
                writer.WriteLine(@"{0}: {1}", "ServerDN", exchangeStore.ServerDN);
                writer.WriteLine(@"{0}: {1}", "IsCached", exchangeStore.IsCached);
            }

            // A store may have no account; HasComObject detects this, and NOT FOUND is written
            // instead of the account fields.
            using (var storeAccount = ComReleaser.Create(store.StoreAccount))
            {
                if (storeAccount.HasComObject)
                {
                    writer.WriteLine(@"{0}: {1}", "StoreAccount.Name", storeAccount.ComObject.Name);
                    writer.WriteLine(@"{0}: {1}", "StoreAccount.Stamp", storeAccount.ComObject.Stamp);
                    writer.WriteLine(@"{0}: {1}", "StoreAccount.SendStamp", storeAccount.ComObject.SendStamp);
                    writer.WriteLine(@"{0}: {1}", "StoreAccount.AccountCategories", storeAccount.ComObject.AccountCategories);
                    writer.WriteLine(@"{0}: {1}", "StoreAccount.AccountType", storeAccount.ComObject.AccountType);
                    writer.WriteLine(@"{0}: {1}", "StoreAccount.AccountTypeStr", storeAccount.ComObject.AccountTypeStr);
                    writer.WriteLine(@"{0}: {1}", "StoreAccount.0x3339", storeAccount.ComObject.Fields[PropertiesMapping.PR_SERVICE_NAME]);
                }
                else
                {
                    writer.WriteLine(@"{0}: {1}", "StoreAccount", "NOT FOUND");
                }
            }

            if (!String.IsNullOrEmpty(filePath))
            {
                FileInfo storePstFileInfo = new FileInfo(filePath);
                writer.WriteLine(@"{0}: {1}", "FilePath", filePath);
                writer.WriteLine(@"{0}: {1} KB", "FileSize", (storePstFileInfo.Length / 1024).ToString("N0"));
            }
        }

        /// <summary>
        /// The explorer count and list both skip contexts with a zero handle. The inspector count
        /// includes every context while its list skips a zero InspectorId, so that count can exceed
        /// the number of blocks written.
        /// </summary>
        private static void GetContextsInfo(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Explorers/Inspectors Contexts:");
            writer.WriteLine(new string('-', 10));
            writer.WriteLine(@"Explorers: {0}", OutlookContext.Context.ExplorerContexts.Count(context=>context.ExplorerHandle!= IntPtr.Zero));
            writer.WriteLine(@"Inspectors: {0}", OutlookContext.Context.InspectorContexts.Count());

            // Explorers
            var explorers = OutlookContext.Context.ExplorerContexts.Where(context=>context.ExplorerHandle!= IntPtr.Zero);

            // Each context is dumped in its own try, so a failing property read drops only that
            // context, with a warning in the log.
            foreach (var explorerContext in explorers)
            {
                try
                {
                    writer.WriteLine();
                    writer.WriteLine(@"Explorer: 0x{0}", explorerContext.ExplorerHandle.ToString("x"));
                    GetContextInfo(writer, explorerContext);
                }
                catch (Exception e)
                {
                    _log.Warn("Failed to collect explorer context data", e);
                }
            }

            // Inspectors
            var inspectors = OutlookContext.Context.InspectorContexts.Where(context => context.InspectorId != IntPtr.Zero);

            foreach (var inspectorContext in inspectors)
            {
                try
                {
                    writer.WriteLine();
                    writer.WriteLine(@"Inspector: 0x{0}", inspectorContext.InspectorId.ToString("x"));
                    GetContextInfo(writer, inspectorContext);
                }
                catch (Exception e)
                {
                    _log.Warn("Failed to collect explorer context data", e);
                }
            }
        }

        /// <summary>
        /// Uses reflection over the runtime type's public instance properties and writes name:
        /// value for each. A getter that throws stops the rest of this context, and the exception
        /// is caught by the loop in GetContextsInfo.
        /// </summary>
        private static void GetContextInfo(StreamWriter writer, object context)
        {
            Type type = context.GetType();
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (PropertyInfo property in properties) 
            {
                writer.WriteLine(@"{0}: {1}", property.Name, property.GetValue(context, null));
            }
        }

        /// <summary>
        /// Machine, runtime, display and power values read from Environment and SystemInformation.
        /// </summary>
        private static void GetSystemInfo(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"System:");
            writer.WriteLine(new string('-', 10));
            writer.WriteLine(@"{0}: {1}", "MachineName", Environment.MachineName);
            writer.WriteLine(@"{0}: {1}", "Version", Environment.Version);
            writer.WriteLine(@"{0}: {1}", "ProcessorCount", Environment.ProcessorCount);
            writer.WriteLine(@"{0}: {1}", "MonitorCount", SystemInformation.MonitorCount);
            writer.WriteLine(@"{0}: {1}", "DpiScale", HiDpiUtils.HighDpiScale);
            writer.WriteLine(@"{0}: {1}", "PrimaryMonitorSize", SystemInformation.PrimaryMonitorSize);
            writer.WriteLine(@"{0}: {1}", "PowerLineStatus", SystemInformation.PowerStatus.PowerLineStatus);
            writer.WriteLine(@"{0}: {1}", "BatteryChargeStatus", SystemInformation.PowerStatus.BatteryChargeStatus);
            writer.WriteLine(@"{0}: {1}", "BatteryLifeRemaining", SystemInformation.PowerStatus.BatteryLifeRemaining);
            writer.WriteLine(@"{0}: {1}", "TerminalServerSession", SystemInformation.TerminalServerSession);
            writer.WriteLine(@"{0}: {1}", "UIEffectsEnabled", SystemInformation.UIEffectsEnabled);
            writer.WriteLine(@"{0}: {1}", "SystemDirectory", Environment.SystemDirectory);
        }

        /// <summary>
        /// Counters of the current host process; memory sizes are in bytes with thousands
        /// separators.
        /// </summary>
        private static void GetOutlookData(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Outlook:");
            writer.WriteLine(new string('-', 10));
            var process = Process.GetCurrentProcess();
            writer.WriteLine(@"{0}: {1}", "HandleCount", process.HandleCount.ToString("N0"));
            writer.WriteLine(@"{0}: {1}", "WorkingSet64", process.WorkingSet64.ToString("N0"));
            writer.WriteLine(@"{0}: {1}", "NonpagedSystemMemorySize64", process.NonpagedSystemMemorySize64.ToString("N0"));
            writer.WriteLine(@"{0}: {1}", "PagedMemorySize64", process.PagedMemorySize64.ToString("N0"));
            writer.WriteLine(@"{0}: {1}", "PeakPagedMemorySize64", process.PeakPagedMemorySize64.ToString("N0"));
            writer.WriteLine(@"{0}: {1}", "PrivateMemorySize64", process.PrivateMemorySize64.ToString("N0"));
            writer.WriteLine(@"{0}: {1}", "Responding", process.Responding);
            writer.WriteLine(@"{0}: {1}", "StartInfo.Arguments", process.StartInfo.Arguments);
            writer.WriteLine(@"{0}: {1}", "StartInfo.FileName", process.StartInfo.FileName);
            writer.WriteLine(@"{0}: {1}", "WorkingDirectory", process.StartInfo.WorkingDirectory);
            writer.WriteLine(@"{0}: {1}", "StartTime", process.StartTime);
            writer.WriteLine(@"{0}: {1}", "Threads", process.Threads.Count);
            writer.WriteLine(@"{0}: {1}", "TotalProcessorTime", process.TotalProcessorTime);
            writer.WriteLine(@"{0}: {1}", "UserProcessorTime", process.UserProcessorTime);
            writer.WriteLine(@"{0}: {1}", "VirtualMemorySize64", process.VirtualMemorySize64.ToString("N0"));
        }

        /// <summary>
        /// Every assembly loaded into the current AppDomain, sorted by full name so the list order
        /// is the same from report to report.
        /// </summary>
        private static void GetAssemblies(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Assemblies:");
            writer.WriteLine(new string('-', 10));

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().OrderBy(assembly => assembly.FullName))
            {
                writer.WriteLine(assembly.FullName);
            }
        }

        /// <summary>
        /// Snapshots the providers with ToList, then writes each provider's identity and connection
        /// fields followed by its server info values; MaxFileSize is divided by 1024 to print KB.
        /// </summary>
        private static void GetMinevioProvidersInfo(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Minevio Providers:");
            writer.WriteLine(new string('-', 10));

            foreach (var minevioServiceProvider in OutlookContext.Context.ProvidersManager.GetProviders().ToList())
            {
                writer.WriteLine();
                writer.WriteLine(@"Minevio Provider: {0}, {1}", minevioServiceProvider.DisplayName, minevioServiceProvider.UniqueId);
                writer.WriteLine(@"AccountName: {0}", minevioServiceProvider.AccountName);
                writer.WriteLine(@"ConnectionState: {0}", minevioServiceProvider.ConnectionState);
                writer.WriteLine(@"InstanceName: {0}", minevioServiceProvider.InstanceName);
                writer.WriteLine(@"ProviderName: {0}", minevioServiceProvider.ProviderName);
                writer.WriteLine(@"ServerUri: {0}", minevioServiceProvider.ServerUri);
                writer.WriteLine(@"SbsServerInfo.BaseUrl: {0}", minevioServiceProvider.SbsServerInfo.BaseUrl);
                writer.WriteLine(@"SbsServerInfo.BrandingData: {0}", minevioServiceProvider.SbsServerInfo.BrandingData);
                writer.WriteLine(@"SbsServerInfo.DisableSsoKeepAlive: {0}", minevioServiceProvider.SbsServerInfo.DisableSsoKeepAlive);
                writer.WriteLine(@"SbsServerInfo.EmailServerAddress: {0}", minevioServiceProvider.SbsServerInfo.EmailServerAddress);
                writer.WriteLine(@"SbsServerInfo.ForceSecure: {0}", minevioServiceProvider.SbsServerInfo.ForceSecure);
                writer.WriteLine(@"SbsServerInfo.HelpUrl: {0}", minevioServiceProvider.SbsServerInfo.HelpUrl);
                writer.WriteLine(@"SbsServerInfo.LoginType: {0}", minevioServiceProvider.SbsServerInfo.LoginType);
                writer.WriteLine(@"SbsServerInfo.MaxFileSize: {0:N0} KB", minevioServiceProvider.SbsServerInfo.MaxFileSize/1024);
                writer.WriteLine(@"SbsServerInfo.NotificationEmailPrefix: {0}", minevioServiceProvider.SbsServerInfo.NotificationEmailPrefix);
                writer.WriteLine(@"SbsServerInfo.PostAttachmentLimit: {0}", minevioServiceProvider.SbsServerInfo.PostAttachmentLimit);
                writer.WriteLine(@"SbsServerInfo.ReportIssueMailAddress: {0}", minevioServiceProvider.SbsServerInfo.ReportIssueMailAddress);
                writer.WriteLine(@"SbsServerInfo.DisableCCInReportIssue: {0}", minevioServiceProvider.SbsServerInfo.DisableCCInReportIssue);
                writer.WriteLine(@"SbsServerInfo.ServiceVersion: {0}", minevioServiceProvider.SbsServerInfo.ServiceVersion);
                writer.WriteLine(@"SbsServerInfo.ExtendedApisVersion: {0}", minevioServiceProvider.SbsServerInfo.ExtendedApisVersion);
                writer.WriteLine(@"SbsServerInfo.ExtendedApisPath: {0}", minevioServiceProvider.SbsServerInfo.ExtendedApisPath);
            }
        }

        /// <summary>
        /// Accounts of the derived settings type checked by the cast also print their server
        /// address and enabled flag; any other account prints only type and user name. A null list
        /// leaves just the header.
        /// </summary>
        private static void GetAccountsInfo(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Accounts config:");
            writer.WriteLine(new string('-', 10));
            var accountsSettings = AccountsConfigManager.GetAccounts();

            if (accountsSettings != null)
            {
                foreach (var accountSetting in accountsSettings)
                {
                    var minevioAccountSettings = accountSetting as MinevioAccountSettings;
                    if (minevioAccountSettings != null)
                    {
                        writer.WriteLine(@"{0}: {1} ({2}). Enabled: {3}", minevioAccountSettings.AccountType,
                                              minevioAccountSettings.UserName, minevioAccountSettings.ServerAddress,
                                              minevioAccountSettings.Enabled);
                    }
                    else
                    {
                        writer.WriteLine(@"{0}: {1}", accountSetting.AccountType, accountSetting.UserName);
                    }
                }
            }
        }

        /// <summary>
        /// Reads Process and CLR counters for the instance named OUTLOOK. It then reads Process and
        /// CLR Memory counters for a second process looked up by name, or writes a notice line when
        /// no such process is running.
        /// </summary>
        private static void GetPerformanceCounters(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Performance Counters:");
            writer.WriteLine(new string('-', 10));
            CollectPerformanceCounterData(writer, "Process", "OUTLOOK");
            CollectPerformanceCounterData(writer, ".NET CLR Memory", "OUTLOOK");
            CollectPerformanceCounterData(writer, ".NET CLR Exceptions", "OUTLOOK");
            CollectPerformanceCounterData(writer, ".NET CLR Interop", "OUTLOOK");

            var solvatraExProcesses = Process.GetProcessesByName("OutlookMinevioEx");
            if (solvatraExProcesses.Length > 0)
            {
                CollectPerformanceCounterData(writer, "Process", "OutlookMinevioEx");
                CollectPerformanceCounterData(writer, ".NET CLR Memory", "OutlookMinevioEx");
            }
            else
            {
                writer.WriteLine();
                writer.WriteLine("No OutlookMinevioEx found.");
            }
        }

        /// <summary>
        /// The header is the category, plus the instance in parentheses when one is given; a null
        /// instance reads the category's counters with no instance. Any failure, such as an unknown
        /// category or instance, is logged with both names, leaving only the header in the report.
        /// </summary>
        private static void CollectPerformanceCounterData(StreamWriter writer, string category, string instance)
        {
            try
            {
                writer.WriteLine();

                writer.WriteLine(category + (instance != null ? " (" + instance + ")" : String.Empty) + ":");

                var perfCategory = new PerformanceCounterCategory(category);

                foreach (var counter in instance != null ? perfCategory.GetCounters(instance) : perfCategory.GetCounters())
                {
                    // RawValue is the raw sample rather than a computed rate, so rate-type
                    // counters print their accumulated raw count.
                    writer.WriteLine(@"{0}: {1}", counter.CounterName, counter.RawValue.ToString("N0"));
                }
            }
            catch (Exception e)
            {
                _log.ErrorFormatEx("Failed to collect performance counters data [{0}] [Inst: {1}]", e, category, instance);
            }
        }

        /// <summary>
        /// Walks every MachineSetting enum value and writes only those whose setting is non-empty.
        /// </summary>
        private static void GetMachineSettingsData(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Machine Setting:");
            writer.WriteLine(new string('-', 10));

            foreach (MachineSetting mascineSetting in Enum.GetValues(typeof (MachineSetting)))
            {
                var value = ConfigManager.GetSetting(mascineSetting);
                if (!value.IsNullOrEmpty())
                {
                    writer.WriteLine(@"{0}: {1}", mascineSetting, value);
                }
            }
        }

        /// <summary>
        /// Writes a window tree for each explorer and each inspector and records their top handles.
        /// It then lists, as numbered Other Window entries, the main windows of the process's first
        /// thread that were not already printed.
        /// </summary>
        private static void GetWin32HandlesData(StreamWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(@"Outlook windows handles tree:");
            writer.WriteLine(new string('-', 10));

            var handles = new List<IntPtr>();

            using (var explorers = ComReleaser.Create(OutlookContext.Context.HostApplication.Explorers))
            {
                for (int i = 1; i <= explorers.ComObject.Count; i++)
                {
                    using (var explorer = ComReleaser.Create(explorers.ComObject[i]))
                    {
                        writer.WriteLine();
                        writer.WriteLine(@"Explorer: " + explorer.ComObject.Caption);
                        var handle = explorer.ComObject.GetWindowHandleId();
                        GetWindowHandlesData(writer, handle, 0);
                        handles.Add(handle);
                    }
                }
            }

            using (var inspectors = ComReleaser.Create(OutlookContext.Context.HostApplication.Inspectors))
            {
                for (int i = 1; i <= inspectors.ComObject.Count; i++)
                {
                    using (var inspector = ComReleaser.Create(inspectors.ComObject[i]))
                    {
                        writer.WriteLine();
                        writer.WriteLine(@"Inspector: " + inspector.ComObject.Caption);
                        var handle = inspector.ComObject.GetWindowHandleId();
                        GetWindowHandlesData(writer, handle, 0);
                        handles.Add(handle);
                    }
                }
            }

            // Threads[0] is the first entry in the process's thread list; only main windows
            // belonging to that thread are examined.
            var threadMainWindowHandles = Win32Helper.GetThreadMainWindowHandles((uint)Process.GetCurrentProcess().Threads[0].Id);
            int otherWindowIndex = 1;
            foreach (var thread in threadMainWindowHandles)
            {
                // Skips the explorer and inspector roots already written above. The counter
                // increments only for windows actually printed, so the numbering has no gaps.
                if (!handles.Contains(thread))
                {
                    writer.WriteLine();
                    writer.WriteLine(@"Other Window #{0}: ", otherWindowIndex++);
                    GetWindowHandlesData(writer, thread, 0);
                }
            }
        }

        /// <summary>
        /// Depth-first dump. Each line has two spaces of indent per level, + for visible or - for
        /// hidden, the hex handle, the quoted title, the class, and the client rect relative to the
        /// parent's window rect; every child follows one level deeper. An invalid handle writes
        /// nothing. Each call has its own try, so a failure in one child subtree is logged and its
        /// siblings still print.
        /// </summary>
        private static void GetWindowHandlesData(TextWriter writer, IntPtr handle, int indent)
        {
            try
            {
                if (User32.IsWindow(handle))
                {
                    writer.Write(new string(' ', indent * 2));
                    writer.Write(User32.IsWindowVisible(handle) ? "+" : "-");
                    writer.Write(handle.ToString("x") + " ");
                    writer.Write("\"" + Win32Helper.GetWindowTitle(handle) + "\" ");
                    writer.Write(Win32Helper.GetWindowClass(handle) + " ");
                    writer.WriteLine(Win32Helper.GetWindowClientRect(handle, Win32Helper.GetWindowRect(User32.GetParent(handle))));

                    foreach (var childHandle in Win32Helper.GetChildWindows(handle))
                    {
                        GetWindowHandlesData(writer, childHandle, indent+1 );
                    }
                }
            }
            catch (Exception e)
            {
                _log.Warn("Exception in get window handles tree data", e);
            }
        }

        /// <summary>
        /// Writes the host's language setting for every MsoAppLanguageID value, then the current
        /// culture. Everything shares one try, so an ID that throws ends the section at that point,
        /// with a warning in the log, and the culture line is not written.
        /// </summary>
        private static void GetLangaugeSettings(StreamWriter writer)
        {
            try
            {
                writer.WriteLine();
                writer.WriteLine(@"Localization Settings:");
                writer.WriteLine(new string('-', 10));

                using (var languageSettingsReleaser = ComReleaser.Create(OutlookContext.Context.HostApplication.LanguageSettings))
                {
                    if (languageSettingsReleaser.HasComObject)
                    {
                        foreach (MsoAppLanguageID languageId in Enum.GetValues(typeof(MsoAppLanguageID)))
                        {
                            var language = languageSettingsReleaser.ComObject[languageId];
                            writer.WriteLine("{0}: {1}", languageId.ToString(), language);
                        }
                    }
                }
                writer.WriteLine("CurrentCulture: {0}", System.Globalization.CultureInfo.CurrentCulture);

            }
            catch (Exception e)
            {
                _log.Warn("Failed to get langauge settings", e);
            }
        }
        #endregion
        #region Logs Zip Methods
        /// <summary>
        /// Builds Logs.zip in a temp subdirectory from the files in the Logs folder under
        /// CommonUtils.AppDataPath whose names start with Outlook, newest first. Before each file,
        /// the zip's current length is checked against MaxLogsZipSize and the file's last access
        /// time against a 5-day cutoff; either condition ends the loop.
        /// </summary>
        private static string GetLogsZip()
        {
            var logZip = TempFileHandler.GetTempFileInSubDirectory("Logs.zip");

            // OpenOrCreate opens an existing file at this path rather than replacing it; the
            // package is written out when the using block disposes it.
            using (var package = Package.Open(logZip, FileMode.OpenOrCreate))
            {
                var logsDir = new DirectoryInfo(Path.Combine(CommonUtils.AppDataPath, "Logs"));

                var logsFiles = logsDir.GetFiles("Outlook*");

                // We want to sort the logs and take the new ones.
                Array.Sort(logsFiles, LogFilesComparer);

                // Go over log and pack them
                foreach (var file in logsFiles)
                {
                    // Stop once the zip has reached the max size
                    FileInfo tempLogFileInfo = new FileInfo(logZip);
                    if (tempLogFileInfo.Length >= MaxLogsZipSize)
                    {
                        break;
                    }

                    // check the last access to the file, we don't care about very old log.
                    if (DateTime.Now - file.LastAccessTime >= TimeSpan.FromDays(5))
                        break;

                    CommonUtils.AddFileToZip(package, file.FullName);
                }
            }
            return logZip;
        }

        /// <summary>
        /// Negating CompareTo reverses the order, so files with a later LastAccessTime sort first.
        /// </summary>
        private static int LogFilesComparer(FileInfo x, FileInfo y)
        {
            return x.LastAccessTime.CompareTo(y.LastAccessTime) * -1;
        }

        #endregion
    }
}
