using System;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects.Documents;

namespace CommonUI.Files
{
    /// <summary>
    /// Asks the handler of PublishNewForm.ValidatePublish to check the data with the server; it answers
    /// through Canceled, Error, ServerValidationResult and ValidationPassed.
    /// </summary>
    public class PublishValidationArgs
    {
        public PublishValidationArgs(IMinevioServiceProvider provider, PublishData publishData)
        {
            Provider = provider;
            PublishData = publishData;
        }

        public IMinevioServiceProvider Provider { get; private set; }

        public PublishData PublishData { get; private set; }

        public bool Canceled { get; set; }

        public Exception Error { get; set; }

        public PublishValidationResult ServerValidationResult { get; set; }

        public bool ValidationPassed { get; set; }
    }
}
