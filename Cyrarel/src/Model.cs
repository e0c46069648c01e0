/*
 * Keeps process-wide state in one static class: settings, test inputs, collected diagnostic
 * results and report output, which other code reads and writes through static properties. The
 * static constructor creates every result and concern list once, so callers add to these get-only
 * lists rather than replace them. Properties with no initializer, such as Plan and
 * RunningBlacklistedProcesses, stay null until assigned, and the computed flags that read them
 * throw if read first.
 */
using IPerfWrapper;
using Cyrarel.Machine;
using Cyrarel.Net;
using Cyrarel.Plans;
using Cyrarel.Servers;
using Microsoft.WindowsAPICodePack.Taskbar;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Cyrarel
{
	namespace MVC
	{
		public static class Model
		{
			//VM
			public static int ProgressBarMaximum { get; set; } = Globals.PROGRESSBAR_MAXIMUM;
			public static bool DiagnosticsIsRunning { get; set; } = true;

			public static Font HeaderFont { get; }
			public static Font DefaultFont { get; }
			public static string Version { get; }

			//NM
			public static TaskbarManager TaskbarManager { get; set; }
			public static DateTime TestStart { get; set; }
			public static DateTime TestEnd { get; set; }
			public static string TicketNumber { get; set; }
			public static string ContactEmail { get; set; }
			public static Server TestingServer { get; set; }
			public static Plan Plan { get; set; }
			/// <summary>
			/// True when either bandwidth is null; a plan with download set but upload null counts
			/// as DSL. Plan must be assigned before this is read.
			/// </summary>
			public static bool IsDSLConnection { get { return Plan.DownloadBandwidth == null || Plan.UploadBandwidth == null; } }
			public static string[] CustomServers { get; set; } = new string[0];
			/// <summary>
			/// CustomServers starts as an empty array, so this is false rather than a null error
			/// before any custom servers are set.
			/// </summary>
			public static bool IncludeCustomServers { get { return CustomServers.Length > 0; } }
			public static bool IncludePathping { get; set; } = false;

			//DM
			public static string AutoTuningLevel { get; set; }
			public static NIC CurrentActiveNIC { get; set; }
			public static List<RunningProcessCollection> RunningBlacklistedProcesses { get; set; }

			/// <summary>
			/// Needs RunningBlacklistedProcesses assigned first, since it has no initializer.
			/// </summary>
			public static bool BlacklistedProcessesRunning { get { return RunningBlacklistedProcesses.Count > 0; } }

			public static IPerfResult TCPDownloadBandwidth { get; set; }
			public static IPerfResult TCPUploadBandwidth { get; set; }

			public static IPerfResult UDPDownloadBandwidth { get; set; }
			public static IPerfResult UDPUploadBandwidth { get; set; }

			public static List<Diagnostics.PingResult> PingTests { get; }
			public static List<Diagnostics.TracerouteResult> TracerouteTests { get; }
			public static List<PathPingResult> PathPingTests { get; }
			public static List<Diagnostics.PingResult> CustomPingTests { get; }
			public static List<Diagnostics.TracerouteResult> CustomTracerouteTests { get; }
			public static List<PathPingResult> CustomPathPingTests { get; }


			//HSDM
			public static bool TestMode { get; set; } = false;
			public static string FullResultsHTML { get; set; }
			public static string FullResultsPath { get; set; }
			public static List<Diagnostics.Analysis.Concern> Concerns { get; }

			/// <summary>
			/// Runs once, before the first use of any member, after the property initializers
			/// above.
			/// </summary>
			static Model()
			{
				PingTests = new List<Diagnostics.PingResult>();
				TracerouteTests = new List<Diagnostics.TracerouteResult>();
				PathPingTests = new List<PathPingResult>();
				CustomPingTests = new List<Diagnostics.PingResult>();
				CustomTracerouteTests = new List<Diagnostics.TracerouteResult>();
				CustomPathPingTests = new List<PathPingResult>();

				Concerns = new List<Diagnostics.Analysis.Concern>();

				HeaderFont = new Font("Microsoft Sans Serif", 12.5F, FontStyle.Bold, GraphicsUnit.Point);
				DefaultFont = new Font("Microsoft Sans Serif", 8.5F, FontStyle.Regular, GraphicsUnit.Point);
				// Reads the product version from the file of the running assembly, so the value
				// depends on the version resource the build put in it.
				Version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
			}
		}
	}
}
