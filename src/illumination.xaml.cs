/*
 * Loads note definitions from illumination.xml into the shared NORVERIO_PLACEMENT DataTables,
 * keeps only rows whose DISC_CODE is ILM, and drives three linked combo boxes: note type, then
 * category, then note. Window_Loaded runs LoadNotes first, so the tables are filled before any
 * selection handler filters them. Choosing a note copies that note's row and its bubble's
 * properties into one BubbleNoteInfo and passes it, with the illumination cell library, to
 * PlaceCell.InstallNewInstance. The checkbox handlers and the Place button call it again with that
 * same object. The static s_window2 allows at most one window: OpenWindow creates it, Closewindow
 * closes it from code through the _disableClose flag, and OnClosed resets the shared tables and
 * clears s_window2.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using Bentley.MstnPlatformNET.WPF;
using System.Diagnostics;

namespace PlaceBubbleNote
    {
    /// <summary>
    /// Interaction logic for illumination.xaml
    /// </summary>
    public partial class Illumination : System.Windows.Window
    {
        /// <summary>
        /// Gets the current instance of the Illumination.
        /// </summary>
        static Illumination s_window2 = null;
        /// <summary>
        /// Filled once in LoadNotes; its later passes read it again to join disciplines,
        /// categories, bubbles and callouts.
        /// </summary>
        NORVERIO_DEF NORVERIOXmlData2;
        /// <summary>
        /// One PlaceCell serves every InstallNewInstance call made from this window.
        /// </summary>
        PlaceCell GetPlaceCell2 = new PlaceCell();
        /// <summary>
        /// Holds settings across handlers. The checkbox handlers change one flag and keep every
        /// other value from the last note selection.
        /// </summary>
        BubbleNoteInfo bubblenoteInfo2 = new BubbleNoteInfo();
        /// <summary>
        /// Created and attached in the constructor; detached and disposed in OnClosed.
        /// </summary>
        private WPFInteropHelper m_wndHelper2 = null;
        /// <summary>
        /// Flag to determine if closing the dialog is disabled programmatically.
        /// </summary>
        public static bool _disableClose = false;

        /// <summary>
        /// Gets the index of the category restored after the note type changes
        /// </summary>
        public static int GlobalCatSelectionIndex = 0;
        /// <summary>
        /// Gets the last selected value in Category Control.
        /// </summary>
        public string CatLastSelValue = string.Empty;
        /// <summary>
        /// Gets the Filter string for the discipline selection control
        /// </summary>
        public string discFilter = string.Empty;
        /// <summary>
        /// Gets the Filter string for the Note type control
        /// </summary>
        public string noteTypeFilter = string.Empty;
        /// <summary>
        /// Gets the Filter string for the Category control
        /// </summary>
        public string categoryFilter = string.Empty;
        /// <summary>
        /// Set at the end of LoadNotes from the first ILM row and opened by cmd_Help.
        /// </summary>
        private string helpurl = string.Empty;

        public Illumination()
            {

            GlobalSettings.CloseAllBubbleToolWindows();
            InitializeComponent();
            m_wndHelper2 = new WPFInteropHelper(this);
            // The helper attaches this WPF window to the add-in under the given title; OnClosed
            // undoes this.
            m_wndHelper2.Attach(AppAddin.MyAddin, true, "Place Note Illumination");
            }

        protected override void OnClosed(System.EventArgs e)
            {
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;
            // _disableClose is true only when Closewindow began this close, and then the default
            // command is not started. A close by the user leaves the flag false, so the default
            // command is started.
            if (!_disableClose)
                {
                AppAddin.ComApp.CommandState.StartDefaultCommand();
                }

            // Cleared so the next window starts with the flag false.
            _disableClose = false;
            // Empties the shared tables. LoadNotes clears them again and runs the column set-up
            // methods before adding rows, so the next window rebuilds them.
            NORVERIO_PLACEMENT.NORVERIO_DATA.Reset();
            NORVERIO_PLACEMENT.BBL_DATA.Reset();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Reset();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Reset();

            base.OnClosed(e);
            // The helper is released after base.OnClosed, and s_window2 is cleared last so a later
            // OpenWindow call can build a fresh window.
            m_wndHelper2.Detach();
            m_wndHelper2.Dispose();
            s_window2 = null;
            }

        /// <summary>
        /// Opens the Illumination dialog, if not already opened.
        /// </summary>
        static public void OpenWindow(string unparsed)
            {


            // While a window is open, a second call does nothing.
            if (s_window2 == null)
                {
                s_window2 = new Illumination();


                s_window2.Show();
                }
            }

        /// <summary>
        /// Closes the Illumination dialog, if it is opened programmatically.
        /// </summary>
        static public void Closewindow()
            {


            if (s_window2 != null)
                {
                // The flag is set before Close so OnClosed sees a close started from code. If the
                // flag is already true, the call does nothing.
                if (!_disableClose)
                    {
                    _disableClose = true;
                    s_window2.Close();
                    }
                }
            }

        private void Window_Loaded(object sender, RoutedEventArgs e)
            {


            // LoadNotes must fill cmbNoteType first. Setting its index to 0 then raises
            // cmbNoteType_SelectionChanged, which fills and selects a category, and that in turn
            // fills cmbNote.
            LoadNotes();

            cmbNoteType.SelectedIndex = 0;
            cmbCategory.SelectedIndex = 0;
            // When this changes the selection, CmbNote_SelectionChanged installs a placement for
            // the first note as the window loads.
            cmbNote.SelectedIndex = 0;

            }

        /// <summary>
        /// Provides strongly-typed bound access to bubble notes and load them into the form
        /// </summary>
        private void LoadNotes()
            {
            XmlSerializer deserializer = new XmlSerializer(typeof(NORVERIO_DEF));

            // The file name is appended directly to the configured path, so that value must
            // already end with a directory separator. The reader is closed by the using block.
            using (TextReader tr = new StreamReader(GlobalSettings.CfgVarValue_xmlpath.ToString() + "illumination.xml"))
            {
                // A file that does not match the NORVERIO_DEF schema throws here. Nothing in
                // LoadNotes catches it, so the exception leaves Window_Loaded.
                object obj = deserializer.Deserialize(tr);
                NORVERIOXmlData2 = (NORVERIO_DEF)obj;
            }

            // Rows are cleared first, and then the column set-up methods run. Both steps happen
            // before any NewRow call.
            NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();
            NORVERIO_PLACEMENT.BBL_DATA.Clear();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Clear();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Clear();

            NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
            NORVERIO_PLACEMENT.Create_BBL_TabColumns();
            NORVERIO_PLACEMENT.Create_CALLOUT_TabColumns();
            NORVERIO_PLACEMENT.Create_DISC_NTYPE_TabColumns();

            DataRow dr, dr2, dr3, dr4;

            //Load all into DataTables
            for (int discipCount = 0; discipCount < NORVERIOXmlData2.DISCIPLINES.Count(); discipCount++)
                {
                // First pass: one DISC_NTYPE_DATA row per pair of discipline and note type. For
                // example, two disciplines with three and two note types give five rows.
                NORVERIO_DEFDISCIPLINE disciplineDef = NORVERIOXmlData2.DISCIPLINES[discipCount];
                for (int noteTypeCount = 0; noteTypeCount < disciplineDef.NOTE_TYPES.Count(); noteTypeCount++)
                    {
                    NORVERIO_DEFDISCIPLINENOTE_TYPE noteType = disciplineDef.NOTE_TYPES[noteTypeCount];

                    dr2 = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.NewRow();
                    dr2["DISC_CODE"] = disciplineDef.CODE;
                    dr2["DISC_NAME"] = disciplineDef.NAME;
                    dr2["DISC_DESC"] = disciplineDef.DESCRIPTION;
                    dr2["DISC_HELPURL"] = disciplineDef.HELP_URL;
                    dr2["NTYPE_CODE"] = noteType.CODE;
                    dr2["NTYPE_NAME"] = noteType.NAME;
                    dr2["NTYPE_DESC"] = noteType.DESCRIPTION;
                    dr2["NTYPE_MENU"] = noteType.MENU;
                    dr2["NTYPE_LEGEND"] = noteType.LEGEND;

                    NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows.Add(dr2);
                    }
                }

            // This second pass joins each discipline and note type row with the note definitions
            // of that discipline. A note definition listed under two note types produces one
            // NORVERIO_DATA row for each type.
            foreach (DataRow drdisc_Ntype_Data in NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows)
                {

                // Disciplines are matched by CODE alone, so every discipline whose code equals the
                // row's code adds its categories.
                for (int discipCount = 0; discipCount < NORVERIOXmlData2.DISCIPLINES.Count(); discipCount++)
                    {
                    if (NORVERIOXmlData2.DISCIPLINES[discipCount].CODE == drdisc_Ntype_Data["DISC_CODE"].ToString())
                        {
                        NORVERIO_DEFDISCIPLINE disciplineDef = NORVERIOXmlData2.DISCIPLINES[discipCount];
                        for (int catCount = 0; catCount < disciplineDef.CATEGORIES.Count(); catCount++)
                            {
                            NORVERIO_DEFDISCIPLINECATEGORY category = disciplineDef.CATEGORIES[catCount];
                            for (int noteDefCount = 0; noteDefCount < category.NOTE_DEFS.Count(); noteDefCount++)
                                {
                                NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEF noteDef = category.NOTE_DEFS[noteDefCount];
                                for (int noteTypeDefCount = 0; noteTypeDefCount < noteDef.NOTE_DEF_TYPES.Count(); noteTypeDefCount++)
                                    {
                                    NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEFNOTE_DEF_TYPE noteDeftype = noteDef.NOTE_DEF_TYPES[noteTypeDefCount];

                                    // Case-sensitive, exact string comparison of the note type
                                    // codes.
                                    if (noteDeftype.NOTE_TYPE_CODE == drdisc_Ntype_Data["NTYPE_CODE"].ToString())
                                        {
                                        dr = NORVERIO_PLACEMENT.NORVERIO_DATA.NewRow();
                                        dr["DISC_CODE"] = drdisc_Ntype_Data["DISC_CODE"].ToString();
                                        dr["DISC_NAME"] = drdisc_Ntype_Data["DISC_NAME"].ToString();
                                        dr["DISC_DESC"] = drdisc_Ntype_Data["DISC_DESC"].ToString();
                                        dr["DISC_HELPURL"] = drdisc_Ntype_Data["DISC_HELPURL"].ToString();
                                        dr["NTYPE_CODE"] = drdisc_Ntype_Data["NTYPE_CODE"].ToString();
                                        dr["NTYPE_NAME"] = drdisc_Ntype_Data["NTYPE_NAME"].ToString();
                                        dr["NTYPE_DESC"] = drdisc_Ntype_Data["NTYPE_DESC"].ToString();
                                        dr["NTYPE_MENU"] = drdisc_Ntype_Data["NTYPE_MENU"].ToString();
                                        dr["NTYPE_LEGEND"] = drdisc_Ntype_Data["NTYPE_LEGEND"].ToString();
                                        // Turns the five predefined XML entity references back
                                        // into characters, after XmlSerializer has already decoded
                                        // the file once. &amp; is replaced first, so "&amp;lt;"
                                        // becomes "&lt;" and then "<".
                                        dr["CAT_CODE"] = category.CODE.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        dr["CAT_NAME"] = category.NAME.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        dr["CAT_DESC"] = category.DESCRIPTION.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        dr["BUBBLE_CODE"] = noteDeftype.BUBBLE_CODE;
                                        dr["NOTE_PREPEND"] = noteDef.PREPEND;
                                        dr["NOTE_JUST"] = noteDef.NOTE_JUSTIFICATION;
                                        dr["NOTE_TOP_LINE"] = noteDef.TOP_LINE;
                                        dr["NOTE_BOTTOM_LINE"] = noteDef.BOTTOM_LINE;
                                        // NOTE_LINE_COUNT keeps the number of lines. The lines
                                        // themselves are joined into one string, so lines "A" and
                                        // "B" become "A | B", and CmbNote_SelectionChanged later
                                        // turns each " | " back into a newline.
                                        dr["NOTE_LINE_COUNT"] = noteDef.NOTE.Count();
                                        dr["NOTE"] = String.Join(" | ", noteDef.NOTE);
                                        // The entities are decoded after the join, on the whole
                                        // joined string.
                                        dr["NOTE"] = dr["NOTE"].ToString().Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");


                                        NORVERIO_PLACEMENT.NORVERIO_DATA.Rows.Add(dr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            for (int discipCount = 0; discipCount < NORVERIOXmlData2.DISCIPLINES.Count(); discipCount++)
                {
                NORVERIO_DEFDISCIPLINE disciplineDef = NORVERIOXmlData2.DISCIPLINES[discipCount];

                // One BBL_DATA row per bubble per discipline. The PROPERTIES values are copied as
                // they are, and CmbNote_SelectionChanged finds a row by DISC_CODE and BUBBLE_CODE.
                for (int bblCount = 0; bblCount < disciplineDef.BUBBLES.Count(); bblCount++)
                    {
                    NORVERIO_DEFDISCIPLINEBUBBLE bubble = disciplineDef.BUBBLES[bblCount];
                    dr3 = NORVERIO_PLACEMENT.BBL_DATA.NewRow();
                    dr3["DISC_CODE"] = disciplineDef.CODE;
                    dr3["DISC_NAME"] = disciplineDef.NAME;
                    dr3["DISC_DESC"] = disciplineDef.DESCRIPTION;
                    dr3["DISC_HELPURL"] = disciplineDef.HELP_URL;
                    dr3["BUBBLE_CODE"] = bubble.CODE;
                    dr3["BUBBLE_NAME"] = bubble.NAME;
                    dr3["BUBBLE_DESC"] = bubble.DESCRIPTION;
                    dr3["LEADCL"] = bubble.PROPERTIES.LEADCL;
                    dr3["LEADST"] = bubble.PROPERTIES.LEADST;
                    dr3["LEADWT"] = bubble.PROPERTIES.LEADWT;
                    dr3["LGNDCL"] = bubble.PROPERTIES.LGNDCL;
                    dr3["LGNDDIST"] = bubble.PROPERTIES.LGNDDIST;
                    dr3["LGNDFNT"] = bubble.PROPERTIES.LGNDFNT;
                    dr3["LGNDLNWD"] = bubble.PROPERTIES.LGNDLNWD;
                    dr3["LGNDLNSPC"] = bubble.PROPERTIES.LGNDLNSPC;
                    dr3["LGNDMAXLN"] = bubble.PROPERTIES.LGNDMAXLN;
                    dr3["LGNDST"] = bubble.PROPERTIES.LGNDST;
                    dr3["LGNDTXTHT"] = bubble.PROPERTIES.LGNDTXTHT;
                    dr3["LGNDTXTWD"] = bubble.PROPERTIES.LGNDTXTWD;
                    dr3["LGNDWT"] = bubble.PROPERTIES.LGNDWT;
                    dr3["MGNOFFH"] = bubble.PROPERTIES.MGNOFFH;
                    dr3["MGNOFFV"] = bubble.PROPERTIES.MGNOFFV;
                    dr3["SCALEX"] = bubble.PROPERTIES.SCALEX;
                    dr3["SCALEY"] = bubble.PROPERTIES.SCALEY;

                    NORVERIO_PLACEMENT.BBL_DATA.Rows.Add(dr3);
                    }
                }
            for (int discipCount = 0; discipCount < NORVERIOXmlData2.DISCIPLINES.Count(); discipCount++)
                {
                NORVERIO_DEFDISCIPLINE disciplineDef = NORVERIOXmlData2.DISCIPLINES[discipCount];

                // CALLOUTS is the only list in LoadNotes tested for null. A discipline without it
                // adds no callout rows.
                if (disciplineDef.CALLOUTS != null)
                    {
                    for (int calloutCount = 0; calloutCount < disciplineDef.CALLOUTS.Count(); calloutCount++)
                        {
                        string callout = disciplineDef.CALLOUTS[calloutCount];
                        dr4 = NORVERIO_PLACEMENT.CALLOUT_DATA.NewRow();
                        dr4["DISC_CODE"] = disciplineDef.CODE;
                        dr4["DISC_NAME"] = disciplineDef.NAME;
                        dr4["DISC_DESC"] = disciplineDef.DESCRIPTION;
                        dr4["DISC_HELPURL"] = disciplineDef.HELP_URL;
                        dr4["CALLOUT_TEXT"] = callout.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");

                        NORVERIO_PLACEMENT.CALLOUT_DATA.Rows.Add(dr4);
                        }
                    }
                }
            // Filter the note types for the discipline

            discFilter = "DISC_CODE = 'ILM'";
            // DataTable.Select expression. Every filter built later in this class starts with this
            // string.
            DataRow[] filteredRows = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(discFilter);
            // Taken from NORVERIO_DATA rather than DISC_NTYPE_DATA, so a note type with no note
            // definitions does not appear in the menu. Distinct removes repeated menu names.
            var ntypeMenu = filteredRows.OfType<DataRow>().Select(k => k["NTYPE_MENU"].ToString()).Distinct();
            string[] noteTypeNames = ntypeMenu.ToArray();

            for (int x = 0; x < noteTypeNames.Length; x++)
                {
                // The menu names become the combo items themselves, and the later handlers read
                // SelectedItem as a string.
                cmbNoteType.Items.Add(noteTypeNames.GetValue(x));
                }
            //Get the Help URL
            helpurl = filteredRows[0]["DISC_HELPURL"].ToString();
            }



        private void cmbNoteType_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            // SelectedItem is null when nothing is selected. The ?? "" then filters on an empty
            // menu name, which matches no rows unless a menu name is empty.
            string selectedNoteType = (cmbNoteType.SelectedItem as string);
            bool restoreListSelection = false;

            // Single quotes are doubled for the Select expression language, so Owner's becomes
            // 'Owner''s'.
            noteTypeFilter = discFilter + " And NTYPE_MENU = '" + (selectedNoteType ?? "").Replace("'", "''") + "'";
            DataRow[] filteredRows = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteTypeFilter);
            var categoryNames = filteredRows.OfType<DataRow>().Select(k => k["CAT_NAME"].ToString()).Distinct();
            string[] categoryNameList = categoryNames.ToArray();

            //Get the last selected Value - before setting the listbox back to first position
            CatLastSelValue = (string)cmbCategory.SelectedValue;

            // If a category was selected, clearing the list changes the selection to none, and
            // cmbCategory_SelectionChanged runs once with an empty category name.
            cmbCategory.Items.Clear();
            cmbCategory.SelectedIndex = 0;
            // Searches for the previous category name in the new list, so a category shared by
            // both note types stays selected. For example, a previous category at position 2 in
            // the new list restores index 2.
            for (int x = 0; x < categoryNameList.Length; x++)
                {
                cmbCategory.Items.Add(categoryNameList.GetValue(x));
                if (CatLastSelValue == (string)categoryNameList.GetValue(x))
                    {
                    GlobalCatSelectionIndex = x;
                    restoreListSelection = true;
                    }
                }

            // With no match, the first category is chosen. GlobalCatSelectionIndex then still
            // holds an older value, but it is not used.
            if (restoreListSelection)
                cmbCategory.SelectedIndex = GlobalCatSelectionIndex;
            else
                cmbCategory.SelectedIndex = 0;
            }

        private void cmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            string categoryActiveItem = (cmbCategory.SelectedItem as string);

            // categoryFilter includes discFilter and noteTypeFilter, which itself begins with
            // discFilter. The result is "DISC_CODE = 'ILM' And DISC_CODE = 'ILM' And NTYPE_MENU =
            // 'X' And CAT_NAME = 'Y'"; the repeated clauses do not change which rows match.
            categoryFilter = discFilter + " And " + noteTypeFilter + " And CAT_NAME = '" + (categoryActiveItem ?? "").Replace("'", "''") + "'";
            DataRow[] filteredRows = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(categoryFilter);

            // There is no Distinct here, so a note text that appears in two rows of the category
            // is listed twice.
            var noteName = filteredRows.OfType<DataRow>().Select(k => k["NOTE"].ToString());

            string[] noteNameList = noteName.ToArray();

            cmbNote.Items.Clear();
            // A note selected before the Clear makes the list raise CmbNote_SelectionChanged with
            // no item, which returns early.
            cmbNote.SelectedIndex = 0;
            for (int x = 0; x < noteNameList.Length; x++)
                {
                // Looks up the rows for this exact note text. Only the first match supplies the
                // top and bottom line codes shown in the entry.
                string noteFilter = discFilter + " And " + noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + noteNameList.GetValue(x).ToString().Replace("'", "''") + "'";
                DataRow[] noteRows = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteFilter);

                if (noteRows.Count() > 0)
                    {
                    string code_1 = noteRows[0]["NOTE_TOP_LINE"].ToString();
                    string code_2 = noteRows[0]["NOTE_BOTTOM_LINE"].ToString();

                    // Entries read "TOP: note" or "TOP/BOTTOM: note". Top A1 and bottom B give
                    // "A1/B: note text", and CmbNote_SelectionChanged splits on the first ": " to
                    // recover the note.
                    if (code_2 == "")
                        cmbNote.Items.Add(code_1 + ": " + noteNameList.GetValue(x));
                    else
                        cmbNote.Items.Add(code_1 + "/" + code_2 + ": " + noteNameList.GetValue(x));
                    }

                }
            }


        private void CmbNote_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            // Null when the list has just been cleared by the category handler, and then nothing
            // is installed.
            if ((cmbNote.SelectedItem as string) != null)
                {
                string[] splitString = { ": " };
                // A count of 2 keeps any later ": " inside the note, so "A1: Lamp: type 2" gives
                // "A1" and "Lamp: type 2".
                string[] note = (cmbNote.SelectedItem as string).Split(splitString, 2, StringSplitOptions.None);

                string noteNameFilter = discFilter + " And " + noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + note[1].Replace("'","''") + "'";
                DataRow[] noteRows = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteNameFilter);
                string bblCode = "";

                // If no row matches, bblCode stays empty, and bubblenoteInfo2 keeps the note and
                // bubble values from the previous selection.
                if (noteRows.Count() > 0)
                    {
                    bubblenoteInfo2.LegendText = noteRows[0]["NTYPE_LEGEND"].ToString();
                    bblCode = noteRows[0]["BUBBLE_CODE"].ToString();


                    bubblenoteInfo2.NotePrepend = noteRows[0]["NOTE_PREPEND"].ToString();
                    bubblenoteInfo2.Code1 = noteRows[0]["NOTE_TOP_LINE"].ToString();
                    bubblenoteInfo2.Code2 = noteRows[0]["NOTE_BOTTOM_LINE"].ToString();
                    bubblenoteInfo2.Note_Just = noteRows[0]["NOTE_JUST"].ToString();

                    // The bubble is looked up within the same discipline, and only the first
                    // matching bubble row is used.
                    string bblFilter = discFilter + " And BUBBLE_CODE = '" + bblCode.Replace("'", "''") + "'";
                    DataRow[] bblRows = NORVERIO_PLACEMENT.BBL_DATA.Select(bblFilter);
                    if (bblRows.Count() > 0)
                        {
                        bubblenoteInfo2.LeaderWeight = bblRows[0]["LEADWT"].ToString();
                        bubblenoteInfo2.LeaderColor = bblRows[0]["LEADCL"].ToString();
                        bubblenoteInfo2.LeaderStyle = bblRows[0]["LEADST"].ToString();
                        bubblenoteInfo2.LegendFont = bblRows[0]["LGNDFNT"].ToString();
                        bubblenoteInfo2.LegendTextWidth = bblRows[0]["LGNDTXTWD"].ToString();
                        bubblenoteInfo2.LegendTextHeight = bblRows[0]["LGNDTXTHT"].ToString();
                        bubblenoteInfo2.LegendColor = bblRows[0]["LGNDCL"].ToString();
                        bubblenoteInfo2.LegendWeight = bblRows[0]["LGNDWT"].ToString();
                        bubblenoteInfo2.LegendStyle = bblRows[0]["LGNDST"].ToString();
                        bubblenoteInfo2.LegendDistance = bblRows[0]["LGNDDIST"].ToString();
                        bubblenoteInfo2.LegendLines = bblRows[0]["LGNDMAXLN"].ToString();
                        bubblenoteInfo2.LegendWidth = bblRows[0]["LGNDLNWD"].ToString();
                        bubblenoteInfo2.MarginOffsetH = bblRows[0]["MGNOFFH"].ToString();
                        bubblenoteInfo2.MarginOffsetV = bblRows[0]["MGNOFFV"].ToString();
                        bubblenoteInfo2.ScaleX = bblRows[0]["SCALEX"].ToString();
                        bubblenoteInfo2.ScaleY = bblRows[0]["SCALEY"].ToString();
                        bubblenoteInfo2.LineSpacing = bblRows[0]["LGNDLNSPC"].ToString();
                        }
                    }
                // The txt bubble forces legend text on and locks the checkbox. Any other code
                // re-enables the checkbox but keeps its checked state.
                if (bblCode.ToLower() == "txt")
                    {
                    // If the box was unchecked, this raises LegendText_Checked, which installs a
                    // placement while Note_text and BubbleCellname still hold the previous note's
                    // values, because they are set further down.
                    LegendText.IsChecked = true;
                    LegendText.IsEnabled = false;
                    }
                else
                    LegendText.IsEnabled = true;

                // Copies the checkbox states into the info. A null (indeterminate) state matches
                // neither test and leaves the earlier value.
                if (LegendText.IsChecked == true)
                    {
                    bubblenoteInfo2.WithLegendText = true;
                    }
                if (LegendText.IsChecked == false)
                    {
                    bubblenoteInfo2.WithLegendText = false;
                    }
                if (LeaderLine.IsChecked == true)
                    {
                    bubblenoteInfo2.Leader = true;
                    }
                if (LeaderLine.IsChecked == false)
                    {
                    bubblenoteInfo2.Leader = false;
                    }

                if ((cmbNote.SelectedItem as string) != null)
                    {
                    // Undoes the " | " join from LoadNotes, so "A | B" becomes two lines. The cell
                    // name is the lower-cased bubble code, so "TXT" gives "txt".
                    bubblenoteInfo2.Note_text = note[1].Replace(" | ", "\n");
                    bubblenoteInfo2.BubbleCellname = bblCode.ToLower();
                    // Passes the filled info and the illumination cell library resource to
                    // PlaceCell.
                    GetPlaceCell2.InstallNewInstance(bubblenoteInfo2, PlaceBubbleNote.Properties.Resources.cellib_Illumination);
                    }
                }
            }
        private void LegendText_Checked(object sender, RoutedEventArgs e)
            {
            // Only the legend flag changes; every other setting comes from the last note
            // selection.
            bubblenoteInfo2.WithLegendText = true;
            GetPlaceCell2.InstallNewInstance(bubblenoteInfo2, PlaceBubbleNote.Properties.Resources.cellib_Illumination);
            }

        private void LegendText_Unchecked(object sender, RoutedEventArgs e)
            {

            // Same as LegendText_Checked, with legend text switched off.
            bubblenoteInfo2.WithLegendText = false;
            GetPlaceCell2.InstallNewInstance(bubblenoteInfo2, PlaceBubbleNote.Properties.Resources.cellib_Illumination);
            }

        private void LeaderLine_Checked(object sender, RoutedEventArgs e)
            {
            // Only the leader flag changes before the placement is installed again.
            bubblenoteInfo2.Leader = true;
            GetPlaceCell2.InstallNewInstance(bubblenoteInfo2, PlaceBubbleNote.Properties.Resources.cellib_Illumination);
            }

        private void LeaderLine_Unchecked(object sender, RoutedEventArgs e)
            {
            // Same as LeaderLine_Checked, with the leader switched off.
            bubblenoteInfo2.Leader = false;
            GetPlaceCell2.InstallNewInstance(bubblenoteInfo2, PlaceBubbleNote.Properties.Resources.cellib_Illumination);
            }

        private void cmd_Help(object sender, RoutedEventArgs e)
            {
            // Passes the help URL read from the first ILM row in LoadNotes to Process.Start.
            System.Diagnostics.Process.Start(helpurl);
            }

        private void Place_button_Click(object sender, RoutedEventArgs e)
            {
            // Installs again with the settings already in bubblenoteInfo2; nothing is re-read from
            // the tables or the combo boxes.
            GetPlaceCell2.InstallNewInstance(bubblenoteInfo2, PlaceBubbleNote.Properties.Resources.cellib_Illumination);
            }
        }
    }
