/*
 * Exposes static key-in entry points that each start one tool. Most pass the raw argument to a
 * window class's OpenWindow; PlaceRwcir instead builds an Rwcir and installs it with a cell name
 * and cell library taken from resources. The cache key-ins each create a fresh LegendCache and
 * start it with a category string, and ValidateXML runs a fresh XMLValidation over ALL.
 */
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET.InteropServices;

namespace PlaceBubbleNote
	{
	class Keyins
		{
		public static void PlaceSignals(string unparsed)
			{
				PlaceBubbleNote.Signals.OpenWindow(unparsed);
			}

		public static void PlaceITS(string unparsed)
			{
			PlaceBubbleNote.Its.OpenWindow(unparsed);
			}

		public static void PlaceIllumination(string unparsed)
			{
			PlaceBubbleNote.Illumination.OpenWindow(unparsed);
			}

		public static void PlaceBridge(string unparsed)
			{
			PlaceBubbleNote.Bridge.OpenWindow(unparsed);
			}

		public static void PlaceStriping(string unparsed)
			{
			PlaceBubbleNote.Striping.OpenWindow(unparsed);
			}

		public static void PlaceSigning(string unparsed)
			{
			PlaceBubbleNote.Signing.OpenWindow(unparsed);
			}

		public static void PlaceFDPlans(string unparsed)
			{
			PlaceBubbleNote.FDPlans.OpenWindow(unparsed);
			}

		public static void PlaceHydraulic(string unparsed)
			{
			PlaceBubbleNote.Hydraulic.OpenWindow(unparsed);
			}

		public static void PlaceSeccor(string unparsed)
			{
			PlaceBubbleNote.Seccor.OpenWindow(unparsed);
			}

		/// <summary>
		/// The argument is ignored here; the note uses the RwcirA cell, unlike PlaceRwcirB and
		/// PlaceRwcirP, which open windows.
		/// </summary>
		public static void PlaceRwcir(string unparsed)
			{
			Rwcir BubbleNote = new Rwcir();

			BubbleNote.InstallNewInstance(
				new BubbleNoteInfo
					{
					BubbleCellname = PlaceBubbleNote.Properties.Resources.RwcirA_Cellname
					},
				PlaceBubbleNote.Properties.Resources.cellib_SurveyMacros);
			}

		public static void PlaceRwcirB(string unparsed)
			{
			PlaceBubbleNote.RwcirB.OpenWindow(unparsed);
			}

		public static void PlaceRwcirP(string unparsed)
			{
			PlaceBubbleNote.RwcirP.OpenWindow(unparsed);
			}

		/// <summary>
		/// Passes ALL rather than one category; the argument is unused, as in every cache and
		/// validation key-in.
		/// </summary>
		public static void CreateCacheAll(string unparsed)
			{
				PlaceBubbleNote.LegendCache RunCache = new PlaceBubbleNote.LegendCache();
				RunCache.StartPlacement("ALL");
			}
		#region Keyins to create XML cache files for each tool key-in

		/// <summary>
		/// Each method below differs only in the upper-case category string handed to
		/// StartPlacement, and a new LegendCache is created per call.
		/// </summary>
		public static void CreateCacheSignals(string unparsed)
			{
			PlaceBubbleNote.LegendCache RunCache = new PlaceBubbleNote.LegendCache();
			RunCache.StartPlacement("SIGNALS");
			}

		public static void CreateCacheIts(string unparsed)
			{
			PlaceBubbleNote.LegendCache RunCache = new PlaceBubbleNote.LegendCache();
			RunCache.StartPlacement("ITS");
			}

		public static void CreateCacheIllumination(string unparsed)
			{
			PlaceBubbleNote.LegendCache RunCache = new PlaceBubbleNote.LegendCache();
			RunCache.StartPlacement("ILLUMINATION");
			}

		public static void CreateCacheBridge(string unparsed)
			{
			PlaceBubbleNote.LegendCache RunCache = new PlaceBubbleNote.LegendCache();
			RunCache.StartPlacement("BRIDGE");
			}

		public static void CreateCacheStriping(string unparsed)
			{
			PlaceBubbleNote.LegendCache RunCache = new PlaceBubbleNote.LegendCache();
			RunCache.StartPlacement("STRIPING");
			}

		public static void CreateCacheHydraulic(string unparsed)
			{
			PlaceBubbleNote.LegendCache RunCache = new PlaceBubbleNote.LegendCache();
			RunCache.StartPlacement("HYDRAULIC");
			}

		#endregion

		#region Keyins for XML validation

		/// <summary>
		/// Validation is started for ALL categories with a new engine each call.
		/// </summary>
		public static void ValidateXML(string unparsed)
			{
			PlaceBubbleNote.XMLValidation validationEngine = new PlaceBubbleNote.XMLValidation();
			validationEngine.StartValidation("ALL");
			}

		#endregion
		}
	}
