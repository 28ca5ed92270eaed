/*
 * Holds the subject and .msg file path of an email; the constructor asserts the file exists, while
 * the subject may be null.
 */
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace EltaRel.UI.Producteev
{
   public class AttachedEmail
   {
      /// <param name="subject">
      /// The mail subject. Might be null.
      /// </param>
      public AttachedEmail( string subject, string msgFileName )
      {
         ArgChecker.AssertFileExist( msgFileName, "msgFileName" );
         this.MsgFileName = msgFileName;
         this.Subject = subject;
      }

      public string Subject { get; private set; }
      public string MsgFileName { get; private set; }
   }
}
