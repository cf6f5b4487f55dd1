/*
 * Builds display entries for logging levels, each pairing a level name with a tool tip taken from
 * a fixed table of eight level descriptions, optionally extended by caller text. The collection's
 * constructor turns two arrays of (level name, extra text) pairs into separate SMTP and trace
 * lists, keeping the order and any duplicates of the input arrays.
 */
using EVDEVAN.Core;
using System;
using System.Collections.Generic;

namespace EVDEVAN.Core.Log4Net
{
	public class Log4NetLevelInfo
	{
		private string l4nli_level_name;
		public string LevelName
		{
			get { return l4nli_level_name; }
		}
		private string l4nli_tool_tip;
		public string LevelToolTip
		{
			get { return l4nli_tool_tip; }
		}
		public Log4NetLevelInfo(string levelName, string toolTipBase, string toolTipExtra)
		{
			l4nli_level_name = levelName;
			// An extra text that is null or empty leaves the description alone; otherwise it is
			// joined with " - ", so ("Warn", "mail") gives the Warn description followed by " -
			// mail".
			if (string.IsNullOrEmpty(toolTipExtra) == true)
			{
				l4nli_tool_tip = toolTipBase;
			}
			else
			{
				l4nli_tool_tip = toolTipBase + " - " + toolTipExtra;
			}
		}
	}

	public class Log4NetLevelInfoCollection
	:
	Dictionary<string, string>
	{
		/// <summary>
		/// These levels come from a combination of several sources 
		///     http://msdn.microsoft.com/en-us/library/windows/desktop/dd996906.aspx
		///     http://www.w3.org/TR/2003/REC-syslog-protocol-20030302/
		///     https://tools.ietf.org/html/draft-ietf-syslog-protocol-01
		/// </summary>
		private static readonly Dictionary<string, string> l4nlic_levels = new Dictionary<string, string>(8)
		{
			{"Alert", "Enables only extremely serious errors that are most likely to affect the entire service."},
			{"Error", "Enables all errors including ones that are most likely to affect only a single connection or user."},
			{"Warn", "Provides slightly more information than the 'Error' level."},
			{"Notice", "Provides information about events that may be considered unexpected."},
			{"Info", "Provides minimal ongoing diagnostic information."},
			{"Debug", "Provides more diagnostic information than 'Info' without adversely affecting performance."},
			{"Trace", "Provides enough diagnostic information to debug most issues."},
			{"Verbose", "Produces excessive output and may adversely affect performance."}
		};

		/// <summary>
		/// Both arrays must be non-null, since each is walked with foreach.
		/// </summary>
		public Log4NetLevelInfoCollection(Tuple<string, string> [] smtpLevels, Tuple<string, string> [] traceLevels)
			: base()
		{
			l4nlic_smtp_levels = new List<Log4NetLevelInfo>();
			foreach (Tuple<string, string> smtp_level in smtpLevels)
			{
				// Item1 indexes the static table with its default case-sensitive comparer, so a
				// name outside the eight listed, or one spelled "warn", throws
				// KeyNotFoundException and aborts construction.
				l4nlic_smtp_levels.Add(new Log4NetLevelInfo(smtp_level.Item1, l4nlic_levels[smtp_level.Item1], smtp_level.Item2));
			}
			l4nlic_trace_levels = new List<Log4NetLevelInfo>();
			foreach (Tuple<string, string> trace_level in traceLevels)
			{
				l4nlic_trace_levels.Add(new Log4NetLevelInfo(trace_level.Item1, l4nlic_levels[trace_level.Item1], trace_level.Item2));
			}
		}

		private List<Log4NetLevelInfo> l4nlic_smtp_levels;
		public IList<Log4NetLevelInfo> SMTPLevels
		{
			get { return l4nlic_smtp_levels; }
		}
		private List<Log4NetLevelInfo> l4nlic_trace_levels;
		public IList<Log4NetLevelInfo> TraceLevels
		{
			get { return l4nlic_trace_levels; }
		}

	}
}
