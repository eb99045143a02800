/*
 * Holds state shared across the tools: the placement status, the configuration variable names with
 * their cached values, and helpers to fetch the active model and close every bubble tool window.
 */
using Bentley.MstnPlatformNET;

namespace PlaceBubbleNote
	{
	public static class GlobalSettings
		{
		public static Toolstatus toolstatus;           //Tool status toggle for use with "stop" callbacks.

		public enum Toolstatus
			{
			/// <summary>
			/// First member is 0, the default of toolstatus, which the add-in treats as no tool
			/// active.
			/// </summary>
			bmd_unkown,
			point_1,
			point_2,
			bmd_define_3
			}

		internal static Bentley.DgnPlatformNET.DgnModel GetActiveDgnModel()
			{
			Bentley.DgnPlatformNET.DgnModel dgnmodel = Session.Instance.GetActiveDgnModel();

			return dgnmodel;
			}

		public static void CloseAllBubbleToolWindows()
			{
			PlaceBubbleNote.Bridge.Closewindow();
			PlaceBubbleNote.FDPlans.Closewindow();
			PlaceBubbleNote.Hydraulic.Closewindow();
			PlaceBubbleNote.Illumination.Closewindow();
			PlaceBubbleNote.Its.Closewindow();
			PlaceBubbleNote.Signals.Closewindow();
			PlaceBubbleNote.Signing.Closewindow();
			PlaceBubbleNote.Striping.Closewindow();
			PlaceBubbleNote.RwcirB.Closewindow();
			PlaceBubbleNote.RwcirP.Closewindow();
			PlaceBubbleNote.Seccor.Closewindow();
			}		
		
		public static string CfgVarName_xmlpath = "NORVERIO_XMLPATH";
		/// <summary>
		/// Empty means not yet read; the add-in's Run fills it.
		/// </summary>
		public static string CfgVarValue_xmlpath = "";

		public static string CfgVarName_xmlvallog = "NORVERIO_XMLVALLOG";
		public static string CfgVarValue_xmlvallog = "";

		}
	}
