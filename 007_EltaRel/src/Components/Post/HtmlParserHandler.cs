/*
 * Routes HTML mail splitting and HTML cleaning through a downloadable replacement of the
 * HtmlParser assembly when one has been loaded, and through the bundled HtmlParser otherwise. The
 * overrides here give the base handler its version and update addresses. When the base handler
 * loads an assembly it calls LatestAssemblyLoaded, which caches the two public static methods
 * found by reflection. Each public method first triggers a single lazy load attempt. It then tries
 * the cached method and, if that is missing or throws, falls back to the bundled implementation
 * for that call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace EltaRel.Components.Post
{
    internal sealed class HtmlParserHandler : DynamicAssemblyHandler
    {
        /// <summary>
        /// Null until LatestAssemblyLoaded finds the method; while it is null, SplitMail always
        /// uses DefaultSplitMail.
        /// </summary>
        private MethodInfo _splitMailMethod;
        private MethodInfo _cleanHtmlMethod;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlParserHandler"/> class.
        /// </summary>
        public HtmlParserHandler()
            : base("HtmlParser.dll")
        {
        }

        public List<EmailThread> SplitMail(string htmlBody, bool originalMailHasAttachments, Contact sender, Contact[] recipients, IMinevioServiceProvider serviceProviderId)
        {
            // The load is attempted on first use rather than in the constructor, and it must
            // happen before the cached method fields are read below.
            if (!_latestAssemblyLoadAttempted)
            {
                LoadLatestAssembly();
            }
            if (_splitMailMethod != null)
            {
                try
                {
                    // The method is static, so the target is null, and the argument order must
                    // match the bundled SplitMail signature. Exceptions thrown inside it arrive
                    // wrapped by Invoke and, like a failed cast, are caught below.
                    return (List<EmailThread>)_splitMailMethod.Invoke(null, new object[] { htmlBody, originalMailHasAttachments, sender, recipients, serviceProviderId });
                }
                catch (Exception e)
                {
                    // There is no rethrow: the call falls through to the bundled parser, and the
                    // next call tries the loaded method again.
                    _log.Warn("Failed to split mail using updated assembly", e);
                }
            }
            return DefaultSplitMail(htmlBody, originalMailHasAttachments, sender, recipients, serviceProviderId);
        }

        public string CleanHtml(string htmlText)
        {
            if (!_latestAssemblyLoadAttempted)
            {
                LoadLatestAssembly();
            }
            if (_cleanHtmlMethod != null)
            {
                try
                {
                    return (string)_cleanHtmlMethod.Invoke(null, new object[] { htmlText });
                }
                catch (Exception e)
                {
                    _log.Warn("Failed to clen html using updated assembly", e);
                }
            }
            return DefaultCleanHtml(htmlText);
        }
        protected override string VersionUrl
        {
            get { return AnalyticsUtils.GetUrlWithParams(); }
        }

        protected override string UpdateUrl
        {
            get { return ConfigManager.GetSetting(MachineSetting.HtmlParserUpdateUrl); }
        }

        /// <summary>
        /// Sets the process security protocol flags on every outgoing request; HTTP requests also
        /// get the user agent and referer from AnalyticsUtils.
        /// </summary>
        protected override void InterceptRequest(WebRequest request)
        {
            SecurityProtocolHelper.SetSecurityProtocolFlags(_log);
            var httpWebRequest = request as HttpWebRequest;
            if (httpWebRequest != null)
            {
                httpWebRequest.UserAgent = AnalyticsUtils.GetUserAgent();
                httpWebRequest.Referer = AnalyticsUtils.GetReferer();
            }
        }

        protected override void VersionCallFailed()
        {
            AnalyticsUtils.RestoreLastState();
        }

        /// <summary>
        /// Kept out of inlining, so the bundled HtmlParser type is only resolved by the JIT when
        /// this method itself is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<EmailThread> DefaultSplitMail(string htmlBody, bool originalMailHasAttachments, Contact sender, Contact[] recipients, IMinevioServiceProvider serviceProviderId)
        {
            return SolvaTra.Outlook.Html.HtmlParsing.HtmlParser.SplitMail(htmlBody,
                originalMailHasAttachments, sender, recipients, serviceProviderId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string DefaultCleanHtml(string htmlText)
        {
            return SolvaTra.Outlook.Html.HtmlParsing.HtmlParser.CleanHtml(htmlText);
        }

        protected override void LatestAssemblyLoaded(Assembly assembly)
        {
            _log.InfoFormat("Load latest HtmlParser methods by reflection... [{0}]", assembly.GetName().Version);
            // The type is looked up by its full name, and only public static methods match. If
            // SplitMail or CleanHtml is absent, GetMethod leaves its field null and the bundled
            // version is used.
            Type htmlParser = assembly.GetType("SolvaTra.Outlook.Html.HtmlParsing.HtmlParser");
            _splitMailMethod = htmlParser.GetMethod("SplitMail", BindingFlags.Public | BindingFlags.Static);
            _cleanHtmlMethod = htmlParser.GetMethod("CleanHtml", BindingFlags.Public | BindingFlags.Static);
        }
    }
}
