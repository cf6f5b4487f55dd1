/*
 * Wraps a log4net ILogger so that each call names a source object and does no string work unless
 * the level is enabled. LoggerManager gives a new wrapper around the log4net logger for a type.
 * Every public overload funnels into the private Log, which checks the level, picks out an
 * exception, renders "source: message" through FormatMessage and sends a LoggingEvent.
 * FormatMessage formats with the nested LogFormatter.
 */
using System;
using System.Globalization;
using log4net;
using log4net.Core;

namespace EVDEVAN.Core.Log4Net
{
    /// <summary>
    /// Gives each class its logger.
    /// </summary>
    public static class LoggerManager
    {
        /// <summary>
        /// Builds a new wrapper on each call. It holds nothing but the log4net logger for the type,
        /// so a class can keep one and share it.
        /// </summary>
        public static EvdevanLogger GetLogger(Type type)
        {
            return new EvdevanLogger(LogManager.GetLogger(type).Logger);
        }
    }

    /// <summary>
    /// A log4net logger with the eight levels the products use, from Verbose (most) to Alert (least).
    /// Every call names its source (usually this, whose ToString is its unique id); a message is only
    /// formatted when its level is enabled.
    /// </summary>
    public class EvdevanLogger
    {
        private readonly ILogger el_logger;

        public EvdevanLogger(ILogger logger)
        {
            el_logger = logger;
        }

        public bool IsVerboseEnabled
        {
            get { return el_logger.IsEnabledFor(Level.Verbose); }
        }

        public bool IsTraceEnabled
        {
            get { return el_logger.IsEnabledFor(Level.Trace); }
        }

        public void Verbose(object source, string format, params object[] args) { Log(Level.Verbose, null, source, format, args); }
        /// <summary>
        /// The object becomes the whole message: with a null format, Log adds no ": " part.
        /// </summary>
        public void Verbose(object message) { Log(Level.Verbose, null, message, null, null); }

        public void Trace(object source, string format, params object[] args) { Log(Level.Trace, null, source, format, args); }

        public void Debug(object source, string format, params object[] args) { Log(Level.Debug, null, source, format, args); }
        /// <summary>
        /// The exception goes into the event's exception slot; the message is only the source's
        /// text.
        /// </summary>
        public void Debug(object source, Exception ex) { Log(Level.Debug, null, source, null, null, ex); }

        public void Info(object source, string format, params object[] args) { Log(Level.Info, null, source, format, args); }
        public void Info(object message) { Log(Level.Info, null, message, null, null); }

        public void Notice(object source, string format, params object[] args) { Log(Level.Notice, null, source, format, args); }
        public void Notice(int eventId, object source, string format, params object[] args) { Log(Level.Notice, eventId, source, format, args); }

        public void Warn(object source, string format, params object[] args) { Log(Level.Warn, null, source, format, args); }
        public void Warn(int eventId, object source, string format, params object[] args) { Log(Level.Warn, eventId, source, format, args); }

        public void Error(object source, string format, params object[] args) { Log(Level.Error, null, source, format, args); }
        public void Error(object source, Exception ex) { Log(Level.Error, null, source, null, null, ex); }
        public void Error(int eventId, object source, string format, params object[] args) { Log(Level.Error, eventId, source, format, args); }
        public void Error(object message) { Log(Level.Error, null, message, null, null); }

        public void Alert(object source, string format, params object[] args) { Log(Level.Alert, null, source, format, args); }
        public void Alert(object source, Exception ex) { Log(Level.Alert, null, source, null, null, ex); }
        public void Alert(int eventId, object source, string format, params object[] args) { Log(Level.Alert, eventId, source, format, args); }

        private void Log(Level level, int? eventId, object source, string format, object[] args, Exception ex = null)
        {
            // Returns before any formatting, so a disabled level costs only this check.
            if (!el_logger.IsEnabledFor(level))
                return;
            // A trailing exception among the format arguments ("failed with", ex) is logged as the exception.
            if (ex == null && args != null && args.Length > 0)
                ex = args[args.Length - 1] as Exception;
            // Convert.ToString turns a null source into an empty string, so a formatted message
            // then starts with ": ".
            string message = Convert.ToString(source, CultureInfo.InvariantCulture);
            if (format != null)
                message += ": " + FormatMessage(format, args);
            // Passing typeof(EvdevanLogger) as the stack boundary makes log4net report the caller
            // of this class as the location, not this wrapper.
            LoggingEvent logging_event = new LoggingEvent(typeof(EvdevanLogger), el_logger.Repository, el_logger.Name, level, message, ex);
            if (eventId.HasValue)
                logging_event.Properties["EventID"] = eventId.Value;
            el_logger.Log(logging_event);
        }

        private static string FormatMessage(string format, object[] args)
        {
            // With no arguments the format is not parsed at all, so braces such as "{{" or "{0}"
            // appear exactly as written.
            if (args == null || args.Length == 0)
                return format;
            try
            {
                return string.Format(LogFormatter.Instance, format, args);
            }
            catch (FormatException)
            {
                // A mismatched format does not throw out of the logging call. For example, "value
                // {2}" with the arguments 1 and 2 gives "value {2} [1, 2]".
                return format + " [" + string.Join(", ", args) + "]";
            }
        }

        /// <summary>
        /// Renders the products' own format items: "DumpHex" on a byte[], and any format an
        /// IFormattable (such as the queue types' "info" and "dump") understands.
        /// </summary>
        private class LogFormatter : IFormatProvider, ICustomFormatter
        {
            public static readonly LogFormatter Instance = new LogFormatter();

            /// <summary>
            /// string.Format asks for an ICustomFormatter. Returning this instance routes every
            /// format item, with or without a format string, through Format below.
            /// </summary>
            public object GetFormat(Type formatType)
            {
                return formatType == typeof(ICustomFormatter) ? this : null;
            }

            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                byte[] bytes = arg as byte[];
                // For example, {0:DumpHex} on the bytes 01 02 yields a line break, the offset
                // 0000: and " 01 02".
                if (bytes != null && format == "DumpHex")
                    return ArrayFormatter.Dump(bytes, ArrayFormatterFormat.Hexadecimal, bytes.Length);
                IFormattable formattable = arg as IFormattable;
                // Items without a format string skip this and fall through to plain conversion.
                if (formattable != null && format != null)
                {
                    try
                    {
                        // A type that rejects the format string throws FormatException. That is
                        // swallowed here, so the item still renders as plain text.
                        return formattable.ToString(format, CultureInfo.CurrentCulture);
                    }
                    catch (FormatException)
                    {
                    }
                }
                return Convert.ToString(arg, CultureInfo.CurrentCulture);
            }
        }
    }
}
