/*
 * Builds a note placement window that reads Bridge.xml into four shared DataTables in
 * NORVERIO_PLACEMENT and then cascades three combo boxes (note type, category, note), all limited
 * to discipline code 'BRD'. Each note selection copies the note row and its matching bubble row
 * into one shared BubbleNoteInfo and passes it with the bridge cell library to
 * PlaceCell.InstallNewInstance. Brace tokens such as {default=Label} in the top line or note body
 * become up to three editable text boxes, and each edit rebuilds the text from the stored template
 * and installs again. OpenWindow keeps at most one window in s_window3, and OnClosed resets the
 * tables and clears that slot. Window_Loaded must fill the tables before it sets the selected
 * indexes, because those settings start the cascade.
 */
namespace PlaceBubbleNote
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Windows;
	using System.Windows.Controls;
	using System.Xml.Serialization;
	using System.IO;
	using Bentley.Interop.MicroStationDGN;
	using Bentley.MstnPlatformNET.WPF;
	using PlaceBubbleNote;
	using System.Text.RegularExpressions;
	//*******************************************************************************************
	// type : Bridge class
	// purpose : Main class to load the data from Bridge xml and it will Process the
	// placing principle cell and parent-child cells according to the user input.
	//*******************************************************************************************
	public partial class Bridge : Window
	{
		// object creation
		private static Bridge s_window3;
		/// <summary>
		/// Root object deserialized from Bridge.xml; only LoadNotes reads it, to fill the tables.
		/// </summary>
		private NORVERIO_DEF NORVERIOXmlData3;
		/// <summary>
		/// One PlaceCell is used by every handler, and each install passes it the same
		/// bubblenoteInfo3 instance.
		/// </summary>
		private PlaceCell GetPlaceCell3 = new PlaceCell();
		/// <summary>
		/// Shared placement settings that the selection, checkbox and text handlers change before
		/// each install; when no note row matches a selection, values from the previous note stay
		/// in it.
		/// </summary>
		private BubbleNoteInfo bubblenoteInfo3 = new BubbleNoteInfo();
		/// <summary>
		/// Created and attached in the constructor, then detached and disposed in OnClosed.
		/// </summary>
		WPFInteropHelper m_wndHelper3;

		// Filters and required variables.
		public string discFilter = string.Empty;
		/// <summary>
		/// DataTable.Select expressions built from each other: categoryFilter contains
		/// noteTypeFilter, which already holds discFilter, so the discipline term repeats; ANDing a
		/// duplicate term selects the same rows.
		/// </summary>
		public string noteTypeFilter = string.Empty;
		public string categoryFilter = string.Empty;
		/// <summary>
		/// Hold the default text taken from the part of a brace token before '='; default_Notetext
		/// ends up with the default of the last body token handled.
		/// </summary>
		public string default_Notetext = string.Empty;
		public string default_Code1 = string.Empty;
		/// <summary>
		/// Taken from the first BRD row in LoadNotes and opened by cmd_Help.
		/// </summary>
		string helpURL = string.Empty;
		/// <summary>
		/// Untouched templates that still contain their brace tokens, so every text edit
		/// substitutes into a fresh copy instead of into text that was already replaced.
		/// </summary>
		string originalCode1Line = string.Empty;
		string originalNoteLine = string.Empty;
		List<string> strToReplace = new List<string>();
		/// <summary>
		/// Up to three brace tokens in the order found, top line first and then note body; slot i
		/// is filled from textBox, textBox1 and textBox2 in that order.
		/// </summary>
		List<string> NoteStrToReplace = new List<string>();
		/// <summary>
		/// Set by Closewindow so that OnClosed skips StartDefaultCommand; OnClosed clears it again.
		/// </summary>
		public static bool _disableClose = false;
		/// <summary>
		/// True when the top line holds a token, in which case slot 0 and textBox edit Code1
		/// instead of the note body.
		/// </summary>
		public static bool isTopLineVar = false;
		/// <summary>
		/// Set by the matching text handlers and cleared on every note selection.
		/// </summary>
		public static bool TxtChangeSeq = false, TxtChangeSeq1 = false, TxtChangeSeq2 = false;
		//*******************************************************************************************

		//*******************************************************************************************
		// type : OnClosed()
		// purpose : Set the tools status and close xml files.
		//*******************************************************************************************
		protected override void OnClosed(EventArgs e)
		{
			GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;
			// The default command restarts only when the close did not come through Closewindow.
			if (!_disableClose)
				AppAddin.ComApp.CommandState.StartDefaultCommand();
			_disableClose = false;
			// DataTable.Reset drops the column schema as well as the rows, so LoadNotes has to
			// re-create the columns before it adds rows.
			NORVERIO_PLACEMENT.NORVERIO_DATA.Reset();//For bridge.xml
			NORVERIO_PLACEMENT.BBL_DATA.Reset();//For bridge.xml
			NORVERIO_PLACEMENT.CALLOUT_DATA.Reset();//For bridge.xml
			NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Reset();//For bridge.xml
			base.OnClosed(e);
			// The interop helper is released after base.OnClosed has run.
			m_wndHelper3.Detach();
			m_wndHelper3.Dispose();
			// Clearing the static slot lets the next OpenWindow call create a new window.
			s_window3 = null;
		}
		//*******************************************************************************************

		//*******************************************************************************************
		// type : Bridge(): Constructor
		// purpose : Attach base window.
		//*******************************************************************************************
		public Bridge()
		{
			// Other bubble tool windows are closed before this one is built.
			GlobalSettings.CloseAllBubbleToolWindows();
			InitializeComponent();
			m_wndHelper3 = new WPFInteropHelper(this);
			// Hosts the WPF window under the MicroStation add-in with the given title.
			m_wndHelper3.Attach(AppAddin.MyAddin, true, "Place Note Bridge");
		}
		//*******************************************************************************************

		//*******************************************************************************************
		// type : OpenWindow().
		// purpose : Open Bridge UI window.
		//*******************************************************************************************
		public static void OpenWindow(string unparsed)
		{
			// While a window is open, later calls do nothing and do not bring the existing window
			// forward.
			if (s_window3 == null)
			{
				s_window3 = new Bridge();
				s_window3.Show();
			}
		}
		//*******************************************************************************************

		//*******************************************************************************************
		// type : Closewindow()
		// purpose : Close Bridge UI window.
		//*******************************************************************************************
		public static void Closewindow()
		{

			// The flag check stops a second Closewindow call from closing the window again while a
			// close is under way.
			if (s_window3 != null && (!_disableClose))
			{
				// Set before Close, because OnClosed runs inside Close and must already see it.
				_disableClose = true;
				s_window3.Close();
			}
		}
		//*******************************************************************************************

		//*******************************************************************************************
		// type : Window_Loaded()
		// purpose : Set the default values to the combobox.
		//*******************************************************************************************
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The combo items must exist before the indexes are set; setting an index raises
			// SelectionChanged, which fills the next combo down the chain.
			LoadNotes();
			this.cmbNoteType.SelectedIndex = 0;
			this.cmbCategory.SelectedIndex = 0;
			// If this changes the note selection, CmbNote_SelectionChanged runs and installs the
			// first note's cell.
			this.cmbNote.SelectedIndex = 0;
		}
		//*******************************************************************************************

		//*******************************************************************************************
		// type : LoadNotes()
		// purpose : Load the values from the XML.
		//*******************************************************************************************
		void LoadNotes()
		{
			XmlSerializer deserializerNORVERIO = new XmlSerializer(typeof(NORVERIO_DEF));
			// The file name is appended directly, so the configured path must already end with a
			// directory separator; a missing file or bad XML raises an exception here that is not
			// caught.
			using (TextReader tr = new StreamReader(GlobalSettings.CfgVarValue_xmlpath.ToString()
				+ "Bridge.xml"))
			{
				object objectNORVERIO = deserializerNORVERIO.Deserialize(tr);
				NORVERIOXmlData3 = (NORVERIO_DEF)objectNORVERIO;
			}

			// Create dataTable data.
			NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();
			NORVERIO_PLACEMENT.BBL_DATA.Clear();
			NORVERIO_PLACEMENT.CALLOUT_DATA.Clear();
			NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Clear();

			// Columns are created after the tables are cleared; this order is needed after
			// OnClosed has reset the tables.
			NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
			NORVERIO_PLACEMENT.Create_BBL_TabColumns();
			NORVERIO_PLACEMENT.Create_CALLOUT_TabColumns();
			NORVERIO_PLACEMENT.Create_DISC_NTYPE_TabColumns();

			// First pass: one DISC_NTYPE row per discipline and note type pair. For example, two
			// disciplines with 3 and 1 note types give 4 rows.
			for (int ks = 0; ks < NORVERIOXmlData3.DISCIPLINES.Count(); ks++)
			{
				NORVERIO_DEFDISCIPLINE discipline = NORVERIOXmlData3.DISCIPLINES[ks];

				// Note_Type details.
				for (int js = 0; js < discipline.NOTE_TYPES.Count(); js++)
				{
					NORVERIO_DEFDISCIPLINENOTE_TYPE noteType = discipline.NOTE_TYPES[js];
					var DISC_NTYPE = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.NewRow();
					DISC_NTYPE["DISC_CODE"] = discipline.CODE;
					DISC_NTYPE["DISC_NAME"] = discipline.NAME;
					DISC_NTYPE["DISC_DESC"] = discipline.DESCRIPTION;
					DISC_NTYPE["DISC_HELPURL"] = discipline.HELP_URL;
					DISC_NTYPE["NTYPE_CODE"] = noteType.CODE;
					DISC_NTYPE["NTYPE_NAME"] = noteType.NAME;
					DISC_NTYPE["NTYPE_DESC"] = noteType.DESCRIPTION;
					DISC_NTYPE["NTYPE_MENU"] = noteType.MENU;
					DISC_NTYPE["NTYPE_LEGEND"] = noteType.LEGEND;
					NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows.Add(DISC_NTYPE);
				}
			}

			// Combine details
			foreach (DataRow dr in NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows)
			{
				// Second pass: for each discipline/note type row, every discipline with the same
				// CODE is scanned, and each note definition type whose NOTE_TYPE_CODE matches adds
				// one NORVERIO_DATA row, so one NOTE_DEF can give several rows.
				for (int ks = 0; ks < NORVERIOXmlData3.DISCIPLINES.Count(); ks++)
				{
					if (NORVERIOXmlData3.DISCIPLINES[ks].CODE == dr["DISC_CODE"].ToString())
					{
						NORVERIO_DEFDISCIPLINE discipline = NORVERIOXmlData3.DISCIPLINES[ks];
						for (int js = 0; js < discipline.CATEGORIES.Count(); js++)
						{
							NORVERIO_DEFDISCIPLINECATEGORY category = discipline.CATEGORIES[js];

							for (int bl = 0; bl < category.NOTE_DEFS.Count(); bl++)
							{
								NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEF notedef = category.NOTE_DEFS[bl];
								for (int sl = 0; sl < notedef.NOTE_DEF_TYPES.Count(); sl++)
								{
									NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEFNOTE_DEF_TYPE notedeftype = notedef.NOTE_DEF_TYPES[sl];
									if (notedeftype.NOTE_TYPE_CODE == dr["NTYPE_CODE"].ToString())
									{
										var NORVERIO = NORVERIO_PLACEMENT.NORVERIO_DATA.NewRow();
										NORVERIO["DISC_CODE"] = dr["DISC_CODE"].ToString();
										NORVERIO["DISC_NAME"] = dr["DISC_NAME"].ToString();
										NORVERIO["DISC_DESC"] = dr["DISC_DESC"].ToString();
										NORVERIO["DISC_HELPURL"] = dr["DISC_HELPURL"].ToString();
										NORVERIO["NTYPE_CODE"] = dr["NTYPE_CODE"].ToString();
										NORVERIO["NTYPE_NAME"] = dr["NTYPE_NAME"].ToString();
										NORVERIO["NTYPE_DESC"] = dr["NTYPE_DESC"].ToString();
										NORVERIO["NTYPE_MENU"] = dr["NTYPE_MENU"].ToString();
										NORVERIO["NTYPE_LEGEND"] = dr["NTYPE_LEGEND"].ToString();
										// Entity text left in category fields is turned back into
										// characters.
										NORVERIO["CAT_CODE"] = (category.CODE).Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
										NORVERIO["CAT_NAME"] = (category.NAME).Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
										NORVERIO["CAT_DESC"] = (category.DESCRIPTION).Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
										NORVERIO["BUBBLE_CODE"] = notedeftype.BUBBLE_CODE;
										NORVERIO["NOTE_PREPEND"] = notedef.PREPEND;
										NORVERIO["NOTE_JUST"] = notedef.NOTE_JUSTIFICATION;
										NORVERIO["NOTE_TOP_LINE"] = notedef.TOP_LINE;
										NORVERIO["NOTE_BOTTOM_LINE"] = notedef.BOTTOM_LINE;
										NORVERIO["NOTE_LINE_COUNT"] = notedef.NOTE.Count();
										// Builds the display and lookup key. For TOP_LINE "A1" and
										// NOTE ["X","Y"], an empty BOTTOM_LINE gives "A1: X | Y"
										// and BOTTOM_LINE "B" gives "A1/B: X | Y"; a null
										// BOTTOM_LINE takes the else branch and gives "A1/: X |
										// Y".
										string note = string.Join(" | ", notedef.NOTE);
										if (notedef.BOTTOM_LINE == "")
											note = notedef.TOP_LINE + ": " + note;
										else
											note = notedef.TOP_LINE + "/" + notedef.BOTTOM_LINE + ": " + note;

										NORVERIO["NOTE"] = note;
										// Decoding runs after the join, and "&amp;" is replaced
										// first, so "&amp;lt;" becomes "&lt;" and then "<". This
										// decoded string is the exact text that
										// CmbNote_SelectionChanged matches.
										NORVERIO["NOTE"] = NORVERIO["NOTE"].ToString().Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
										NORVERIO_PLACEMENT.NORVERIO_DATA.Rows.Add(NORVERIO);
									}
								}
							}
						}

					}
				}
			}

			// Bubble details
			for (int ks = 0; ks < NORVERIOXmlData3.DISCIPLINES.Count(); ks++)
			{
				// One BBL_DATA row per bubble per discipline, copying its PROPERTIES; a note later
				// finds it by DISC_CODE and BUBBLE_CODE.
				NORVERIO_DEFDISCIPLINE discipline = NORVERIOXmlData3.DISCIPLINES[ks];
				for (int bs = 0; bs < discipline.BUBBLES.Count(); bs++)
				{
					NORVERIO_DEFDISCIPLINEBUBBLE bubble = discipline.BUBBLES[bs];
					var BBL_DATA = NORVERIO_PLACEMENT.BBL_DATA.NewRow();
					BBL_DATA["DISC_CODE"] = discipline.CODE;
					BBL_DATA["DISC_NAME"] = discipline.NAME;
					BBL_DATA["DISC_DESC"] = discipline.DESCRIPTION;
					BBL_DATA["DISC_HELPURL"] = discipline.HELP_URL;
					BBL_DATA["BUBBLE_CODE"] = bubble.CODE;
					BBL_DATA["BUBBLE_NAME"] = bubble.NAME;
					BBL_DATA["BUBBLE_DESC"] = bubble.DESCRIPTION;
					BBL_DATA["LEADCL"] = bubble.PROPERTIES.LEADCL;
					BBL_DATA["LEADST"] = bubble.PROPERTIES.LEADST;
					BBL_DATA["LEADWT"] = bubble.PROPERTIES.LEADWT;
					BBL_DATA["LGNDCL"] = bubble.PROPERTIES.LGNDCL;
					BBL_DATA["LGNDDIST"] = bubble.PROPERTIES.LGNDDIST;
					BBL_DATA["LGNDFNT"] = bubble.PROPERTIES.LGNDFNT;
					BBL_DATA["LGNDLNWD"] = bubble.PROPERTIES.LGNDLNWD;
					BBL_DATA["LGNDLNSPC"] = bubble.PROPERTIES.LGNDLNSPC;
					BBL_DATA["LGNDMAXLN"] = bubble.PROPERTIES.LGNDMAXLN;
					BBL_DATA["LGNDST"] = bubble.PROPERTIES.LGNDST;
					BBL_DATA["LGNDTXTHT"] = bubble.PROPERTIES.LGNDTXTHT;
					BBL_DATA["LGNDTXTWD"] = bubble.PROPERTIES.LGNDTXTWD;
					BBL_DATA["LGNDWT"] = bubble.PROPERTIES.LGNDWT;
					BBL_DATA["MGNOFFH"] = bubble.PROPERTIES.MGNOFFH;
					BBL_DATA["MGNOFFV"] = bubble.PROPERTIES.MGNOFFV;
					BBL_DATA["SCALEX"] = bubble.PROPERTIES.SCALEX;
					BBL_DATA["SCALEY"] = bubble.PROPERTIES.SCALEY;
					NORVERIO_PLACEMENT.BBL_DATA.Rows.Add(BBL_DATA);
				}
			}

			// Callout details
			for (int cs = 0; cs < NORVERIOXmlData3.DISCIPLINES.Count(); cs++)
			{
				NORVERIO_DEFDISCIPLINE discipline = NORVERIOXmlData3.DISCIPLINES[cs];
				// CALLOUTS is the only collection checked for null in this method; the other loops
				// expect their arrays to be present.
				if (discipline.CALLOUTS != null)
				{
					for (int ls = 0; ls < discipline.CALLOUTS.Count(); ls++)
					{
						string callout = discipline.CALLOUTS[ls];
						var CALLOUT_DATA = NORVERIO_PLACEMENT.CALLOUT_DATA.NewRow();
						CALLOUT_DATA["DISC_CODE"] = discipline.CODE;
						CALLOUT_DATA["DISC_NAME"] = discipline.NAME;
						CALLOUT_DATA["DISC_DESC"] = discipline.DESCRIPTION;
						CALLOUT_DATA["DISC_HELPURL"] = discipline.HELP_URL;
						CALLOUT_DATA["CALLOUT_TEXT"] = callout.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
						NORVERIO_PLACEMENT.CALLOUT_DATA.Rows.Add(CALLOUT_DATA);
					}
				}
			}

			// Get filter
			discFilter = "DISC_CODE = 'BRD'";
			DataRow[] filteredRows = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(discFilter);
			// Distinct NTYPE_MENU values, in table row order, become the note type items.
			string[] NoteType = filteredRows.OfType<DataRow>().Select<DataRow, string>(k => k["NTYPE_MENU"].ToString()).Distinct().ToArray();

			// get a comboBox loaded by NoteType
			for (int i = 0; i < NoteType.Length; i++)
				cmbNoteType.Items.Add(NoteType.GetValue(i));
			// Bridge.xml must contain at least one BRD note row; with none, index 0 does not exist
			// and an exception is thrown.
			helpURL = filteredRows[0]["DISC_HELPURL"].ToString();

		}
		//*******************************************************************************************

		//*******************************************************************************************
		// type : cmbNoteType_SelectionChanged()
		// purpose : change select "NoteType", Category box select ReLoad.
		//*******************************************************************************************
		private void cmbNoteType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			string noteType = cmbNoteType.SelectedItem as string;
			// Apostrophes are doubled for the DataTable expression, so Owner's becomes 'Owner''s'.
			// A null selection while the list is clearing gives NTYPE_MENU = '', which matches
			// only rows with an empty menu.
			noteTypeFilter = discFilter + " And " + "NTYPE_MENU = " + "'" + noteType?.Replace("'", "''") + "'";
			string[] Categories = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteTypeFilter).OfType<DataRow>().Select<DataRow, string>(k => k["CAT_NAME"].ToString()).Distinct().ToArray();
			// Clearing the items can raise cmbCategory_SelectionChanged with no selection, which
			// empties the note list before it is refilled.
			this.cmbCategory.Items.Clear();
			this.cmbCategory.SelectedIndex = 0;
			for (int i = 0; i < Categories.Length; i++)
				cmbCategory.Items.Add(Categories.GetValue(i));
			// The first category is selected once the list holds the new categories.
			this.cmbCategory.SelectedIndex = 0;
		}
		//*******************************************************************************************

		//*******************************************************************************************
		// type : cmbCategory_SelectionChanged()
		// purpose : change select "Category", Note box select ReLoad.
		//*******************************************************************************************
		private void cmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			string categoryName = cmbCategory.SelectedItem as string;
			categoryFilter = discFilter + " And " + noteTypeFilter + " And " + "CAT_NAME = " + "'" + categoryName?.Replace("'", "''") + "'";
			// Unlike the other lists there is no Distinct here, so two rows with the same note
			// text both appear.
			string[] Notes = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(categoryFilter).Select(k => k["NOTE"].ToString()).ToArray();
			this.cmbNote.Items.Clear();
			this.cmbNote.SelectedIndex = 0;
			for (int i = 0; i < Notes.Length; i++)
			{
				cmbNote.Items.Add(Notes.GetValue(i));
			}
		}
		//*******************************************************************************************

		//*******************************************************************************************
		// type : CmbNote_SelectionChanged()
		// purpose : change select "Note".
		//*******************************************************************************************
		private void CmbNote_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The selection is null while cmbNote is being cleared; nothing happens until a note
			// is selected.
			string placenote = cmbNote.SelectedItem as string;
			if (placenote != null)
			{
				// Splits "TOP/BOTTOM: body" at its first ": "; noteData[1] is the whole body that
				// holds the note lines and placeholders.
				string[] noteData = placenote.Split(new string[] { ": " }, 2, StringSplitOptions.None);
				// Finds the row by its exact decoded NOTE string; if two rows share that text, the
				// first row is used.
				string specificFilter = discFilter + " And " + noteTypeFilter + " And " + categoryFilter + " And " + "NOTE = " + "'" + (placenote.Replace("'", "''")) + "'";
				DataRow[] Notecheck = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(specificFilter);
				string cellcode = "";

				if (Notecheck.Count() > 0)
				{
					// LegendText starts as the note type legend and is overwritten later when the
					// body's placeholders are substituted.
					bubblenoteInfo3.LegendText = Notecheck[0]["NTYPE_LEGEND"].ToString();
					cellcode = Notecheck[0]["BUBBLE_CODE"].ToString();
					bubblenoteInfo3.NotePrepend = Notecheck[0]["NOTE_PREPEND"].ToString();
					bubblenoteInfo3.Code1 = Notecheck[0]["NOTE_TOP_LINE"].ToString();
					bubblenoteInfo3.Code2 = Notecheck[0]["NOTE_BOTTOM_LINE"].ToString();
					bubblenoteInfo3.Note_Just = Notecheck[0]["NOTE_JUST"].ToString();
					string bubbleFilter = discFilter + " And " + "BUBBLE_CODE = " + "'" + cellcode + "'";
					// The first bubble row for this discipline and cell code supplies the leader
					// and legend settings; if there is none, the previous settings stay.
					DataRow[] Bubblecheck = NORVERIO_PLACEMENT.BBL_DATA.Select(bubbleFilter);
					if (Bubblecheck.Count() > 0)
					{
						bubblenoteInfo3.LeaderWeight = Bubblecheck[0]["LEADWT"].ToString();
						bubblenoteInfo3.LeaderColor = Bubblecheck[0]["LEADCL"].ToString();
						bubblenoteInfo3.LeaderStyle = Bubblecheck[0]["LEADST"].ToString();
						bubblenoteInfo3.LegendFont = Bubblecheck[0]["LGNDFNT"].ToString();
						bubblenoteInfo3.LegendTextWidth = Bubblecheck[0]["LGNDTXTWD"].ToString();
						bubblenoteInfo3.LegendTextHeight = Bubblecheck[0]["LGNDTXTHT"].ToString();
						bubblenoteInfo3.LegendColor = Bubblecheck[0]["LGNDCL"].ToString();
						bubblenoteInfo3.LegendWeight = Bubblecheck[0]["LGNDWT"].ToString();
						bubblenoteInfo3.LegendStyle = Bubblecheck[0]["LGNDST"].ToString();
						bubblenoteInfo3.LegendDistance = Bubblecheck[0]["LGNDDIST"].ToString();
						bubblenoteInfo3.LegendLines = Bubblecheck[0]["LGNDMAXLN"].ToString();
						bubblenoteInfo3.LegendWidth = Bubblecheck[0]["LGNDLNWD"].ToString();
						bubblenoteInfo3.MarginOffsetH = Bubblecheck[0]["MGNOFFH"].ToString();
						bubblenoteInfo3.MarginOffsetV = Bubblecheck[0]["MGNOFFV"].ToString();
						bubblenoteInfo3.ScaleX = Bubblecheck[0]["SCALEX"].ToString();
						bubblenoteInfo3.ScaleY = Bubblecheck[0]["SCALEY"].ToString();
						bubblenoteInfo3.LineSpacing = Bubblecheck[0]["LGNDLNSPC"].ToString();
					}
				}

				// The cell code "txt", in any case, forces legend text on and locks the checkbox;
				// checking it here can raise LegendText_Checked, which installs at once.
				if (cellcode.ToLower() == "txt")
				{
					LegendText.IsChecked = true;
					LegendText.IsEnabled = false;
				}
				else
				{
					LegendText.IsEnabled = true;
				}

				// Copies the checkbox states; an indeterminate (null) state leaves the previous
				// legend and leader flags as they were, while margin offset falls to false.
				if (LegendText.IsChecked == true)
					bubblenoteInfo3.WithLegendText = true;
				if (LegendText.IsChecked == false)
					bubblenoteInfo3.WithLegendText = false;

				if (LeaderLine.IsChecked == true)
					bubblenoteInfo3.Leader = true;
				if (LeaderLine.IsChecked == false)
					bubblenoteInfo3.Leader = false;

				if (MarginOffset.IsChecked == true)
					bubblenoteInfo3.MarginOffset = true;
				else
					bubblenoteInfo3.MarginOffset = false;


				strToReplace.Clear();
				NoteStrToReplace.Clear();
				isTopLineVar = false;
				label.Content = string.Empty;
				// IsReadOnly is set before Text is cleared, so the TextChanged handlers skip their
				// substitution step during this reset.
				textBox.IsReadOnly = true;
				textBox.Text = string.Empty;
				label1.Content = string.Empty;
				textBox1.IsReadOnly = true;
				textBox1.Text = string.Empty;
				label2.Content = string.Empty;
				textBox2.IsReadOnly = true;
				textBox2.Text = string.Empty;

				TxtChangeSeq = false;
				TxtChangeSeq1 = false;
				TxtChangeSeq2 = false;

				isTopLineVar = false;
				// Example: Code1 "{A=Span}" stores the token "{A=Span}", splits it into "{A" and
				// "Span}", and sets Code1 to "A", the label to "Span :" and textBox to "A". Each
				// token must contain '=' or subcela[1] does not exist.
				if (bubblenoteInfo3.Code1.Contains("{"))
				{
					isTopLineVar = true;
					originalCode1Line = bubblenoteInfo3.Code1;
					Regex re = new Regex(@"{(.*?)}");
					foreach (Match m in re.Matches(originalCode1Line))
					{
						// The list is capped at three slots and is shared with the body loop
						// below, so extra top-line tokens take slots, although only slot 0 gets a
						// text box here.
						if (NoteStrToReplace.Count == 3)
							break;
						string value = m.Value;
						NoteStrToReplace.Add(value);
					}


					string[] subcela = NoteStrToReplace[0].Split('=');
					bubblenoteInfo3.Code1 = subcela[0].Replace("{", "");
					this.label.Content = subcela[1].Replace("}", " :");
					this.textBox.IsReadOnly = false;
					// Setting Text while the box is writable raises TextBox_TextChanged, which
					// rebuilds Code1 from originalCode1Line and, because textBox1 is still
					// read-only, installs the cell.
					this.textBox.Text = bubblenoteInfo3.Code1;
					default_Code1 = bubblenoteInfo3.Code1;
				}

				// LoadNotes always inserts ": ", so the body is at index 1. When the top line has
				// a token, body tokens go to textBox1 and textBox2; otherwise they go to textBox,
				// textBox1 and textBox2. For example, "Depth {1.5=Depth} m" gives the label "Depth
				// :" and the text "1.5".
				if (noteData[1].Contains("{"))
				{
					originalNoteLine = noteData[1];
					Regex re = new Regex(@"{(.*?)}");
					foreach (Match m in re.Matches(originalNoteLine))
					{
						if (NoteStrToReplace.Count == 3)
							break;
						string value = m.Value;
						NoteStrToReplace.Add(value);

						if (isTopLineVar)
						{
							if (NoteStrToReplace.Count == 2)
							{
								string[] subcela = NoteStrToReplace[1].Split('=');

								this.label1.Content = subcela[1].Replace("}", " :");
								this.textBox1.IsReadOnly = false;
								this.textBox1.Text = subcela[0].Replace("{", "");
								default_Notetext = subcela[0].Replace("{", "");
							}
							else if (NoteStrToReplace.Count == 3)
							{
								string[] subcela = NoteStrToReplace[2].Split('=');

								this.label2.Content = subcela[1].Replace("}", " :");
								this.textBox2.IsReadOnly = false;
								this.textBox2.Text = subcela[0].Replace("{", "");
								default_Notetext = subcela[0].Replace("{", "");
							}
						}
						else
						{
							if (NoteStrToReplace.Count == 1)
							{
								string[] subcela = NoteStrToReplace[0].Split('=');

								this.label.Content = subcela[1].Replace("}", " :");
								this.textBox.IsReadOnly = false;
								this.textBox.Text = subcela[0].Replace("{", "");
								default_Notetext = subcela[0].Replace("{", "");
							}
							else if (NoteStrToReplace.Count == 2)
							{
								string[] subcela = NoteStrToReplace[1].Split('=');

								this.label1.Content = subcela[1].Replace("}", " :");
								this.textBox1.IsReadOnly = false;
								this.textBox1.Text = subcela[0].Replace("{", "");
								default_Notetext = subcela[0].Replace("{", "");
							}
							else if (NoteStrToReplace.Count == 3)
							{
								string[] subcela = NoteStrToReplace[2].Split('=');

								this.label2.Content = subcela[1].Replace("}", " :");
								this.textBox2.IsReadOnly = false;
								this.textBox2.Text = subcela[0].Replace("{", "");
								default_Notetext = subcela[0].Replace("{", "");
							}
						}
					}
				}

				if (placenote != null)
				{
					// If textBox1 stayed read-only, the stored body is used with each " | " turned
					// into a line break; otherwise LegendText is used, which the TextBox1 and
					// TextBox2 handlers rebuilt from originalNoteLine when their Text was set.
					if (textBox1.IsReadOnly == true)
					{
						bubblenoteInfo3.Note_text = noteData[1].Replace(" | ", "\n").ToString();
					}
					else
					{
						bubblenoteInfo3.Note_text = bubblenoteInfo3.LegendText;
						bubblenoteInfo3.Note_text = bubblenoteInfo3.Note_text.Replace(" | ", "\n").ToString();
					}

					bubblenoteInfo3.BubbleCellname = cellcode.ToLower();
					// The cell name is the lower-cased bubble code, taken from the bridge cell
					// library resource.
					GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
				}
			}
		}
		//*******************************************************************************************

		//*******************************************************************************************
		#region Setingvisiblecellview
		private void LegendText_Checked(object sender, RoutedEventArgs e)
		{
			// Each checkbox handler changes one flag and installs again straight away, so the
			// placement shows the change without a new note selection.
			bubblenoteInfo3.WithLegendText = true;
			GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
		}

		private void LegendText_Unchecked(object sender, RoutedEventArgs e)
		{
			bubblenoteInfo3.WithLegendText = false;
			GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
		}

		private void LeaderLine_Checked(object sender, RoutedEventArgs e)
		{
			bubblenoteInfo3.Leader = true;
			GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
		}

		private void LeaderLine_Unchecked(object sender, RoutedEventArgs e)
		{
			bubblenoteInfo3.Leader = false;
			GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
		}

		private void MarginOffset_Checked(object sender, RoutedEventArgs e)
		{
			bubblenoteInfo3.MarginOffset = true;
			GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
		}

		private void MarginOffset_Unchecked(object sender, RoutedEventArgs e)
		{
			bubblenoteInfo3.MarginOffset = false;
			GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
		}

		private void cmd_Help(object sender, RoutedEventArgs e)
		{
			// Opens the discipline help URL that LoadNotes stored, using the shell's default
			// handler.
			System.Diagnostics.Process.Start(helpURL);
		}
		#endregion

		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Read-only boxes are skipped so that the resets in CmbNote_SelectionChanged do not
			// substitute into the templates.
			if (!textBox.IsReadOnly)
			{
				if (isTopLineVar)
				{
					// Only slot 0 is substituted, and only into the top line; the note body is
					// left alone.
					bubblenoteInfo3.Code1 = originalCode1Line.Replace(NoteStrToReplace[0], textBox.Text);
				}
				else
				{
					// The body is rebuilt from the template on every edit. For "W {2=W} H {3=H}"
					// with textBox "5" and textBox1 "3", the result is "W 5 H 3". Replace changes
					// every copy of an identical token.
					for (int i = 0; i < NoteStrToReplace.Count; i++)
					{
						if (i == 0)
						{
							bubblenoteInfo3.LegendText = originalNoteLine.Replace(NoteStrToReplace[i], textBox.Text);
						}
						else if (i == 1)
						{
							bubblenoteInfo3.LegendText = bubblenoteInfo3.LegendText.Replace(NoteStrToReplace[i], textBox1.Text);
						}
						else
						{
							bubblenoteInfo3.LegendText = bubblenoteInfo3.LegendText.Replace(NoteStrToReplace[i], textBox2.Text);
						}
					}
					bubblenoteInfo3.Note_text = bubblenoteInfo3.LegendText;
					bubblenoteInfo3.Note_text = bubblenoteInfo3.Note_text.Replace(" | ", "\n").ToString();
				}
				TxtChangeSeq = true;
			}

			if (LegendText.IsChecked == true)
				bubblenoteInfo3.WithLegendText = true;
			if (LegendText.IsChecked == false)
				bubblenoteInfo3.WithLegendText = false;

			if (LeaderLine.IsChecked == true)
				bubblenoteInfo3.Leader = true;
			if (LeaderLine.IsChecked == false)
				bubblenoteInfo3.Leader = false;

			if (MarginOffset.IsChecked == true)
				bubblenoteInfo3.MarginOffset = true;
			else
				bubblenoteInfo3.MarginOffset = false;

			// While textBox1 is writable, edits here update bubblenoteInfo3 but do not install;
			// the install comes with the next TextBox1/TextBox2 change, a checkbox toggle or
			// Place.
			if (textBox1.IsReadOnly == true)
			{
				GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
				textBox.Focus();
			}

		}

		private void TextBox1_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!textBox1.IsReadOnly)
			{
				// Slot 0 is always substituted from textBox; when slot 0 is a top-line token it
				// does not normally occur in the body, so the body is unchanged by that step.
				for (int i = 0; i < NoteStrToReplace.Count; i++)
				{
					if (i == 0)
					{
						bubblenoteInfo3.LegendText = originalNoteLine.Replace(NoteStrToReplace[i], textBox.Text);
					}
					else if (i == 1)
					{
						bubblenoteInfo3.LegendText = bubblenoteInfo3.LegendText.Replace(NoteStrToReplace[i], textBox1.Text);
					}
					else
					{
						bubblenoteInfo3.LegendText = bubblenoteInfo3.LegendText.Replace(NoteStrToReplace[i], textBox2.Text);
					}
				}
				bubblenoteInfo3.Note_text = bubblenoteInfo3.LegendText;
				bubblenoteInfo3.Note_text = bubblenoteInfo3.Note_text.Replace(" | ", "\n").ToString();
			}
			// Unlike TextBox_TextChanged, this flag is set even when the box is read-only.
			TxtChangeSeq1 = true;
			if (LegendText.IsChecked == true)
				bubblenoteInfo3.WithLegendText = true;
			if (LegendText.IsChecked == false)
				bubblenoteInfo3.WithLegendText = false;

			if (LeaderLine.IsChecked == true)
				bubblenoteInfo3.Leader = true;
			if (LeaderLine.IsChecked == false)
				bubblenoteInfo3.Leader = false;

			if (MarginOffset.IsChecked == true)
				bubblenoteInfo3.MarginOffset = true;
			else
				bubblenoteInfo3.MarginOffset = false;

			// Installs only while textBox1 is writable, then puts focus back on it so typing
			// continues in the same box.
			if (textBox1.IsReadOnly == false)
			{
				GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
				textBox1.Focus();
			}
		}

		private void TextBox2_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!textBox2.IsReadOnly)
			{
				// Same rebuild as TextBox1_TextChanged, so the result does not depend on which box
				// changed.
				for (int i = 0; i < NoteStrToReplace.Count; i++)
				{
					if (i == 0)
					{
						bubblenoteInfo3.LegendText = originalNoteLine.Replace(NoteStrToReplace[i], textBox.Text);
					}
					else if (i == 1)
					{
						bubblenoteInfo3.LegendText = bubblenoteInfo3.LegendText.Replace(NoteStrToReplace[i], textBox1.Text);
					}
					else
					{
						bubblenoteInfo3.LegendText = bubblenoteInfo3.LegendText.Replace(NoteStrToReplace[i], textBox2.Text);
					}
				}
				bubblenoteInfo3.Note_text = bubblenoteInfo3.LegendText;
				bubblenoteInfo3.Note_text = bubblenoteInfo3.Note_text.Replace(" | ", "\n").ToString();
			}
			TxtChangeSeq2 = true;

			if (LegendText.IsChecked == true)
				bubblenoteInfo3.WithLegendText = true;
			if (LegendText.IsChecked == false)
				bubblenoteInfo3.WithLegendText = false;

			if (LeaderLine.IsChecked == true)
				bubblenoteInfo3.Leader = true;
			if (LeaderLine.IsChecked == false)
				bubblenoteInfo3.Leader = false;

			if (MarginOffset.IsChecked == true)
				bubblenoteInfo3.MarginOffset = true;
			else
				bubblenoteInfo3.MarginOffset = false;

			if (textBox2.IsReadOnly == false)
			{
				GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
				textBox2.Focus();
			}
		}

		private void Place_button_Click(object sender, RoutedEventArgs e)
		{
			// Installs again with the current settings and changes nothing first.
			GetPlaceCell3.InstallNewInstance(bubblenoteInfo3, Properties.Resources.cellib_bridge);
		}
	}
}
