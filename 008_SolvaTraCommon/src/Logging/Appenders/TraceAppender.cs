namespace SolvaTra.Common.Logging.Appenders
{
    /// <summary>
    /// log4net's trace appender under the name the add-in's logging configuration gives it.
    /// </summary>
    public class TraceAppender : log4net.Appender.TraceAppender
    {
    }
}
