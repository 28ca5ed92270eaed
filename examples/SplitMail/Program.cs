/*
 * A command-line example: reads an HTML mail file, splits the thread with HtmlParser.SplitMail
 * using an optional sender email and name, then prints each part's sender and its plain text.
 */
using System;
using System.IO;
using System.Net;
using HtmlAgilityPack;
using SolvaTra.Common.Objects;
using SolvaTra.Outlook.Html.HtmlParsing;

namespace SplitMail
{
    /// <summary>
    /// Splits the HTML mail thread in the given file and prints each message, newest first.
    /// Usage: SplitMail.exe mail.html [sender-email [sender-name]]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                // Without a file argument, the usage goes to standard error and the exit code is
                // 1.
                Console.Error.WriteLine("Usage: SplitMail.exe mail.html [sender-email [sender-name]]");
                return 1;
            }

            // Missing arguments become null, so passing only the file gives a Contact with no
            // email and no name.
            var sender = new Contact(args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null);
            var threads = HtmlParser.SplitMail(File.ReadAllText(args[0]), false, sender, new Contact[0]);
            for (var i = 0; i < threads.Count; i++)
            {
                var document = new HtmlDocument();
                // Each part's HTML is parsed so InnerText drops the tags; HtmlDecode then turns
                // entities such as &amp; into characters before trimming.
                document.LoadHtml(threads[i].HtmlBody);
                Console.WriteLine("--- {0}: {1}", i + 1, threads[i].Sender);
                Console.WriteLine(WebUtility.HtmlDecode(document.DocumentNode.InnerText).Trim());
            }

            // Returns 0 even when the split yields no parts.
            return 0;
        }
    }
}
