/*
 * Shows a single window for placing FDP bubble notes. On load it reads fdplans.xml into the shared
 * static NORVERIO_PLACEMENT tables and picks default values for the FDP discipline: the first note
 * type menu, the first category and the first note. It fills one shared BubbleNoteInfo from those
 * rows and passes it, with the FDplans cell library resource, to PlaceCell.InstallNewInstance.
 * Each checkbox, text box and button handler then changes that same object and calls
 * InstallNewInstance again. OpenWindow and Closewindow work through a static instance field, and
 * OnClosed clears the tables and releases that field.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.IO;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.WPF;
using System.Diagnostics;
using PlaceBubbleNote.Properties;


namespace PlaceBubbleNote
{
    public partial class FDPlans : Window
    {
        /// <summary>
        /// The single open instance, or null. OpenWindow tests it, and OnClosed clears it so a
        /// later OpenWindow can create a new window.
        /// </summary>
        private static FDPlans s_window5;
        /// <summary>
        /// The whole deserialized fdplans.xml document. LoadNotes sets it, and it is read only
        /// while the tables are being filled.
        /// </summary>
        private NORVERIO_DEF NORVERIOXmlData5;
        /// <summary>
        /// One PlaceCell object is reused for every InstallNewInstance call this window makes.
        /// </summary>
        private PlaceCell GetPlaceCell5 = new PlaceCell();
        /// <summary>
        /// Placement settings shared by every handler. Each handler changes some fields and passes
        /// the whole object again, so values set earlier, such as the bubble properties from
        /// LoadNotes, carry over.
        /// </summary>
        private BubbleNoteInfo bubblenoteInfo5 = new BubbleNoteInfo();
        /// <summary>
        /// DataTable.Select expressions built in LoadNotes. Each later filter contains the earlier
        /// ones.
        /// </summary>
        public string discFilter = string.Empty;
        public string noteTypeFilter = string.Empty;
        public string categoryFilter = string.Empty;
        /// <summary>
        /// The number taken from a "{number=label}" top line. The text box falls back to it when
        /// its text is not an integer.
        /// </summary>
        public string defaultCode = string.Empty;
        /// <summary>
        /// Help URL of the FDP discipline, taken from the first FDP note row in LoadNotes and
        /// opened by cmd_Help.
        /// </summary>
        private string helpURL = string.Empty;

        /// <summary>
        /// Attaches this WPF window to the host application under the add-in, and is detached and
        /// disposed in OnClosed.
        /// </summary>
        private WPFInteropHelper m_wndHelper5;
        /// <summary>
        /// Set by Closewindow just before it closes the window. OnClosed then skips starting the
        /// default command, and the flag also stops Closewindow from closing twice.
        /// </summary>
        public static bool _disableClose;

        public FDPlans()
        {
            // Other bubble tool windows are closed first, because all of them share the static
            // NORVERIO_PLACEMENT tables, which this window clears and refills in LoadNotes.
            GlobalSettings.CloseAllBubbleToolWindows();
            InitializeComponent();

            m_wndHelper5 = new WPFInteropHelper(this);

            m_wndHelper5.Attach(AppAddin.MyAddin, true, "Place Note FDPlans");
        }

        /// <summary>
        ///     Unload data when closing window
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // The tool status is reset on every close, whatever caused it.
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;
            // The default command is started only when the window was closed directly. A
            // Closewindow call leaves the host command state alone.
            if (!_disableClose) AppAddin.ComApp.CommandState.StartDefaultCommand();
            // Cleared here so the next window starts with the flag off.
            _disableClose = false;
            // The shared tables are emptied so no other window sees FDP rows left behind.
            NORVERIO_PLACEMENT.NORVERIO_DATA.Reset();
            NORVERIO_PLACEMENT.BBL_DATA.Reset();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Reset();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Reset();
            base.OnClosed(e);

            m_wndHelper5.Detach();
            m_wndHelper5.Dispose();
            // Lets OpenWindow create a fresh window next time.
            s_window5 = null;
        }

        /// <summary>
        /// Creates and shows the window only when none is open. If one already exists, the call
        /// does nothing.
        /// </summary>
        public static void OpenWindow(string unparsed)
        {
            //Only open one new window
            if (s_window5 == null)
            {
                s_window5 = new FDPlans();
                s_window5.Show();
            }
        }

        /// <summary>
        ///     Close window
        /// </summary>
        public static void Closewindow()
        {
            // The flag check stops a second Closewindow from calling Close again before OnClosed
            // has cleared the flag.
            if (s_window5 != null && !_disableClose)
            {
                _disableClose = true;
                s_window5.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Everything the window shows and places comes from LoadNotes. An exception from
            // reading the XML comes out of this handler.
            LoadNotes();
        }

        private void LoadNotes()
        {
            // The file path is the configured folder joined to the file name with no separator.
            // The configured value must therefore already end in a path separator. A missing or
            // malformed file throws here; the reader is closed either way.
            var reader = new XmlSerializer(typeof(NORVERIO_DEF));
            using (TextReader file_reader = new StreamReader(GlobalSettings.CfgVarValue_xmlpath + @"fdplans.xml"))
            {
                var obj = reader.Deserialize(file_reader);
                NORVERIOXmlData5 = (NORVERIO_DEF)obj;
            }
            // The tables are cleared and their columns rebuilt before refilling, so each load
            // starts from an empty schema.
            NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();
            NORVERIO_PLACEMENT.BBL_DATA.Clear();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Clear();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Clear();
            NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
            NORVERIO_PLACEMENT.Create_BBL_TabColumns();
            NORVERIO_PLACEMENT.Create_CALLOUT_TabColumns();
            NORVERIO_PLACEMENT.Create_DISC_NTYPE_TabColumns();
            // First pass: one DISC_NTYPE_DATA row for each note type of each discipline. For
            // example, 2 disciplines with 3 note types each give 6 rows. DISCIPLINES and
            // NOTE_TYPES are read with no null check.
            for (var i = 0; i < NORVERIOXmlData5.DISCIPLINES.Count(); i++)
            {
                var norverioDiscipline = NORVERIOXmlData5.DISCIPLINES[i];
                for (var j = 0; j < norverioDiscipline.NOTE_TYPES.Count(); j++)
                {
                    var norverioDisciplineNoteTyp = norverioDiscipline.NOTE_TYPES[j];
                    var newDiscdrow = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.NewRow();
                    newDiscdrow["DISC_CODE"] = norverioDiscipline.CODE;
                    newDiscdrow["DISC_NAME"] = norverioDiscipline.NAME;
                    newDiscdrow["DISC_DESC"] = norverioDiscipline.DESCRIPTION;
                    newDiscdrow["DISC_HELPURL"] = norverioDiscipline.HELP_URL;
                    newDiscdrow["NTYPE_CODE"] = norverioDisciplineNoteTyp.CODE;
                    newDiscdrow["NTYPE_NAME"] = norverioDisciplineNoteTyp.NAME;
                    newDiscdrow["NTYPE_DESC"] = norverioDisciplineNoteTyp.DESCRIPTION;
                    newDiscdrow["NTYPE_MENU"] = norverioDisciplineNoteTyp.MENU;
                    newDiscdrow["NTYPE_LEGEND"] = norverioDisciplineNoteTyp.LEGEND;
                    NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows.Add(newDiscdrow);
                }
            }

            // Second pass: for each discipline and note type pair, every note definition type in
            // that discipline whose NOTE_TYPE_CODE matches adds one NORVERIO_DATA row. A note
            // definition listed under two note types therefore gives two rows, and two disciplines
            // with the same CODE would add rows twice.
            foreach (DataRow drow_discnotetype in NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows)
            {
                for (var i = 0; i < NORVERIOXmlData5.DISCIPLINES.Count(); i++)
                {
                    if (NORVERIOXmlData5.DISCIPLINES[i].CODE == drow_discnotetype["DISC_CODE"].ToString())
                    {
                        var norverioDiscipline = NORVERIOXmlData5.DISCIPLINES[i];
                        for (var j = 0; j < norverioDiscipline.CATEGORIES.Count(); j++)
                        {
                            var norverioDisciplineCategory = norverioDiscipline.CATEGORIES[j];
                            for (var k = 0; k < norverioDisciplineCategory.NOTE_DEFS.Count(); k++)
                            {
                                var norverioDisciplineCategoryNoteDef = norverioDisciplineCategory.NOTE_DEFS[k];
                                for (var l = 0; l < norverioDisciplineCategoryNoteDef.NOTE_DEF_TYPES.Count(); l++)
                                {
                                    var norverioDisciplineCategoryNoteDefNoteDefTyp = norverioDisciplineCategoryNoteDef.NOTE_DEF_TYPES[l];
                                    if (norverioDisciplineCategoryNoteDefNoteDefTyp.NOTE_TYPE_CODE == drow_discnotetype["NTYPE_CODE"].ToString())
                                    {
                                        var newrow = NORVERIO_PLACEMENT.NORVERIO_DATA.NewRow();
                                        newrow["DISC_CODE"] = drow_discnotetype["DISC_CODE"].ToString();
                                        newrow["DISC_NAME"] = drow_discnotetype["DISC_NAME"].ToString();
                                        newrow["DISC_DESC"] = drow_discnotetype["DISC_DESC"].ToString();
                                        newrow["DISC_HELPURL"] = drow_discnotetype["DISC_HELPURL"].ToString();
                                        newrow["NTYPE_CODE"] = drow_discnotetype["NTYPE_CODE"].ToString();
                                        newrow["NTYPE_NAME"] = drow_discnotetype["NTYPE_NAME"].ToString();
                                        newrow["NTYPE_DESC"] = drow_discnotetype["NTYPE_DESC"].ToString();
                                        newrow["NTYPE_MENU"] = drow_discnotetype["NTYPE_MENU"].ToString();
                                        newrow["NTYPE_LEGEND"] = drow_discnotetype["NTYPE_LEGEND"].ToString();
                                        // XML entities left in the text are turned back into
                                        // characters. "&amp;" is replaced first, so
                                        // "&amp;lt;" ends up as "<".
                                        newrow["CAT_CODE"] = norverioDisciplineCategory.CODE.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                                            .Replace("&quot;", "\"").Replace("&apos;", "'");
                                        // Only the category fields, the note text and callouts are
                                        // converted back from entities. Discipline, note type and
                                        // bubble fields are stored as read.
                                        newrow["CAT_NAME"] = norverioDisciplineCategory.NAME.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                                            .Replace("&quot;", "\"").Replace("&apos;", "'");
                                        newrow["CAT_DESC"] = norverioDisciplineCategory.DESCRIPTION.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                                            .Replace("&quot;", "\"").Replace("&apos;", "'");
                                        newrow["BUBBLE_CODE"] = norverioDisciplineCategoryNoteDefNoteDefTyp.BUBBLE_CODE;
                                        newrow["NOTE_PREPEND"] = norverioDisciplineCategoryNoteDef.PREPEND;
                                        newrow["NOTE_JUST"] = norverioDisciplineCategoryNoteDef.NOTE_JUSTIFICATION;
                                        newrow["NOTE_TOP_LINE"] = norverioDisciplineCategoryNoteDef.TOP_LINE;
                                        newrow["NOTE_BOTTOM_LINE"] = norverioDisciplineCategoryNoteDef.BOTTOM_LINE;
                                        // Counts the note's lines before they are joined. Two NOTE
                                        // entries, "2" and "plans", give 2 here and "2 | plans" in
                                        // NOTE.
                                        newrow["NOTE_LINE_COUNT"] = norverioDisciplineCategoryNoteDef.NOTE.Count();
                                        newrow["NOTE"] = String.Join(" | ", norverioDisciplineCategoryNoteDef.NOTE);
                                        newrow["NOTE"] = newrow["NOTE"].ToString().Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                                            .Replace("&quot;", "\"").Replace("&apos;", "'");
                                        NORVERIO_PLACEMENT.NORVERIO_DATA.Rows.Add(newrow);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Third pass: one BBL_DATA row for each bubble of each discipline, with its PROPERTIES
            // values copied flat into columns. BUBBLES and PROPERTIES are read with no null check.
            for (var i = 0; i < NORVERIOXmlData5.DISCIPLINES.Count(); i++)
            {
                var norverioDisciplineBubbles = NORVERIOXmlData5.DISCIPLINES[i];
                for (var j = 0; j < norverioDisciplineBubbles.BUBBLES.Count(); j++)
                {
                    var norverioDisciplineBubble = norverioDisciplineBubbles.BUBBLES[j];
                    var newrow = NORVERIO_PLACEMENT.BBL_DATA.NewRow();
                    newrow["DISC_CODE"] = norverioDisciplineBubbles.CODE;
                    newrow["DISC_NAME"] = norverioDisciplineBubbles.NAME;
                    newrow["DISC_DESC"] = norverioDisciplineBubbles.DESCRIPTION;
                    newrow["DISC_HELPURL"] = norverioDisciplineBubbles.HELP_URL;
                    newrow["BUBBLE_CODE"] = norverioDisciplineBubble.CODE;
                    newrow["BUBBLE_NAME"] = norverioDisciplineBubble.NAME;
                    newrow["BUBBLE_DESC"] = norverioDisciplineBubble.DESCRIPTION;
                    newrow["LEADCL"] = norverioDisciplineBubble.PROPERTIES.LEADCL;
                    newrow["LEADST"] = norverioDisciplineBubble.PROPERTIES.LEADST;
                    newrow["LEADWT"] = norverioDisciplineBubble.PROPERTIES.LEADWT;
                    newrow["LGNDCL"] = norverioDisciplineBubble.PROPERTIES.LGNDCL;
                    newrow["LGNDDIST"] = norverioDisciplineBubble.PROPERTIES.LGNDDIST;
                    newrow["LGNDFNT"] = norverioDisciplineBubble.PROPERTIES.LGNDFNT;
                    newrow["LGNDLNWD"] = norverioDisciplineBubble.PROPERTIES.LGNDLNWD;
                    newrow["LGNDLNSPC"] = norverioDisciplineBubble.PROPERTIES.LGNDLNSPC;
                    newrow["LGNDMAXLN"] = norverioDisciplineBubble.PROPERTIES.LGNDMAXLN;
                    newrow["LGNDST"] = norverioDisciplineBubble.PROPERTIES.LGNDST;
                    newrow["LGNDTXTHT"] = norverioDisciplineBubble.PROPERTIES.LGNDTXTHT;
                    newrow["LGNDTXTWD"] = norverioDisciplineBubble.PROPERTIES.LGNDTXTWD;
                    newrow["LGNDWT"] = norverioDisciplineBubble.PROPERTIES.LGNDWT;
                    newrow["MGNOFFH"] = norverioDisciplineBubble.PROPERTIES.MGNOFFH;
                    newrow["MGNOFFV"] = norverioDisciplineBubble.PROPERTIES.MGNOFFV;
                    newrow["SCALEX"] = norverioDisciplineBubble.PROPERTIES.SCALEX;
                    newrow["SCALEY"] = norverioDisciplineBubble.PROPERTIES.SCALEY;
                    NORVERIO_PLACEMENT.BBL_DATA.Rows.Add(newrow);
                }
            }
            for (var i = 0; i < NORVERIOXmlData5.DISCIPLINES.Count(); i++)
            {
                var norverioDiscipline = NORVERIOXmlData5.DISCIPLINES[i];
                // CALLOUTS is the only collection here that may be null. A discipline without
                // callouts adds no CALLOUT_DATA rows.
                if (norverioDiscipline.CALLOUTS != null)
                {
                    for (var j = 0; j < norverioDiscipline.CALLOUTS.Count(); j++)
                    {
                        var norverioDisciplineCallout = norverioDiscipline.CALLOUTS[j];
                        var newrow = NORVERIO_PLACEMENT.CALLOUT_DATA.NewRow();
                        newrow["DISC_CODE"] = norverioDiscipline.CODE;
                        newrow["DISC_NAME"] = norverioDiscipline.NAME;
                        newrow["DISC_DESC"] = norverioDiscipline.DESCRIPTION;
                        newrow["DISC_HELPURL"] = norverioDiscipline.HELP_URL;
                        newrow["CALLOUT_TEXT"] = norverioDisciplineCallout.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                            .Replace("&quot;", "\"").Replace("&apos;", "'");
                        NORVERIO_PLACEMENT.CALLOUT_DATA.Rows.Add(newrow);
                    }
                }
            }

            //e.g. DISC_CODE = 'BMD' And NTYPE_MENU = 'T' And CAT_NAME = 'TITLE' And NOTE = '2' | 'plans'
            discFilter = "DISC_CODE = 'FDP'";
            //Get the first DataRow's object
            var drow_arr_ntypemenu = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(discFilter);

            // Takes the first distinct menu value in the order the FDP rows were added. If the
            // file has no FDP note rows, this array is empty and GetValue(0) throws.
            var notetypenames = drow_arr_ntypemenu.OfType<DataRow>().Select(k => k["NTYPE_MENU"].ToString()).Distinct().ToArray();
            // Single quotes are doubled, as DataTable.Select string literals require, so a value
            // like O'Neil does not end the literal.
            noteTypeFilter = discFilter + " And NTYPE_MENU = '" + notetypenames.GetValue(0).ToString().Replace("'", "''") + "'";
            var drow_arr_catname = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteTypeFilter);
            var categorynames = drow_arr_catname.OfType<DataRow>().Select(k => k["CAT_NAME"].ToString()).Distinct().ToArray();
            // noteTypeFilter already holds the discipline clause, so this expression repeats it.
            // Clauses joined by And that repeat give the same matching rows.
            categoryFilter = discFilter + " And " + noteTypeFilter + " And CAT_NAME = '" + categorynames.GetValue(0).ToString().Replace("'", "''") + "'";

            var drow_arr_notename = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(categoryFilter);
            // Note texts are not made distinct, so element 0 is the first note row of the chosen
            // category.
            var notenames = drow_arr_notename.OfType<DataRow>().Select(k => k["NOTE"].ToString()).ToArray();
            var mydefaultFilter = discFilter + " And " + noteTypeFilter +
                                  " And " + categoryFilter + " And NOTE = '" + notenames.GetValue(0).ToString().Replace("'", "''") + "'";
            var drow_default_argu = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(mydefaultFilter);
            if (drow_default_argu.Count() > 0)
            {
                drow_default_argu[0]["NOTE_TOP_LINE"].ToString();
                drow_default_argu[0]["NOTE_BOTTOM_LINE"].ToString();
            }

            var myFilter = discFilter + " And " + noteTypeFilter +
                           " And " + categoryFilter + " And NOTE = '" + notenames.GetValue(0).ToString().Replace("'", "''") + "'";

            // Same expression as mydefaultFilter. Its first matching row supplies the legend,
            // bubble code, prepend and top and bottom line codes.
            var drow_arr = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(myFilter);
            var bubbleCode = string.Empty;
            if (drow_arr.Count() > 0)
            {
                bubblenoteInfo5.LegendText = drow_arr[0]["NTYPE_LEGEND"].ToString();
                bubbleCode = drow_arr[0]["BUBBLE_CODE"].ToString();
                bubblenoteInfo5.NotePrepend = drow_arr[0]["NOTE_PREPEND"].ToString();
                bubblenoteInfo5.Code1 = drow_arr[0]["NOTE_TOP_LINE"].ToString();
                bubblenoteInfo5.Code2 = drow_arr[0]["NOTE_BOTTOM_LINE"].ToString();

                // The bubble is looked up within the FDP discipline by the note's BUBBLE_CODE. If
                // none matches, the bubble properties keep their current values in
                // bubblenoteInfo5.
                string filter = "DISC_CODE = 'FDP' And BUBBLE_CODE = '" + bubbleCode.Replace("'", "''") + "'";
                var drow_arrF = NORVERIO_PLACEMENT.BBL_DATA.Select(filter);
                if (drow_arrF.Count() > 0)
                {
                    bubblenoteInfo5.LeaderWeight = drow_arrF[0]["LEADWT"].ToString();
                    bubblenoteInfo5.LeaderColor = drow_arrF[0]["LEADCL"].ToString();
                    bubblenoteInfo5.LeaderStyle = drow_arrF[0]["LEADST"].ToString();
                    bubblenoteInfo5.LegendFont = drow_arrF[0]["LGNDFNT"].ToString();
                    bubblenoteInfo5.LegendTextWidth = drow_arrF[0]["LGNDTXTWD"].ToString();
                    bubblenoteInfo5.LegendTextHeight = drow_arrF[0]["LGNDTXTHT"].ToString();
                    bubblenoteInfo5.LegendColor = drow_arrF[0]["LGNDCL"].ToString();
                    bubblenoteInfo5.LegendWeight = drow_arrF[0]["LGNDWT"].ToString();
                    bubblenoteInfo5.LegendStyle = drow_arrF[0]["LGNDST"].ToString();
                    bubblenoteInfo5.LegendDistance = drow_arrF[0]["LGNDDIST"].ToString();
                    bubblenoteInfo5.LegendLines = drow_arrF[0]["LGNDMAXLN"].ToString();
                    bubblenoteInfo5.LegendWidth = drow_arrF[0]["LGNDLNWD"].ToString();
                    bubblenoteInfo5.MarginOffsetH = drow_arrF[0]["MGNOFFH"].ToString();
                    bubblenoteInfo5.MarginOffsetV = drow_arrF[0]["MGNOFFV"].ToString();
                    bubblenoteInfo5.ScaleX = drow_arrF[0]["SCALEX"].ToString();
                    bubblenoteInfo5.ScaleY = drow_arrF[0]["SCALEY"].ToString();
                    bubblenoteInfo5.LineSpacing = drow_arrF[0]["LGNDLNSPC"].ToString();
                }
            }
            // A top line in braces makes the code editable. For "{101=Sheet}", splitting on '='
            // gives "{101" and "Sheet}", so Code1 and defaultCode become "101", the label shows
            // "Sheet :" and the text box shows 101. A brace without '=' leaves no element 1, and
            // arr[1] throws.
            if (bubblenoteInfo5.Code1.Contains("{"))
            {
                var arr = bubblenoteInfo5.Code1.Split('=');
                bubblenoteInfo5.Code1 = arr[0].Replace("{", "");
                defaultCode = arr[0].Replace("{", "");
                label.Content = arr[1].Replace("}", " :");
                textBox.IsReadOnly = false;
                textBox.Text = bubblenoteInfo5.Code1;
            }
            else
            {
                // With a fixed top line the text box is blanked and made read-only, and Code1
                // keeps the value read from the row.
                label.Content = string.Empty;
                textBox.Text = string.Empty;
                textBox.IsReadOnly = true;
            }
            // The checkbox states on screen at load time are copied in, because their Checked
            // handlers only run when the state changes.
            bubblenoteInfo5.Leader = LeaderLine.IsChecked == true ? true : false;
            bubblenoteInfo5.MarginOffset = MarginOffset.IsChecked == true ? true : false;

            bubblenoteInfo5.WithLegendText = false;
            // The joined note is turned back into lines. "2 | plans" becomes "2 \n plans", with
            // the spaces around the separator kept, and any braces are removed.
            bubblenoteInfo5.Note_text = notenames.GetValue(0).ToString().Replace("|", "\n").Replace("{", "").Replace("}", "");
            bubblenoteInfo5.BubbleCellname = bubbleCode;

            // The first hand-off of the assembled settings. Every later handler repeats this call
            // with the changed object.
            GetPlaceCell5.InstallNewInstance(bubblenoteInfo5, PlaceBubbleNote.Properties.Resources.cellib_FDplans);
            // Uses the first FDP row from the note type query, which exists whenever the earlier
            // GetValue(0) calls succeeded.
            helpURL = drow_arr_ntypemenu[0]["DISC_HELPURL"].ToString();
        }

        private void cmd_Help(object sender, RoutedEventArgs e)
        {
            // Passes the URL stored by LoadNotes straight to Process.Start.
            Process.Start(helpURL);
        }

        /// <summary>
        /// Only integer text is accepted as the top line code. For "12", Code1 becomes "12". For
        /// "12a" or an empty box, TryParse fails and Code1 goes back to defaultCode, while the box
        /// keeps what was typed.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int testtx;
            if (textBox.Text != null)
            {
                if (!int.TryParse(textBox.Text, out testtx))
                {
                    bubblenoteInfo5.Code1 = defaultCode;
                }
                else
                    bubblenoteInfo5.Code1 = textBox.Text;
            }
            else
            {
                bubblenoteInfo5.Code1 = defaultCode;
            }

            // All three checkbox states are read again here, so the settings passed on match the
            // screen even if a Checked event was missed.
            bubblenoteInfo5.Leader = LeaderLine.IsChecked == true ? true : false;
            bubblenoteInfo5.MarginOffset = MarginOffset.IsChecked == true ? true : false;
            bubblenoteInfo5.AutoIncrement = AutoIncrement.IsChecked == true ? true : false;

            GetPlaceCell5.InstallNewInstance(bubblenoteInfo5, PlaceBubbleNote.Properties.Resources.cellib_FDplans);
            // Focus goes back to the text box after the hand-off, so typing can go on.
            textBox.Focus();
        }

        private void LeaderLine_Checked(object sender, RoutedEventArgs e)
        {
            // Each checkbox handler changes one flag and passes the whole settings object again,
            // so the other flags keep their last values.
            bubblenoteInfo5.Leader = true;
            GetPlaceCell5.InstallNewInstance(bubblenoteInfo5, PlaceBubbleNote.Properties.Resources.cellib_FDplans);
        }

        private void LeaderLine_Unchecked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo5.Leader = false;
            GetPlaceCell5.InstallNewInstance(bubblenoteInfo5, PlaceBubbleNote.Properties.Resources.cellib_FDplans);
        }

        private void AutoIncrement_Checked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo5.AutoIncrement = true;
            GetPlaceCell5.InstallNewInstance(bubblenoteInfo5, PlaceBubbleNote.Properties.Resources.cellib_FDplans);
        }

        private void AutoIncrement_Unchecked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo5.AutoIncrement = false;
            GetPlaceCell5.InstallNewInstance(bubblenoteInfo5, PlaceBubbleNote.Properties.Resources.cellib_FDplans);
        }

        private void MarginOffset_Checked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo5.MarginOffset = true;
            GetPlaceCell5.InstallNewInstance(bubblenoteInfo5, PlaceBubbleNote.Properties.Resources.cellib_FDplans);
        }

        private void MarginOffset_Unchecked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo5.MarginOffset = false;
            GetPlaceCell5.InstallNewInstance(bubblenoteInfo5, PlaceBubbleNote.Properties.Resources.cellib_FDplans);
        }

        private void Place_button_Click(object sender, RoutedEventArgs e)
        {
            // Writes the code actually in use back into the box. Invalid text the user typed is
            // replaced by the value Code1 fell back to, and then the settings are passed on again.
            s_window5.textBox.Text = bubblenoteInfo5.Code1;
            GetPlaceCell5.InstallNewInstance(bubblenoteInfo5, PlaceBubbleNote.Properties.Resources.cellib_FDplans);
        }

        public static void SetTextBoxValue()
        {
            // Shows the current Increment.CodeValue in the open window. s_window5 is read without
            // a null check, so this must only be called while the window is open.
            s_window5.textBox.Text = Increment.CodeValue.ToString();
        }
    }
}
