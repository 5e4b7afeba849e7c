// Stand-in for the shared logging library: hpLog hands each entry to its listeners, and each
// listener writes the entries at or above its own level, to System.Diagnostics.Trace, to a file, or
// to a stand-in of the system event log (a file per log, see LogListenerEvent).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace HP.Mobile.Shared
{
    /// <summary>
    /// Entry levels, lowest first; a listener at NONE takes every entry.
    /// </summary>
    public enum Level
    {
        NONE,
        Trace,
        Verbose,
        Warning,
        Error
    }

    public abstract class LogListener
    {
        private readonly Level minLevel;

        protected LogListener(Level level)
        {
            minLevel = level;
        }

        internal void Log(Level level, string sMessage)
        {
            if (level >= minLevel)
            {
                Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + sMessage);
            }
        }

        protected abstract void Write(string sEntry);

        /// <summary>
        /// Appends one line; a log that can't be written loses the entry rather than failing
        /// the caller.
        /// </summary>
        protected static void AppendLine(string sPath, string sLine)
        {
            try
            {
                lock (typeof(LogListener))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(sPath));
                    File.AppendAllText(sPath, sLine + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    public class LogListenerTrace : LogListener
    {
        public LogListenerTrace(Level level) : base(level)
        {
        }

        protected override void Write(string sEntry)
        {
            Trace.WriteLine(sEntry);
        }
    }

    /// <summary>
    /// Writes to the file sFileName in the folder sFolder of the common application data folder
    /// (/usr/share under Mono). The two setting names are kept for the real library's overrides.
    /// </summary>
    public class LogListenerFile : LogListener
    {
        private readonly string sPath;

        public LogListenerFile(Level level, string sFolder, string sMinLevelSetting, string sFileName, string sMaxSizeSetting)
            : base(level)
        {
            sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), sFolder, sFileName);
        }

        protected override void Write(string sEntry)
        {
            AppendLine(sPath, sEntry);
        }
    }

    /// <summary>
    /// Stand-in for the system event log: the log sLogName is the readable file
    /// EventLog/&lt;sLogName&gt;.log in the common application data folder, each entry headed by its
    /// source.
    /// </summary>
    public class LogListenerEvent : LogListener
    {
        private readonly string sSource;
        private readonly string sPath;

        public LogListenerEvent(Level level, string sSource, string sLogName, string sMinLevelSetting, string sMaxSizeSetting)
            : base(level)
        {
            this.sSource = sSource;
            sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EventLog", sLogName + ".log");
        }

        protected override void Write(string sEntry)
        {
            AppendLine(sPath, sSource + ": " + sEntry);
        }
    }

    public class hpLog
    {
        public List<LogListener> Listeners { get; } = new List<LogListener>();

        public void TraceIn(string sFormat = null, params object[] args)
        {
            Write(Level.Trace, "Enter " + new StackFrame(1).GetMethod().Name + " " + Format(sFormat, args));
        }

        public void TraceOut(string sFormat = null, params object[] args)
        {
            Write(Level.Trace, "Leave " + new StackFrame(1).GetMethod().Name + " " + Format(sFormat, args));
        }

        public void Verbose(string sFormat, params object[] args)
        {
            Write(Level.Verbose, Format(sFormat, args));
        }

        public void Warning(string sFormat, params object[] args)
        {
            Write(Level.Warning, Format(sFormat, args));
        }

        public void Error(string sFormat, params object[] args)
        {
            Write(Level.Error, Format(sFormat, args));
        }

        private static string Format(string sFormat, object[] args)
        {
            return args.Length == 0 ? sFormat : String.Format(sFormat, args);
        }

        private void Write(Level level, string sMessage)
        {
            foreach (LogListener listener in Listeners.ToArray())
            {
                listener.Log(level, sMessage);
            }
        }
    }
}
