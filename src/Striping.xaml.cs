/*
 * Reads note definitions from Striping.xml, lets the user pick one through a chain of combo boxes,
 * and passes the chosen note, bubble style and callouts to a cell-placement helper. LoadNotes
 * flattens the deserialized disciplines, note types, categories, note definitions, bubbles and
 * callouts into the static tables on NORVERIO_PLACEMENT, then fills the note-type list from the
 * rows whose DISC_CODE is STR. Each selection narrows the next list by building a DataTable.Select
 * filter from the filter stored by the step before it, so the handlers must fire in the order note
 * type, category, note. Every change to the note, legend, leader or callouts updates the one
 * shared BubbleNoteInfo and calls InstallNewInstance with it and the striping cell library
 * resource. OpenWindow creates a window only when none is held, and closing clears the shared
 * tables and may start the default command.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET.WPF;
using Bentley.MstnPlatformNET;
using PlaceBubbleNote.Properties;
using System.Diagnostics;

namespace PlaceBubbleNote
{
    /// <summary>
    /// Interaction logic for Striping.xaml
    /// </summary>
    public partial class Striping : Window
    {
        /// <summary>
        /// Held while a window is open: OpenWindow creates one only when this is null and OnClosed
        /// sets it back to null, so a second OpenWindow call on an open window does nothing.
        /// </summary>
        private static Striping s_window4;
        NORVERIO_DEF NORVERIOXmlData4;
        /// <summary>
        /// Receives bubblenoteInfo4 on every InstallNewInstance call in this class, always paired
        /// with the striping cell library resource.
        /// </summary>
        private PlaceCell GetPlaceCell4 = new PlaceCell();
        /// <summary>
        /// One mutable record shared by all handlers; each handler overwrites only some fields, so
        /// values from earlier selections stay until something replaces them.
        /// </summary>
        private BubbleNoteInfo bubblenoteInfo4 = new BubbleNoteInfo();
        /// <summary>
        /// Attached in the constructor and detached then disposed in OnClosed; it must outlive the
        /// window's own close processing.
        /// </summary>
        private WPFInteropHelper m_wndHelper4;
        /// <summary>
        /// Closewindow sets this before calling Close so OnClosed skips StartDefaultCommand;
        /// OnClosed then sets it back to false so the next user-initiated close starts the default
        /// command again.
        /// </summary>
        public static bool _disableClose;
        /// <summary>
        /// The category shown before the note type changed, kept so the same category can be
        /// selected again if the new note type also has it.
        /// </summary>
        public string CatLastSelValue = string.Empty;
        /// <summary>
        /// False after LoadNotes and set true by any callout combo change; CmbNote_SelectionChanged
        /// uses it to choose between rebuilding both callout lists and keeping the text the user
        /// already has.
        /// </summary>
        public static bool COSelectedFlag;
        /// <summary>
        /// Last text seen in the top callout combo; CmbNote_SelectionChanged compares it with the
        /// current text to decide whether to insert that text at the top of the list.
        /// </summary>
        public string SelectecdTextTop = string.Empty;
        public string SelectecdTextBottom = string.Empty;
        /// <summary>
        /// The three filters build on each other: discFilter is set in LoadNotes, noteTypeFilter
        /// adds the note menu text, and categoryFilter adds the category name, each embedding the
        /// one before it.
        /// </summary>
        public string discFilter = string.Empty;
        public string noteTypeFilter = string.Empty;
        public string categoryFilter = string.Empty;
        /// <summary>
        /// Taken from the first STR row in LoadNotes and opened by cmd_Help.
        /// </summary>
        string helpURL = string.Empty;
        /// <summary>
        /// Only read when restoreListSelection is true in cmbNoteType_SelectionChanged, which sets
        /// it in the same pass.
        /// </summary>
        public static int GlobalCatSelectionIndex;

        /// <summary>
        /// Other bubble tool windows are closed first, and the window is attached to the host only
        /// after InitializeComponent has built its controls.
        /// </summary>
        public Striping()
        {
            // If there is another Striping window open, close it.
            GlobalSettings.CloseAllBubbleToolWindows();

            InitializeComponent();
            m_wndHelper4 = new WPFInteropHelper(this);
            m_wndHelper4.Attach(AppAddin.MyAddin, true, "Place Note Striping");
        }

        /// <summary>
        /// The tables are reset before base.OnClosed and the interop helper is released after it.
        /// DataTable.Reset drops columns as well as rows, so LoadNotes has to rebuild the columns
        /// before the next window can fill these tables.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Put the shared tool status back to its unknown value so other tools don't see this
            // window as active.
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;

            if (!_disableClose)
            {
                AppAddin.ComApp.CommandState.StartDefaultCommand();
            }

            _disableClose = false;
            NORVERIO_PLACEMENT.NORVERIO_DATA.Reset();
            NORVERIO_PLACEMENT.BBL_DATA.Reset();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Reset();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Reset();
            base.OnClosed(e);

            //disassociate from MicroStation's main window
            m_wndHelper4.Detach();
            m_wndHelper4.Dispose();
            s_window4 = null;
        }

        /// <summary>
        /// The argument isn't read; it only matches the signature the caller expects.
        /// </summary>
        public static void OpenWindow(string unparsed)
        {
            if (s_window4 == null)
            {
                s_window4 = new Striping();
                s_window4.Show();
            }
        }

        /// <summary>
        /// Does nothing when no window is open or a programmatic close is already in progress,
        /// which keeps a nested call from closing twice.
        /// </summary>
        public static void Closewindow()
        {
            if ((s_window4 != null) && !_disableClose)
            {
                _disableClose = true;
                s_window4.Close();
            }
        }

        /// <summary>
        /// Setting the note-type index raises its SelectionChanged handler, which fills the
        /// categories and sets their index. That in turn fills the notes, so the first note is
        /// loaded in one step. The category and note indexes are set again afterwards, once their
        /// lists hold items.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Load the notes and disciplines into a data table.
            LoadNotes();

            cmbNoteType.SelectedIndex = 0;
            cmbCategory.SelectedIndex = 0;
            cmbNote.SelectedIndex = 0;
      }

        /// <summary>
        /// Builds all four tables from scratch on every load and then fills only the note-type
        /// combo; the later combos are filled by the selection handlers.
        /// </summary>
        private void LoadNotes()
        {
            // Load the striping specific notes
            XmlSerializer serializer = new XmlSerializer(typeof(NORVERIO_DEF));
            // The configured path is joined to the file name with no separator, so its value must
            // already end with one. A missing file makes the StreamReader constructor throw before
            // any table is touched.
            using (TextReader reader = new StreamReader(GlobalSettings.CfgVarValue_xmlpath.ToString() + "Striping.xml"))
            {
                object obj = serializer.Deserialize(reader);
                NORVERIOXmlData4 = (NORVERIO_DEF)obj;
            }
            // Cleared so that the first note selection after loading rebuilds both callout lists.
            COSelectedFlag = false;
            // Clearing all variables on load
            NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();
            // Clear removes rows only. After a Reset in OnClosed the tables have no columns, and
            // the rows below set their fields by column name, so the Create_ calls must run before
            // any row is filled.
            NORVERIO_PLACEMENT.BBL_DATA.Clear();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Clear();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Clear();
            //
            NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
            NORVERIO_PLACEMENT.Create_BBL_TabColumns();
            NORVERIO_PLACEMENT.Create_CALLOUT_TabColumns();
            NORVERIO_PLACEMENT.Create_DISC_NTYPE_TabColumns();


            // First pass: one DISC_NTYPE row for each discipline and note-type pair. For example,
            // disciplines with three and one note types give four rows.
            for (var iDiscipline = 0; iDiscipline < NORVERIOXmlData4.DISCIPLINES.Count(); iDiscipline++)
            {
                var discipline = NORVERIOXmlData4.DISCIPLINES[iDiscipline];
                for (var iNoteType = 0; iNoteType < discipline.NOTE_TYPES.Count(); iNoteType++)
                {
                    var notetype = discipline.NOTE_TYPES[iNoteType];
                    //
                    var Row2 = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.NewRow();
                    Row2["DISC_CODE"] = discipline.CODE;
                    Row2["DISC_NAME"] = discipline.NAME;
                    Row2["DISC_DESC"] = discipline.DESCRIPTION;
                    Row2["DISC_HELPURL"] = discipline.HELP_URL;
                    Row2["NTYPE_CODE"] = notetype.CODE;
                    Row2["NTYPE_NAME"] = notetype.NAME;
                    Row2["NTYPE_DESC"] = notetype.DESCRIPTION;
                    Row2["NTYPE_MENU"] = notetype.MENU;
                    Row2["NTYPE_LEGEND"] = notetype.LEGEND;

                    //
                    NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows.Add(Row2);
                }
            }

            // Second pass: for each discipline and note-type row, it finds the discipline with the
            // same code, walks categories, note definitions and their type entries, and adds one
            // NORVERIO row for each type entry whose NOTE_TYPE_CODE matches. A note definition
            // with type entries A and B under one discipline therefore gives two rows, each
            // carrying its own BUBBLE_CODE.
            foreach (DataRow odotrow in NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows)
            {
                for (var iDiscipline = 0; iDiscipline < NORVERIOXmlData4.DISCIPLINES.Count(); iDiscipline++)
                {
                    if (NORVERIOXmlData4.DISCIPLINES[iDiscipline].CODE == odotrow["DISC_CODE"].ToString())
                    {
                        var discipline = NORVERIOXmlData4.DISCIPLINES[iDiscipline];
                        for (var iNoteCategory = 0; iNoteCategory < discipline.CATEGORIES.Count(); iNoteCategory++)
                        {
                            var notecategories = discipline.CATEGORIES[iNoteCategory];
                            for (var iNoteDef = 0; iNoteDef < notecategories.NOTE_DEFS.Count(); iNoteDef++)
                            {
                                var notedef = notecategories.NOTE_DEFS[iNoteDef];
                                for (var iNoteDefType = 0; iNoteDefType < notedef.NOTE_DEF_TYPES.Count(); iNoteDefType++)
                                {
                                    var notedeftype = notedef.NOTE_DEF_TYPES[iNoteDefType];
                                    if (notedeftype.NOTE_TYPE_CODE == odotrow["NTYPE_CODE"].ToString())
                                    {
                                        
                                        var Row2 = NORVERIO_PLACEMENT.NORVERIO_DATA.NewRow();
                                        Row2["DISC_CODE"] = odotrow["DISC_CODE"].ToString();
                                        Row2["DISC_NAME"] = odotrow["DISC_NAME"].ToString();
                                        Row2["DISC_DESC"] = odotrow["DISC_DESC"].ToString();
                                        Row2["DISC_HELPURL"] = odotrow["DISC_HELPURL"].ToString();
                                        Row2["NTYPE_CODE"] = odotrow["NTYPE_CODE"].ToString();
                                        Row2["NTYPE_NAME"] = odotrow["NTYPE_NAME"].ToString();
                                        Row2["NTYPE_DESC"] = odotrow["NTYPE_DESC"].ToString();
                                        Row2["NTYPE_MENU"] = odotrow["NTYPE_MENU"].ToString();
                                        Row2["NTYPE_LEGEND"] = odotrow["NTYPE_LEGEND"].ToString();
                                        // The deserializer has already decoded real XML entities,
                                        // so these Replace calls only act on entity text that is
                                        // still literal in the value, such as a doubly escaped
                                        // "&amp;amp;". All five become their plain characters.
                                        // The same chain is used for category code, name,
                                        // description and callout text, so any change must be made
                                        // to all of them.
                                        Row2["CAT_CODE"] = notecategories.CODE.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        Row2["CAT_NAME"] = notecategories.NAME.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        Row2["CAT_DESC"] = notecategories.DESCRIPTION.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        Row2["BUBBLE_CODE"] = notedeftype.BUBBLE_CODE;
                                        Row2["NOTE_PREPEND"] = notedef.PREPEND;
                                        Row2["NOTE_JUST"] = notedef.NOTE_JUSTIFICATION;
                                        Row2["NOTE_TOP_LINE"] = notedef.TOP_LINE;
                                        Row2["NOTE_BOTTOM_LINE"] = notedef.BOTTOM_LINE;
                                        // The count and the joined text describe the same NOTE
                                        // array: lines ONE and TWO give a count of 2 and the text
                                        // "ONE | TWO", which CmbNote_SelectionChanged turns back
                                        // into separate lines.
                                        Row2["NOTE_LINE_COUNT"] = notedef.NOTE.Count();
                                        Row2["NOTE"] = string.Join(" | ", notedef.NOTE);

                                        NORVERIO_PLACEMENT.NORVERIO_DATA.Rows.Add(Row2);
                                    }
                                }
                            }
                        }
                    }

                }
            }

            // One BBL row for each bubble in each discipline, with its style properties copied
            // unchanged; CmbNote_SelectionChanged looks them up by discipline and bubble code.
            for (var iDiscipline = 0; iDiscipline < NORVERIOXmlData4.DISCIPLINES.Count(); iDiscipline++)
            {
                var discipline = NORVERIOXmlData4.DISCIPLINES[iDiscipline];
                for (var iBubble = 0; iBubble < discipline.BUBBLES.Count(); iBubble++)
                {
                    var bubble = discipline.BUBBLES[iBubble];
                    //
                    DataRow Row2 = NORVERIO_PLACEMENT.BBL_DATA.NewRow();
                    Row2["DISC_CODE"] = discipline.CODE;
                    Row2["DISC_NAME"] = discipline.NAME;
                    Row2["DISC_DESC"] = discipline.DESCRIPTION;
                    Row2["DISC_HELPURL"] = discipline.HELP_URL;
                    Row2["BUBBLE_CODE"] = bubble.CODE;
                    Row2["BUBBLE_NAME"] = bubble.NAME;
                    Row2["BUBBLE_DESC"] = bubble.DESCRIPTION;
                    Row2["LEADCL"] = bubble.PROPERTIES.LEADCL;
                    Row2["LEADST"] = bubble.PROPERTIES.LEADST;
                    Row2["LEADWT"] = bubble.PROPERTIES.LEADWT;
                    Row2["LGNDCL"] = bubble.PROPERTIES.LGNDCL;
                    Row2["LGNDDIST"] = bubble.PROPERTIES.LGNDDIST;
                    Row2["LGNDFNT"] = bubble.PROPERTIES.LGNDFNT;
                    Row2["LGNDLNWD"] = bubble.PROPERTIES.LGNDLNWD;
                    Row2["LGNDLNSPC"] = bubble.PROPERTIES.LGNDLNSPC;
                    Row2["LGNDMAXLN"] = bubble.PROPERTIES.LGNDMAXLN;
                    Row2["LGNDST"] = bubble.PROPERTIES.LGNDST;
                    Row2["LGNDTXTHT"] = bubble.PROPERTIES.LGNDTXTHT;
                    Row2["LGNDTXTWD"] = bubble.PROPERTIES.LGNDTXTWD;
                    Row2["LGNDWT"] = bubble.PROPERTIES.LGNDWT;
                    Row2["MGNOFFH"] = bubble.PROPERTIES.MGNOFFH;
                    Row2["MGNOFFV"] = bubble.PROPERTIES.MGNOFFV;
                    Row2["SCALEX"] = bubble.PROPERTIES.SCALEX;
                    Row2["SCALEY"] = bubble.PROPERTIES.SCALEY;
                    //
                    NORVERIO_PLACEMENT.BBL_DATA.Rows.Add(Row2);
                }
            }

            for (var iDiscipline = 0; iDiscipline < NORVERIOXmlData4.DISCIPLINES.Count(); iDiscipline++)
            {
                var discipline = NORVERIOXmlData4.DISCIPLINES[iDiscipline];
                // A discipline with no callouts list is skipped, so it simply contributes no
                // CALLOUT rows.
                if (discipline.CALLOUTS != null)
                {
                    for (var iCallout = 0; iCallout < discipline.CALLOUTS.Count(); iCallout++)
                    {
                        var callout = discipline.CALLOUTS[iCallout];
                        //
                        DataRow Row2 = NORVERIO_PLACEMENT.CALLOUT_DATA.NewRow();
                        Row2["DISC_CODE"] = discipline.CODE;
                        Row2["DISC_NAME"] = discipline.NAME;
                        Row2["DISC_DESC"] = discipline.DESCRIPTION;
                        Row2["DISC_HELPURL"] = discipline.HELP_URL;
                        Row2["CALLOUT_TEXT"] = callout.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                        //
                        NORVERIO_PLACEMENT.CALLOUT_DATA.Rows.Add(Row2);
                    }
                }
            }

            // Populate the note type combo box.

            discFilter = "DISC_CODE = 'STR'";

            // Only notes of the STR discipline feed the menus; every later filter starts from this
            // string.
            DataRow[] foundNoteTypes = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(discFilter);

            // Distinct removes repeated menu texts, because each note definition row repeats its
            // note type's menu text.
            string[] ntypes = foundNoteTypes.OfType<DataRow>().Select(k => k["NTYPE_MENU"].ToString()).Distinct().ToArray();
            for (var iNoteType = 0; iNoteType < ntypes.Length; iNoteType++)
            {
                cmbNoteType.Items.Add(ntypes.GetValue(iNoteType));
            }

            // Assumes at least one STR row exists, because it takes the help link from the first
            // match.
            helpURL = foundNoteTypes[0]["DISC_HELPURL"].ToString();
        }

        /// <summary>
        /// Rebuilds the category list for the chosen note type and tries to keep the previously
        /// chosen category selected.
        /// </summary>
        private void cmbNoteType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Filter the entire notes data, to only show the selection notes type.
            // Remove the duplicates, and extract the categories.

            string selectedItem = cmbNoteType.SelectedItem as string;
            bool restoreListSelection = false;
            if (selectedItem != null)
            {
                // Single quotes are doubled because the value sits inside a quoted DataTable
                // expression literal: a menu text of EDGE'S becomes 'EDGE''S'.
                noteTypeFilter = discFilter + " And NTYPE_MENU = '" + selectedItem.Replace("'", "''") + "'";

                string[] foundCategories = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteTypeFilter)
                            .OfType<DataRow>().Select(k => k["CAT_NAME"].ToString()).Distinct().ToArray(); 

                // Read before Items.Clear wipes the selection. With plain string items and no
                // SelectedValuePath, SelectedValue is the item text itself.
                CatLastSelValue = (string)cmbCategory.SelectedValue;
                cmbCategory.Items.Clear();
                cmbCategory.SelectedIndex = 0;
                // Example: if the previous category was CURB and the new list is LANE, CURB, then
                // index 1 is recorded and selected again. If the previous category is absent, the
                // first category is selected.
                for (var iCategory = 0; iCategory < foundCategories.Length; iCategory++)
                {
                    cmbCategory.Items.Add(foundCategories.GetValue(iCategory));

                    if (CatLastSelValue == (string)foundCategories.GetValue(iCategory))
                    {
                        GlobalCatSelectionIndex = iCategory;
                        restoreListSelection = true;
                    }
                }

                if (restoreListSelection)
                {
                    cmbCategory.SelectedIndex = GlobalCatSelectionIndex;
                }
                else
                {
                    cmbCategory.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Lists every note in the chosen category as a display string that starts with its line
        /// codes.
        /// </summary>
        private void cmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedItem = cmbCategory.SelectedItem as string;
            if (selectedItem != null)
            {
                // noteTypeFilter already contains discFilter, so the discipline condition appears
                // twice; combining the same condition with And gives the same rows.
                categoryFilter = discFilter + " And " + noteTypeFilter + " And CAT_NAME = '" + selectedItem.Replace("'", "''") + "'";
                // No Distinct here, so a note text found in several rows of the category is listed
                // once per row.
                string[] foundNotes = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(categoryFilter)
                            .OfType<DataRow>().Select(k => k["NOTE"].ToString()).ToArray();

                cmbNote.Items.Clear();
                cmbNote.SelectedIndex = 0;
                // Extract all the notes that are only that note type selected
                for (var iNote = 0; iNote < foundNotes.Length; iNote++)
                {
                    // Looks up the codes for each note text. If several rows share the same text,
                    // every entry for that text takes the codes of the first match.
                    var noteFilter = discFilter + " And " + noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + foundNotes.GetValue(iNote).ToString().Replace("'", "''") + "'";
                    DataRow[] foundNotesData = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteFilter);
                    if (foundNotesData.Count() > 0)
                    {
                        string firstcode = foundNotesData[0]["NOTE_TOP_LINE"].ToString();
                        string secondcode = foundNotesData[0]["NOTE_BOTTOM_LINE"].ToString();
                        // An empty bottom code gives "S1: ONE | TWO", while a bottom code of X
                        // gives "S1/X: ONE | TWO". CmbNote_SelectionChanged depends on the ": "
                        // that follows the codes.
                        if (secondcode == "")
                        {
                            cmbNote.Items.Add(firstcode + ": " + foundNotes.GetValue(iNote));
                        }
                        else
                        {
                            cmbNote.Items.Add(firstcode + "/" + secondcode + ": " + foundNotes.GetValue(iNote));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the chosen display string back into its data row, copies the note and bubble style
        /// into bubblenoteInfo4, refreshes the callout lists, syncs the checkbox state and installs
        /// a new instance.
        /// </summary>
        private void CmbNote_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selectedItem = cmbNote.SelectedItem as string;
            if (selectedItem != null)
            {
                string[] Delimiters = { ": " };
                // This split relies on the "CODE: note" or "TOP/BOTTOM: note" display format built
                // in the category handler. Element 1 is the text after the first ": ", so a note
                // containing a further ": " is kept whole, and an empty code still gives two parts.
                string[] NotelineCode = selectedItem.Split(Delimiters, 2, StringSplitOptions.None);
                string noteFilter = discFilter + " And " + noteTypeFilter + " And " + categoryFilter +
                    " And NOTE = '" + NotelineCode[1].Replace("'", "''") + "'";
                // When several rows match, only the first supplies the codes, bubble and
                // justification.
                DataRow[] foundBubblenote = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteFilter);

                string strBubble = "";

                if (foundBubblenote.Count() > 0)
                {
                    bubblenoteInfo4.LegendText = foundBubblenote[0]["NTYPE_LEGEND"].ToString();
                    strBubble = foundBubblenote[0]["BUBBLE_CODE"].ToString();
                    bubblenoteInfo4.NotePrepend = foundBubblenote[0]["NOTE_PREPEND"].ToString();
                    bubblenoteInfo4.Code1 = foundBubblenote[0]["NOTE_TOP_LINE"].ToString();
                    bubblenoteInfo4.Code2 = foundBubblenote[0]["NOTE_BOTTOM_LINE"].ToString();
                    bubblenoteInfo4.Note_Just = foundBubblenote[0]["NOTE_JUST"].ToString();

                    // The bubble is looked up within the same discipline. If no bubble row
                    // matches, every style field keeps its value from the previous note.
                    string bblFilter = discFilter + " And BUBBLE_CODE = '" + strBubble + "'";
                    DataRow[] foundbubblesData = NORVERIO_PLACEMENT.BBL_DATA.Select(bblFilter);
                    if (foundbubblesData.Count() > 0)
                    {
                        bubblenoteInfo4.LeaderWeight = foundbubblesData[0]["LEADWT"].ToString();
                        bubblenoteInfo4.LeaderColor = foundbubblesData[0]["LEADCL"].ToString();
                        bubblenoteInfo4.LeaderStyle = foundbubblesData[0]["LEADST"].ToString();
                        //
                        bubblenoteInfo4.LegendFont = foundbubblesData[0]["LGNDFNT"].ToString();
                        bubblenoteInfo4.LegendTextWidth = foundbubblesData[0]["LGNDTXTWD"].ToString();
                        bubblenoteInfo4.LegendTextHeight = foundbubblesData[0]["LGNDTXTHT"].ToString();
                        bubblenoteInfo4.LegendColor = foundbubblesData[0]["LGNDCL"].ToString();
                        bubblenoteInfo4.LegendWeight = foundbubblesData[0]["LGNDWT"].ToString();
                        bubblenoteInfo4.LegendStyle = foundbubblesData[0]["LGNDST"].ToString();
                        bubblenoteInfo4.LegendDistance = foundbubblesData[0]["LGNDDIST"].ToString();
                        bubblenoteInfo4.LegendLines = foundbubblesData[0]["LGNDMAXLN"].ToString();
                        bubblenoteInfo4.LegendWidth = foundbubblesData[0]["LGNDLNWD"].ToString();
                        //
                        bubblenoteInfo4.MarginOffsetH = foundbubblesData[0]["MGNOFFH"].ToString();
                        bubblenoteInfo4.MarginOffsetV = foundbubblesData[0]["MGNOFFV"].ToString();
                        bubblenoteInfo4.ScaleX = foundbubblesData[0]["SCALEX"].ToString();
                        bubblenoteInfo4.ScaleY = foundbubblesData[0]["SCALEY"].ToString();
                        bubblenoteInfo4.LineSpacing = foundbubblesData[0]["LGNDLNSPC"].ToString();
                    }

                    // Fill Callouts
                    string[] foundCallouts = NORVERIO_PLACEMENT.CALLOUT_DATA.Select(discFilter)
                                .OfType<DataRow>().Select(k => k["CALLOUT_TEXT"].ToString()).Distinct().ToArray();
                    // Once a callout has been chosen or typed, the lists aren't rebuilt; a current
                    // text that differs from the last recorded one is inserted at the top instead,
                    // so the choice survives a note change.
                    if (COSelectedFlag == true)
                    {
                        if (cmbTopCO.Text.Length > 0 && SelectecdTextTop != cmbTopCO.Text)
                        {
                            cmbTopCO.Items.Insert(0, cmbTopCO.Text);
                        }
                        if (cmbBottomCO.Text.Length > 0 && SelectecdTextBottom != cmbBottomCO.Text)
                        {
                            cmbBottomCO.Items.Insert(0, cmbBottomCO.Text);
                        }
                    }
                    else
                    {
                        // Rebuild path: each list starts with an empty entry, so index 0 means no
                        // callout, followed by the discipline's callouts. Moving the selection to
                        // index 0 raises the callout SelectionChanged handlers, which set
                        // COSelectedFlag.
                        cmbTopCO.Items.Clear();
                        cmbBottomCO.Items.Clear();
                        cmbTopCO.Items.Insert(0, "");
                        cmbBottomCO.Items.Insert(0, "");
                        for (var iCallouts = 0; iCallouts < foundCallouts.Length; iCallouts++)
                        {
                            cmbTopCO.Items.Add(foundCallouts.GetValue(iCallouts));
                        }
                        for (var iCallouts = 0; iCallouts < foundCallouts.Length; iCallouts++)
                        {
                            cmbBottomCO.Items.Add(foundCallouts.GetValue(iCallouts));
                        }
                        cmbTopCO.SelectedIndex = 0;
                        cmbBottomCO.SelectedIndex = 0;
                    }
                }


                // A bubble code of txt, in any letter case, forces the legend on and locks the
                // checkbox. Any other code unlocks it but leaves its checked state as it was.
                if (strBubble.ToLower() == "txt")
                {
                    LegendText.IsChecked = true;
                    LegendText.IsEnabled = false;
                }
                else
                {
                    LegendText.IsEnabled = true;
                }



                // Legend Display
                if (LegendText.IsChecked == true)
                {
                    bubblenoteInfo4.WithLegendText = true;
                }

                if (LegendText.IsChecked == false)
                {
                    bubblenoteInfo4.WithLegendText = false;
                }

                // Leader
                if (LeaderLine.IsChecked == true)
                {
                    bubblenoteInfo4.Leader = true;
                }

                if (LeaderLine.IsChecked == false)
                {
                    bubblenoteInfo4.Leader = false;
                }

                // Load Note
                if (selectedItem != null)
                {
                    // Reverses the join made in LoadNotes, so "ONE | TWO" becomes the two lines
                    // ONE and TWO.
                    bubblenoteInfo4.Note_text = NotelineCode[1].Replace(" | ", "\n");
                    bubblenoteInfo4.BubbleCellname = strBubble;

                    if (bubblenoteInfo4.BubbleCellname != null)
                    {
                        // Each note selection sends the fully updated record to the placement
                        // helper.
                        GetPlaceCell4.InstallNewInstance(bubblenoteInfo4, Properties.Resources.cellib_striping);
                    }
                }
            }

        }

        /// <summary>
        /// The checkbox handlers change one flag and reinstall at once. They also fire when
        /// CmbNote_SelectionChanged sets IsChecked for a txt bubble.
        /// </summary>
        private void LegendText_Checked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo4.WithLegendText = true;
            GetPlaceCell4.InstallNewInstance(bubblenoteInfo4, Properties.Resources.cellib_striping);
        }

        private void LegendText_Unchecked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo4.WithLegendText = false;
            GetPlaceCell4.InstallNewInstance(bubblenoteInfo4, Properties.Resources.cellib_striping);
        }

        private void LeaderLine_Checked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo4.Leader = true;
            GetPlaceCell4.InstallNewInstance(bubblenoteInfo4, Properties.Resources.cellib_striping);
        }

        private void LeaderLine_Unchecked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo4.Leader = false;
            GetPlaceCell4.InstallNewInstance(bubblenoteInfo4, Properties.Resources.cellib_striping);
        }

        // Open URL of Specific Help for the selected discipline.
        private void cmd_Help(object sender, RoutedEventArgs e)
        {
            // Process.Start opens the stored link with the system's default handler.
            System.Diagnostics.Process.Start(helpURL);
        }

        /// <summary>
        /// Records the selection as the last seen top text so that CmbNote_SelectionChanged won't
        /// insert it again, copies the checkbox state and reinstalls. Installing waits until
        /// BubbleCellname is non-null, which the note handler sets.
        /// </summary>
        private void CmbTopCO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            COSelectedFlag = true;
            string selectedItem = cmbTopCO.SelectedItem as string;
            SelectecdTextTop = selectedItem;
            if (selectedItem != null)
            {
                bubblenoteInfo4.TopCallout = selectedItem;
                if (LegendText.IsChecked == true)
                {
                    bubblenoteInfo4.WithLegendText = true;
                }

                if (LegendText.IsChecked == false)
                {
                    bubblenoteInfo4.WithLegendText = false;
                }

                // Leader
                if (LeaderLine.IsChecked == true)
                {
                    bubblenoteInfo4.Leader = true;
                }

                if (LeaderLine.IsChecked == false)
                {
                    bubblenoteInfo4.Leader = false;
                }

                if (bubblenoteInfo4.BubbleCellname != null)
                {
                    GetPlaceCell4.InstallNewInstance(bubblenoteInfo4, Properties.Resources.cellib_striping);
                }
            }
        }

        /// <summary>
        /// The bottom-callout counterpart of CmbTopCO_SelectionChanged, writing BottomCallout and
        /// SelectecdTextBottom instead.
        /// </summary>
        private void CmbBottomCO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            COSelectedFlag = true;
            string selectedItem = cmbBottomCO.SelectedItem as string;
            SelectecdTextBottom = selectedItem;
            if (selectedItem != null)
            {
                bubblenoteInfo4.BottomCallout = selectedItem;
                if (LegendText.IsChecked == true)
                {
                    bubblenoteInfo4.WithLegendText = true;
                }

                if (LegendText.IsChecked == false)
                {
                    bubblenoteInfo4.WithLegendText = false;
                }

                // Leader
                if (LeaderLine.IsChecked == true)
                {
                    bubblenoteInfo4.Leader = true;
                }

                if (LeaderLine.IsChecked == false)
                {
                    bubblenoteInfo4.Leader = false;
                }

                if (bubblenoteInfo4.BubbleCellname != null)
                {
                    GetPlaceCell4.InstallNewInstance(bubblenoteInfo4, Properties.Resources.cellib_striping);
                }
            }
        }

        /// <summary>
        /// Runs on every edit of the top callout text, so each keystroke reinstalls with the typed
        /// text as TopCallout and records it for CmbNote_SelectionChanged.
        /// </summary>
        private void CmbTopCO_TextChanged(object sender, TextChangedEventArgs e)
        {
            COSelectedFlag = true;
            string selectedItem = cmbTopCO.Text;
            SelectecdTextTop = selectedItem;
            if (selectedItem != null)
            {
                bubblenoteInfo4.TopCallout = selectedItem;
                if (LegendText.IsChecked == true)
                {
                    bubblenoteInfo4.WithLegendText = true;
                }

                if (LegendText.IsChecked == false)
                {
                    bubblenoteInfo4.WithLegendText = false;
                }

                // Leader
                if (LeaderLine.IsChecked == true)
                {
                    bubblenoteInfo4.Leader = true;
                }

                if (LeaderLine.IsChecked == false)
                {
                    bubblenoteInfo4.Leader = false;
                }

                if (bubblenoteInfo4.BubbleCellname != null)
                {
                    GetPlaceCell4.InstallNewInstance(bubblenoteInfo4, Properties.Resources.cellib_striping);

                    ComboBox comboBox = cmbTopCO;
                    // After reinstalling, focus is put back on the combo's editable text part,
                    // found through the standard PART_EditableTextBox template name, so typing
                    // continues there. If the template has no such part, FindName returns null and
                    // focus is left alone.
                    TextBox textBox = (TextBox)comboBox.Template.FindName("PART_EditableTextBox", comboBox);
                    if (null != textBox)
                    {
                        textBox.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// The bottom-callout counterpart of CmbTopCO_TextChanged, writing BottomCallout and
        /// returning focus to the bottom combo's text part.
        /// </summary>
        private void CmbBottomCO_TextChanged(object sender, TextChangedEventArgs e)
        {
            COSelectedFlag = true;
            string selectedItem = cmbBottomCO.Text;
            SelectecdTextBottom = selectedItem;
            if (selectedItem != null)
            {
                bubblenoteInfo4.BottomCallout = selectedItem;
                if (LegendText.IsChecked == true)
                {
                    bubblenoteInfo4.WithLegendText = true;
                }

                if (LegendText.IsChecked == false)
                {
                    bubblenoteInfo4.WithLegendText = false;
                }

                // Leader
                if (LeaderLine.IsChecked == true)
                {
                    bubblenoteInfo4.Leader = true;
                }

                if (LeaderLine.IsChecked == false)
                {
                    bubblenoteInfo4.Leader = false;
                }

                if (bubblenoteInfo4.BubbleCellname != null)
                {
                    GetPlaceCell4.InstallNewInstance(bubblenoteInfo4, Properties.Resources.cellib_striping);

                    ComboBox comboBox = cmbBottomCO;
                    TextBox textBox = (TextBox)comboBox.Template.FindName("PART_EditableTextBox", comboBox);
                    if (null != textBox)
                    {
                        textBox.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Reinstalls with the record exactly as the handlers left it, without reading the controls
        /// again.
        /// </summary>
        private void Place_button_Click(object sender, RoutedEventArgs e)
        {
            GetPlaceCell4.InstallNewInstance(bubblenoteInfo4, Properties.Resources.cellib_striping);
        }
    }
}
