using SolvaTra.Common.Context;

namespace Office.Common.ContextEvents
{
    /// <summary>
    /// Asks for a new mail window with the given recipients, subject and HTML body.
    /// </summary>
    public class OpenNewMailEventArgs : SolvaTraContextEventArgs
    {
        public OpenNewMailEventArgs(string to, string subject, string htmlBody)
        {
            To = to;
            Subject = subject;
            HtmlBody = htmlBody;
        }

        public string To { get; private set; }

        public string Subject { get; private set; }

        public string HtmlBody { get; private set; }

        protected override string GetArgsString()
        {
            return string.Format("[To: {0}] [Subject: {1}]", To, Subject);
        }
    }
}
