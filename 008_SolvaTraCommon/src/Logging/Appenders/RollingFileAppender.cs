using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Logging.Appenders
{
    /// <summary>
    /// log4net's rolling file appender whose File may hold $APPDATA$ (the add-in's data folder) and
    /// whose FileNameExtension, when set, is appended to the file name.
    /// </summary>
    public class RollingFileAppender : log4net.Appender.RollingFileAppender
    {
        public override string File
        {
            get { return base.File; }
            set { base.File = value != null ? CommonUtils.FixLog4NetConfig(value) : null; }
        }

        public string FileNameExtension { get; set; }

        public override void ActivateOptions()
        {
            if (!string.IsNullOrEmpty(FileNameExtension) && File != null && !File.EndsWith("." + FileNameExtension))
            {
                base.File = File + "." + FileNameExtension;
            }
            base.ActivateOptions();
        }
    }
}
