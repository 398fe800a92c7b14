using System;

namespace Orthogonal.TagCommon
{
    /// <summary>
    /// Log event handler.
    /// </summary>
    public delegate void LogSinkEventHandler(object sender, LogSinkEventArgs e);

    /// <summary>
    /// Log sink that mimics ILog.
    /// </summary>
    public class LogSink : ILogSink
    {
        /// <summary>
        /// Event that fires for a log entry.
        /// </summary>
        public event LogSinkEventHandler OnLog;

        /// <summary>
        /// Allocate.
        /// </summary>
        public LogSink()
        { }
        /// <summary>
        /// Logs an INFO level message.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Info(object sender, string message, params object[] args)
        {
            // Every level overload forwards to Log with its own level. The variants differ only in
            // whether an exception is passed. The exception travels in the event args and is not
            // added to the message text.
            Log(sender, null, LogLevel.Info, message, args);
        }

        /// <summary>
        /// Logs an INFO level message associated with an exception object.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Info(object sender, Exception ex, string message, params object[] args)
        {
            Log(sender, ex, LogLevel.Info, message, args);
        }
        /// <summary>
        /// Logs a WARN level message.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Warn(object sender, string message, params object[] args)
        {
            Log(sender, null, LogLevel.Warn, message, args);
        }

        /// <summary>
        /// Logs a WARN level message associated with an exception object.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Warn(object sender, Exception ex, string message, params object[] args)
        {
            Log(sender, ex, LogLevel.Warn, message, args);
        }


        /// <summary>
        /// Logs an ERROR level message.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Error(object sender, string message, params object[] args)
        {
            Log(sender, null, LogLevel.Error, message, args);
        }

        /// <summary>
        /// Logs an ERROR level message associated with an exception object.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Error(object sender, Exception ex, string message, params object[] args)
        {
            Log(sender, ex, LogLevel.Error, message, args);
        }

        /// <summary>
        /// Logs a FATAL level message.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Fatal(object sender, string message, params object[] args)
        {
            Log(sender, null, LogLevel.Fatal, message, args);
        }

        /// <summary>
        /// Logs a FATAL level message associated with an exception object.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Fatal(object sender, Exception ex, string message, params object[] args)
        {
            Log(sender, ex, LogLevel.Fatal, message, args);
        }

        /// <summary>
        /// Logs a DEBUG level message.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Debug(object sender, string message, params object[] args)
        {
            Log(sender, null, LogLevel.Debug, message, args);
        }

        /// <summary>
        /// Logs a DEBUG level message associated with an exception object.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Debug(object sender, Exception ex, string message, params object[] args)
        {
            Log(sender, ex, LogLevel.Debug, message, args);
        }

        /// <summary>
        /// Logs a TRACE level message.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Trace(object sender, string message, params object[] args)
        {
            Log(sender, null, LogLevel.Trace, message, args);
        }

        /// <summary>
        /// Logs a TRACE level message associated with an exception object.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Trace(object sender, Exception ex, string message, params object[] args)
        {
            Log(sender, ex, LogLevel.Trace, message, args);
        }

        /// <summary>
        /// Logs a custom level message with an optional exception object.
        /// Fires the OnLog event with arguments.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="ex">The optional exception object.</param>
        /// <param name="level">The message level.</param>
        /// <param name="message">A message.</param>
        /// <param name="args">A list of arguments.</param>
        public void Log(object sender, Exception ex, LogLevel level, string message, params object[] args)
        {
            // Nothing is formatted when there is no subscriber. With no handler, the message and
            // args are never parsed, so a bad format string goes unnoticed until someone
            // subscribes.
            if (OnLog != null) {
                // string.Format throws FormatException when a placeholder index exceeds the args.
                // Example: "{0} of {1}" with args 3 and 5 gives "3 of 5".
                string s = string.Format(message, args);
                // Handlers run synchronously on the logging thread in subscription order. An
                // exception from one reaches the caller and skips later handlers.
                OnLog(sender, new LogSinkEventArgs(s, ex, level));
            }
        }

        /// <summary>
        /// Logs a status message object.  Usually used for relaying sub-objects.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The LogSinkEventArgs to relay.</param>
        public void Log(object sender, LogSinkEventArgs e)
        {
            // The relayed text is already formatted, so it is passed on as it is. The sender given
            // here replaces the original one.
            if (OnLog != null) OnLog(sender, new LogSinkEventArgs(e.Message, e.Ex, e.Level));
        }

    }
}
