/*
 * Declares shared types for the namespace: a delegate for command events, a logging contract, a
 * log level enumeration and a set of tool button sizes. The logging contract offers one pair of
 * methods per level, each taking a sender, a message and params arguments, with or without an
 * exception, plus general Log methods.
 */
using System;

namespace Orthogonal.TagCommon
{
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public interface ILogSink
    {
        event LogSinkEventHandler OnLog;
        void Info(object sender, string message, params object[] args);
        void Info(object sender, Exception ex, string message, params object[] args);
        void Warn(object sender, string message, params object[] args);
        void Warn(object sender, Exception ex, string message, params object[] args);
        void Error(object sender, string message, params object[] args);
        void Error(object sender, Exception ex, string message, params object[] args);
        void Fatal(object sender, string message, params object[] args);
        void Fatal(object sender, Exception ex, string message, params object[] args);
        void Debug(object sender, string message, params object[] args);
        void Debug(object sender, Exception ex, string message, params object[] args);
        void Trace(object sender, string message, params object[] args);
        void Trace(object sender, Exception ex, string message, params object[] args);

        /// <summary>
        /// Takes the level as a value, so it can stand in for any of the six named per-level pairs
        /// above.
        /// </summary>
        void Log(object sender, Exception ex, LogLevel level, string message, params object[] args);
        void Log(object sender, LogSinkEventArgs e);
    }

    /// <summary>
    /// Members have no explicit values, so they number 0 to 5 in declaration order; Debug and Trace
    /// come after Fatal in this numbering.
    /// </summary>
    public enum LogLevel
    {
        Info,
        Warn,
        Error,
        Fatal,
        Debug,
        Trace
    }

    /// <summary>
    /// Each member's integer value is its size, so (int)ToolButtonSize.Medium gives 32.
    /// </summary>
    public enum ToolButtonSize
    {
        Small = 16,
        Medium = 32,
        Large = 48
    }
}
