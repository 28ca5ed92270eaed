/*
 * Static helpers for the add-in UI: placing forms, cleaning text, formatting dates and sizes,
 * running work on a control's UI thread, choosing icons for search results, hit-testing polygons,
 * and loading images and the help page. The methods share no state except the logger. Only
 * InvokeActionAsync and LoadAvaterImage post work to a UI thread with BeginInvoke. LoadAvaterImage
 * relies on DiskImageCache to find or download avatar files. LoadImageFromFile, ShowHelp and the
 * queued path of InvokeActionAsync log their failures instead of throwing them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CommonUI.GalleryImages;
using CommonUI.LightUi;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Config;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Logging;

namespace CommonUI
{
    public static class CommonUiUtils
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Regex _whiteSpace = new Regex(@"\s+");

        /// <summary>
        /// Centres the form over the given window (or the screen when there is none) and keeps it on screen.
        /// </summary>
        public static void CenterFormByWindow(this Form form, IntPtr ownerWindow)
        {
            // Control.FromHandle gives null for a window that is not a WinForms control of this
            // process, so a foreign owner window falls back to centring on the primary screen.
            var ownerControl = ownerWindow != IntPtr.Zero ? Control.FromHandle(ownerWindow) : null;
            // The owner's client area is turned into screen coordinates so it can be compared with
            // the screen's working area.
            var area = ownerControl != null
                ? ownerControl.RectangleToScreen(ownerControl.ClientRectangle)
                : Screen.PrimaryScreen.WorkingArea;
            // Screen.FromRectangle picks the screen holding the largest part of the area, so
            // clamping uses the monitor the owner is mostly on.
            var screen = Screen.FromRectangle(area).WorkingArea;
            // Example: area.Left 100, area.Width 800, form width 400 gives left = 100 + 400 / 2 =
            // 300.
            var left = area.Left + (area.Width - form.Width) / 2;
            var top = area.Top + (area.Height - form.Height) / 2;
            // Min keeps the right edge on screen and Max is applied last, so a form wider than the
            // screen keeps its left edge visible. Example: screen 0..1920, left 1700, width 400
            // gives Min(1700, 1520) = 1520.
            left = Math.Max(screen.Left, Math.Min(left, screen.Right - form.Width));
            top = Math.Max(screen.Top, Math.Min(top, screen.Bottom - form.Height));
            // Without Manual, WinForms would apply its own start position when the form is shown
            // and ignore Location.
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(left, top);
        }

        /// <summary>
        /// HTML entities decoded, and with singleLine every run of white space (line breaks too) made one space; trimmed.
        /// </summary>
        public static string CleanString(this string text, bool singleLine = true)
        {
            // Both null and empty give an empty string, so callers never receive null.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // Decoding comes before collapsing, so white space produced by entities is collapsed
            // as well.
            var result = System.Net.WebUtility.HtmlDecode(text);
            if (singleLine)
            {
                // Example: "a \r\n  b" becomes "a b".
                result = _whiteSpace.Replace(result, " ");
            }
            // The text is trimmed even when singleLine is false, so inner line breaks stay but the
            // outer ones go.
            return result.Trim();
        }

        /// <summary>
        /// Today: the time; yesterday: "Yesterday"; this week: the day name; else the short date.
        /// withTime adds the time to the older ones. No date (DateTime.MinValue): empty.
        /// </summary>
        public static string ToNiceDateString(this DateTime time, bool withTime = false)
        {
            if (time == DateTime.MinValue)
            {
                return string.Empty;
            }
            // Only Utc values are converted; Local and Unspecified values are taken as local time
            // already.
            var local = time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
            var today = DateTime.Today;
            var culture = CultureInfo.CurrentCulture;
            var timeText = local.ToString("t", culture);
            string day;
            // For today only the time is returned, and withTime has no effect.
            if (local.Date == today)
            {
                return timeText;
            }
            // The word is a fixed English literal, not taken from the culture.
            if (local.Date == today.AddDays(-1))
            {
                day = "Yesterday";
            }
            else if (local.Date > today.AddDays(-7) && local.Date < today)
            {
                // The range covers 2 to 6 days ago, because 1 day ago is caught above. Example: on
                // a Wednesday, the previous Friday (5 days back) shows its day name, while the
                // Wednesday 7 days back shows the short date.
                day = culture.DateTimeFormat.GetDayName(local.DayOfWeek);
            }
            else
            {
                // Dates a week or more old and future dates fall through to here.
                day = local.ToString("d", culture);
            }
            // Example with withTime: "Yesterday" plus the short time pattern of the current
            // culture.
            return withTime ? day + " " + timeText : day;
        }

        /// <summary>
        /// Runs the action on the control's UI thread without waiting for it, but only when the
        /// control is non-null and not disposed; otherwise the action is dropped silently.
        /// </summary>
        public static void InvokeActionAsync(this Control control, Action action)
        {
            if (control == null || control.IsDisposed)
            {
                return;
            }
            // BeginInvoke cannot be used before a handle exists, so the action runs at once on the
            // calling thread, and its exceptions reach the caller.
            if (!control.IsHandleCreated)
            {
                action();
                return;
            }
            control.BeginInvoke(new MethodInvoker(() =>
            {
                // An exception in a queued delegate would otherwise surface in the UI thread's
                // message loop; here it is only logged.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    _log.Error("Async action failed", ex);
                }
            }));
        }

        /// <summary>
        /// Stops the text box from beeping on Enter and Escape (keys it does not use).
        /// </summary>
        public static void FixPingInTextBox(TextBox textBox)
        {
            // Removing the handler before adding it keeps it attached once, however often this is
            // called; removing a handler that is not attached does nothing.
            textBox.KeyPress -= SuppressPing;
            textBox.KeyPress += SuppressPing;
        }

        /// <summary>
        /// The cast requires that this handler is attached only to TextBox instances.
        /// </summary>
        private static void SuppressPing(object sender, KeyPressEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Enter stays unhandled when AcceptsReturn is set, so a multiline box can still insert
            // line breaks.
            if (e.KeyChar == (char)Keys.Escape || (e.KeyChar == (char)Keys.Return && !textBox.AcceptsReturn))
            {
                e.Handled = true;
            }
        }

        public static string GetEntireCommunityText(string instanceName)
        {
            // Example: "Sales" gives "Entire Sales community".
            return string.IsNullOrEmpty(instanceName) ? "Entire community" : string.Format("Entire {0} community", instanceName);
        }

        public static string GetNiceSizeString(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            var unit = 0;
            // Dividing by 1024 stops once the size is below 1024 or TB is reached, so larger
            // values stay in TB. Example: 1536 gives 1.5 and "1.5 KB"; 1048576 gives "1 MB", since
            // "0.#" drops a zero decimal.
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            // Plain byte counts are printed exactly, without decimals. Example: 500 gives "500 B".
            // Negative values never enter the loop and end up here too.
            return unit == 0 ? string.Format("{0} {1}", bytes, units[0]) : string.Format(CultureInfo.CurrentCulture, "{0:0.#} {1}", size, units[unit]);
        }

        /// <summary>
        /// The product name of the running add-in: the product attribute of the entry assembly, or of this one.
        /// </summary>
        public static string GetProductName()
        {
            // GetEntryAssembly is null when managed code is hosted by an unmanaged process, so
            // this assembly is the second choice.
            foreach (var assembly in new[] { Assembly.GetEntryAssembly(), typeof(CommonUiUtils).Assembly })
            {
                if (assembly == null)
                {
                    continue;
                }
                // An assembly that lacks the attribute or has an empty product name moves the
                // search to the next assembly.
                var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
                if (product != null && !string.IsNullOrEmpty(product.Product))
                {
                    return product.Product;
                }
            }
            return Application.ProductName;
        }

        /// <summary>
        /// The small icon of a search result by its kind: mails, attachments (by the file's extension when
        /// the result names a file), appointments, contacts and people; anything else gets the "all" icon.
        /// </summary>
        public static GalleryImagePart GetSearchResultItemIcon(SearchResultItem item)
        {
            // item must not be null, because its Type is read at once.
            switch (item.Type)
            {
                case SocialDataTypes.Email:
                case SocialDataTypes.Mail:
                case SocialDataTypes.EmailItem:
                case SocialDataTypes.ConversationMail:
                case SocialDataTypes.TopMessages:
                case SocialDataTypes.EmailFirstRecipient:
                    return Common16Images.Email;
                case SocialDataTypes.Attachment:
                case SocialDataTypes.AttachmentItem:
                case SocialDataTypes.File:
                case SocialDataTypes.Doc:
                case SocialDataTypes.Document:
                    // Path.GetExtension keeps the dot, so "report.pdf" gives ".pdf", which is
                    // trimmed to "pdf". ExtensionsImages shows the "file" cell for an extension it
                    // does not know, and a title without an extension gets the plain attachment
                    // icon.
                    var extension = item.Title != null ? Path.GetExtension(item.Title) : null;
                    return string.IsNullOrEmpty(extension) ? Common16Images.Attachment : ExtensionsImages.GetImagePart(extension.TrimStart('.'));
                case SocialDataTypes.Appointment:
                case SocialDataTypes.AppointmentItem:
                case SocialDataTypes.EmailFirstRecipientAppoinment:
                case SocialDataTypes.Event:
                    return Common16Images.Appointment;
                case SocialDataTypes.Contact:
                case SocialDataTypes.MailContact:
                case SocialDataTypes.ContactFeed:
                case SocialDataTypes.User:
                    return Common16Images.Contact;
                default:
                    return Common16Images.All;
            }
        }

        /// <summary>
        /// Whether the point lies inside the polygon (even-odd rule).
        /// </summary>
        public static bool IsInPolygon(Point[] polygon, Point point)
        {
            var inside = false;
            // j trails i and starts at the last vertex, so each edge, including the closing one,
            // is tested once. An empty polygon gives false.
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                // The edge counts only when exactly one endpoint lies above the point's Y, which
                // also keeps the divisor non-zero. The crossing X is then computed in double.
                // Example: in the square (0,0),(10,0),(10,10),(0,10), the point (5,5) meets the
                // edges at X 0 and X 10, and only 5 < 10 toggles, giving inside = true.
                if ((polygon[i].Y > point.Y) != (polygon[j].Y > point.Y) &&
                    point.X < (double)(polygon[j].X - polygon[i].X) * (point.Y - polygon[i].Y) / (polygon[j].Y - polygon[i].Y) + polygon[i].X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Shows the avatar from the cache, or downloads it into the cache and then shows it; the image
        /// keeps its default meanwhile and when the download fails.
        /// </summary>
        public static void LoadAvaterImage(string url, LightImageDefault image, DiskImageCache imageCache)
        {
            Uri uri;
            // An empty or non-absolute address clears the primary image, and no download is tried.
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                image.SetPrimaryImage(null);
                return;
            }
            // A file URI is used as a local path. Without a cache, the address is handed to the
            // image as it is.
            if (uri.IsFile || imageCache == null)
            {
                image.SetPrimaryImage(uri.IsFile ? uri.LocalPath : url);
                return;
            }
            var cached = imageCache.GetImageFromCache(uri);
            if (cached != null)
            {
                image.SetPrimaryImage(cached);
                return;
            }
            // The image is cleared before the download starts, so only the downloaded file later
            // replaces it.
            image.SetPrimaryImage(null);
            // The host is read before the download starts and is used afterwards to get back onto
            // its UI thread.
            var host = image.GetParentControl();
            imageCache.DownloadImageToCacheAsync(uri, (path, error, canceled) =>
            {
                // Failed or canceled downloads are ignored without logging.
                if (path == null || error != null || canceled)
                {
                    return;
                }
                Action apply = () =>
                {
                    // The image may have been disposed while the download ran.
                    if (!image.IsDisposed)
                    {
                        image.SetPrimaryImage(path);
                        image.InvalidateUi();
                    }
                };
                // The callback runs on whatever thread the cache calls back on. It is posted to
                // the host only while the host has a live handle; otherwise it is applied on that
                // thread.
                if (host != null && host.IsHandleCreated && !host.IsDisposed)
                {
                    host.BeginInvoke(apply);
                }
                else
                {
                    apply();
                }
            });
        }

        /// <summary>
        /// The image in the file, read into memory so the file stays free; null when it cannot be read.
        /// </summary>
        public static Image LoadImageFromFile(string path)
        {
            // A missing file returns null without a log entry; only read or decode failures are
            // logged.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                var data = File.ReadAllBytes(path);
                // The memory stream is left open because a GDI+ image needs its source stream for
                // the image's whole lifetime.
                return Image.FromStream(new MemoryStream(data));
            }
            catch (Exception ex)
            {
                _log.Warn("Cannot load image " + path, ex);
                return null;
            }
        }

        /// <summary>
        /// Opens the help page set in the machine settings (HelpUrl).
        /// </summary>
        public static void ShowHelp()
        {
            // A missing or empty setting only logs a warning, and nothing is opened.
            var url = ConfigManager.GetSetting(MachineSetting.HelpUrl);
            if (string.IsNullOrEmpty(url))
            {
                _log.Warn("No HelpUrl machine setting; help not shown");
                return;
            }
            try
            {
                // Process.Start hands the URL to the shell. Any exception is logged and never
                // reaches the caller.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot open help " + url, ex);
            }
        }
    }
}
