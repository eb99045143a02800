/*
 * Shows a WPF tool window where the user picks an ITS note by note type, then category, then note
 * text, and passes the chosen note and its bubble properties to PlaceCell.InstallNewInstance. On
 * load, its.xml is read into NORVERIO_DEF and flattened into four DataTables on
 * NORVERIO_PLACEMENT. The three combo boxes then query NORVERIO_DATA through filter strings, each
 * built from the one before it, so each selection refills the next combo and the last one fills
 * bubblenoteInfo1. Only one window exists at a time, held in s_window1. Closing it resets the
 * tables, restores the default command unless Closewindow asked for the close, and releases the
 * interop helper.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Bentley.Interop.MicroStationDGN;
using System.IO;
using System.Xml.Serialization;
using Bentley.GeometryNET;

namespace PlaceBubbleNote
{
    /// <summary>
    /// Interaction logic for Its.xaml
    /// </summary>
    public partial class Its : Window
    {
        /// <summary>
        /// The single open instance. OpenWindow creates one only while this is null, and OnClosed
        /// sets it back to null so a later OpenWindow can build a fresh window.
        /// </summary>
        static Its s_window1;

        /// <summary>
        /// Reused for every placement request. Each handler that changes a setting calls
        /// InstallNewInstance on this object with bubblenoteInfo1.
        /// </summary>
        PlaceCell GetPlaceCell1 = new PlaceCell();
        /// <summary>
        /// Shared placement settings, built up across handlers and never recreated. A value set by
        /// an earlier note selection stays until a later selection or checkbox overwrites it.
        /// </summary>
        BubbleNoteInfo bubblenoteInfo1 = new BubbleNoteInfo();
        /// <summary>
        /// Filled by LoadNotes from its.xml. The table-building loops read it, and nothing after
        /// LoadNotes reads it again.
        /// </summary>
        NORVERIO_DEF NORVERIOXmlData1;
        /// <summary>
        /// Created and attached in the constructor, then detached and disposed in OnClosed after
        /// base.OnClosed.
        /// </summary>
        Bentley.MstnPlatformNET.WPF.WPFInteropHelper m_wndHelper1;
        /// <summary>
        /// True only while a close started by Closewindow is running. OnClosed reads it to skip
        /// StartDefaultCommand, then clears it, so a close from the window's own close button still
        /// restarts the default command.
        /// </summary>
        public static bool _disableClose;
        public string CatLastSelValue = string.Empty;
        /// <summary>
        /// The three filters build on each other. discFilter fixes the discipline, noteTypeFilter
        /// adds the menu name, and categoryFilter adds the category. Each later handler appends to
        /// the earlier strings, so they must be set in that order.
        /// </summary>
        public string discFilter = string.Empty;
        public string noteTypeFilter = string.Empty;
        public string categoryFilter = string.Empty;
        public static int GlobalCatSelectionIndex; //holds selectedindex of category for restoring after combo change
        /// <summary>
        /// Taken from the first ITS row in LoadNotes and opened by cmd_Help.
        /// </summary>
        private string helpURL = string.Empty;
 

        #region Constructor

        /// <summary>
        /// The call that closes other bubble windows runs before InitializeComponent, so this
        /// window is the only bubble tool window left when it appears.
        /// </summary>
        public Its()
        {
            GlobalSettings.CloseAllBubbleToolWindows(); //ensure no bubble pallets are open
            InitializeComponent();

            m_wndHelper1 = new Bentley.MstnPlatformNET.WPF.WPFInteropHelper(this);
            // Attaches the window to the add-in with the title "Place Note ITS". The handle this
            // creates is what OnClosed later detaches.
            m_wndHelper1.Attach(AppAddin.MyAddin, true, "Place Note ITS");
        }

        /// <summary>
        /// Runs for every close, whether from the user or from Closewindow. The tool status and the
        /// four tables are reset each time, so the next open rebuilds them from the XML currently
        /// on disk.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;  //global toolstatus reset
            if (!_disableClose)
            {
                // Restarts the default command only when the user closed the window directly.
                // Closewindow sets _disableClose first, which skips this call.
                AppAddin.ComApp.CommandState.StartDefaultCommand();
            }

            // Cleared before the rest of the teardown, so the next window starts with a plain
            // close behaviour.
            _disableClose = false;
            NORVERIO_PLACEMENT.NORVERIO_DATA.Reset();   //reset data tables in order to reflect the current open dgn workspace file directory change while tool is open
            NORVERIO_PLACEMENT.BBL_DATA.Reset();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Reset();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Reset();
            base.OnClosed(e);
            
            m_wndHelper1.Detach();
            m_wndHelper1.Dispose();
            // Setting this to null last lets OpenWindow create a new instance the next time it is
            // called.
            s_window1 = null;
        }

        /// <summary>
        /// Does nothing while a window is already open, so repeated calls never stack windows.
        /// </summary>
        public static void OpenWindow(string unparsed){           
            if (s_window1 == null)
            {
                s_window1 = new Its();
                s_window1.Show();
            }            
        }

        public static void Closewindow() 
        {
            // Close the form only if it is open and if it has not already been requested to close itself.
            if (s_window1 != null && !_disableClose)
            {
                // Set before Close so that OnClosed, which Close triggers, sees the flag and
                // leaves the current command running.
                _disableClose = true;
                s_window1.Close();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Each SelectedIndex assignment can raise the matching SelectionChanged handler. Selecting
        /// the first note type fills the categories, and selecting a note runs
        /// CmbNote_SelectionChanged, which requests a placement as soon as the window loads.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadNotes();
            cmbNoteType.SelectedIndex = 0;
            cmbCategory.SelectedIndex = 0;
            cmbNote.SelectedIndex = 0;
        }
        #endregion

        /// <summary>
        /// Builds all four tables from its.xml and then fills cmbNoteType with the distinct ITS
        /// menu names. Later handlers depend on NORVERIO_DATA and BBL_DATA being complete, so this
        /// must run before any combo selection.
        /// </summary>
        void LoadNotes()
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(NORVERIO_DEF));
            // The file name is appended directly to the configured path with no separator. The
            // configured value must therefore end with a directory separator.
            using (TextReader reader = new StreamReader(GlobalSettings.CfgVarValue_xmlpath.ToString() + "its.xml"))
            {
                object obj = deserializer.Deserialize(reader);
                NORVERIOXmlData1 = (NORVERIO_DEF)obj;
            }

            // Clearing before the columns are created means a second load in the same session
            // starts from empty tables instead of adding duplicate rows.
            NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();   //if any has existed - start fresh
            NORVERIO_PLACEMENT.BBL_DATA.Clear();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Clear();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Clear();

            NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
            NORVERIO_PLACEMENT.Create_BBL_TabColumns();
            NORVERIO_PLACEMENT.Create_CALLOUT_TabColumns();
            NORVERIO_PLACEMENT.Create_DISC_NTYPE_TabColumns();
        
            //load new datarow for DISC_NTYPE_DATA from class NORVERIO_DEF
            for (int i = 0; i < NORVERIOXmlData1.DISCIPLINES.Count(); i++)
            {
                // Adds one row for each pair of discipline and note type. For example, 2
                // disciplines with 3 note types each give 6 rows. NOTE_TYPES, CATEGORIES and
                // BUBBLES are read here and below without a null check, while CALLOUTS is checked.
                NORVERIO_DEFDISCIPLINE DISCXML = NORVERIOXmlData1.DISCIPLINES[i];
                for (int j = 0; j < DISCXML.NOTE_TYPES.Count(); j++)
                {
                    NORVERIO_DEFDISCIPLINENOTE_TYPE NOTE_TYPE = DISCXML.NOTE_TYPES[j];
                    DataRow row = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.NewRow();

                    row["DISC_CODE"] = DISCXML.CODE;
                    row["DISC_NAME"] = DISCXML.NAME;
                    row["DISC_DESC"] = DISCXML.DESCRIPTION;
                    row["DISC_HELPURL"] = DISCXML.HELP_URL;
                    row["NTYPE_CODE"] = NOTE_TYPE.CODE;
                    row["NTYPE_NAME"] = NOTE_TYPE.NAME;
                    row["NTYPE_DESC"] = NOTE_TYPE.DESCRIPTION;
                    row["NTYPE_MENU"] = NOTE_TYPE.MENU;
                    row["NTYPE_LEGEND"] = NOTE_TYPE.LEGEND;

                    NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows.Add(row);
                }
            }

            //load new datarow for NORVERIO_DATA from class NORVERIO_DEF
            foreach (DataRow rowdisc in NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows)
            {
                // For each discipline and note type row, the loop scans every discipline whose
                // CODE matches. It walks categories, note definitions and their note definition
                // types, and adds a NORVERIO_DATA row for each definition type whose
                // NOTE_TYPE_CODE equals the row's note type. A note definition can therefore
                // appear once under each note type it lists.
                for (int i = 0; i < NORVERIOXmlData1.DISCIPLINES.Count(); i++)
                {
                    if (NORVERIOXmlData1.DISCIPLINES[i].CODE == rowdisc["DISC_CODE"].ToString())
                    {
                        NORVERIO_DEFDISCIPLINE DISCXML = NORVERIOXmlData1.DISCIPLINES[i];

                        for (int j = 0; j < (DISCXML.CATEGORIES.Count()); j++)
                        {
                            NORVERIO_DEFDISCIPLINECATEGORY CATXML = DISCXML.CATEGORIES[j];

                            for (int k = 0; k < CATXML.NOTE_DEFS.Count(); k++)
                            {
                                NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEF NOTEXML = CATXML.NOTE_DEFS[k];

                                for (int l = 0; l < NOTEXML.NOTE_DEF_TYPES.Count(); l++)
                                {
                                    NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEFNOTE_DEF_TYPE NDEFXML = NOTEXML.NOTE_DEF_TYPES[l];

                                    if (NDEFXML.NOTE_TYPE_CODE == rowdisc["NTYPE_CODE"].ToString())
                                    {

                                        DataRow row = NORVERIO_PLACEMENT.NORVERIO_DATA.NewRow();

                                        row["DISC_CODE"] = rowdisc["DISC_CODE"].ToString();
                                        row["DISC_NAME"] = rowdisc["DISC_NAME"].ToString();
                                        row["DISC_DESC"] = rowdisc["DISC_DESC"].ToString();
                                        row["DISC_HELPURL"] = rowdisc["DISC_HELPURL"].ToString();
                                        row["NTYPE_CODE"] = rowdisc["NTYPE_CODE"].ToString();
                                        row["NTYPE_NAME"] = rowdisc["NTYPE_NAME"].ToString();
                                        row["NTYPE_DESC"] = rowdisc["NTYPE_DESC"].ToString();
                                        row["NTYPE_MENU"] = rowdisc["NTYPE_MENU"].ToString();
                                        row["NTYPE_LEGEND"] = rowdisc["NTYPE_LEGEND"].ToString();
                                        // Entity text left in the XML values is turned back into
                                        // plain characters; &amp; is replaced first, so a value
                                        // like "&amp;lt;" becomes "<" after the following step
                                        // rather than staying "&lt;".
                                        row["CAT_CODE"] = CATXML.CODE.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        row["CAT_NAME"] = CATXML.NAME.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        row["CAT_DESC"] = CATXML.DESCRIPTION.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        row["BUBBLE_CODE"] = NDEFXML.BUBBLE_CODE;
                                        row["NOTE_PREPEND"] = NOTEXML.PREPEND;
                                        row["NOTE_JUST"] = NOTEXML.NOTE_JUSTIFICATION;
                                        row["NOTE_TOP_LINE"] = NOTEXML.TOP_LINE;
                                        row["NOTE_BOTTOM_LINE"] = NOTEXML.BOTTOM_LINE;
                                        // Keeps the number of note lines. The lines themselves are
                                        // joined with " | ", so NOTE ["A","B"] becomes "A | B"
                                        // with a count of 2. CmbNote_SelectionChanged later turns
                                        // each " | " back into a newline.
                                        row["NOTE_LINE_COUNT"] = NOTEXML.NOTE.Count();
                                        row["NOTE"] = String.Join(" | ", NOTEXML.NOTE);
                                        row["NOTE"] = row["NOTE"].ToString().Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");

                                        NORVERIO_PLACEMENT.NORVERIO_DATA.Rows.Add(row);
                                    }           
                                }
                            }
                        }
                    }
                }
            }

            //load new datarow for BBL_DATA from class NORVERIO_DEF
            for (int i = 0; i < NORVERIOXmlData1.DISCIPLINES.Count(); i++)
            {
                NORVERIO_DEFDISCIPLINE DISCXML = NORVERIOXmlData1.DISCIPLINES[i];

                // Adds one BBL_DATA row for each bubble of each discipline, copying every property
                // into its own column. PROPERTIES is read without a check, so each bubble must
                // have one.
                for (int j = 0; j < (DISCXML.BUBBLES.Count()); j++)
                {
                    NORVERIO_DEFDISCIPLINEBUBBLE BBLXML = DISCXML.BUBBLES[j];
                    DataRow row1 = NORVERIO_PLACEMENT.BBL_DATA.NewRow();

                    row1["DISC_CODE"] = DISCXML.CODE;
                    row1["DISC_NAME"] = DISCXML.NAME;
                    row1["DISC_DESC"] = DISCXML.DESCRIPTION;
                    row1["DISC_HELPURL"] = DISCXML.HELP_URL;

                    row1["BUBBLE_CODE"] = BBLXML.CODE;
                    row1["BUBBLE_NAME"] = BBLXML.NAME;
                    row1["BUBBLE_DESC"] = BBLXML.DESCRIPTION;
                    row1["LEADCL"] = BBLXML.PROPERTIES.LEADCL;
                    row1["LEADST"] = BBLXML.PROPERTIES.LEADST;
                    row1["LEADWT"] = BBLXML.PROPERTIES.LEADWT;
                    row1["LGNDCL"] = BBLXML.PROPERTIES.LGNDCL;
                    row1["LGNDDIST"] = BBLXML.PROPERTIES.LGNDDIST;
                    row1["LGNDFNT"] = BBLXML.PROPERTIES.LGNDFNT;
                    row1["LGNDLNWD"] = BBLXML.PROPERTIES.LGNDLNWD;
                    row1["LGNDLNSPC"] = BBLXML.PROPERTIES.LGNDLNSPC;
                    row1["LGNDMAXLN"] = BBLXML.PROPERTIES.LGNDMAXLN;
                    row1["LGNDST"] = BBLXML.PROPERTIES.LGNDST;
                    row1["LGNDTXTHT"] = BBLXML.PROPERTIES.LGNDTXTHT;
                    row1["LGNDTXTWD"] = BBLXML.PROPERTIES.LGNDTXTWD;
                    row1["LGNDWT"] = BBLXML.PROPERTIES.LGNDWT;                    
                    row1["MGNOFFH"] = BBLXML.PROPERTIES.MGNOFFH; 
                    row1["MGNOFFV"] = BBLXML.PROPERTIES.MGNOFFV; 
                    row1["SCALEX"] = BBLXML.PROPERTIES.SCALEX;   
                    row1["SCALEY"] = BBLXML.PROPERTIES.SCALEY;   

                    NORVERIO_PLACEMENT.BBL_DATA.Rows.Add(row1);
                }

            }

            //load new datarow for CALLOUT_DATA from class NORVERIO_DEF
            for (int i = 0; i < NORVERIOXmlData1.DISCIPLINES.Count(); i++)
            {
                NORVERIO_DEFDISCIPLINE DISCXML = NORVERIOXmlData1.DISCIPLINES[i];
                // CALLOUTS is the only discipline collection allowed to be missing. A discipline
                // without it adds no CALLOUT_DATA rows.
                if (DISCXML.CALLOUTS != null)
                {
                    for (int j = 0; j < (DISCXML.CALLOUTS.Count()); j++)
                    {
                        string CALLOUTXML = DISCXML.CALLOUTS[j];
                        DataRow row1 = NORVERIO_PLACEMENT.CALLOUT_DATA.NewRow();

                        row1["DISC_CODE"] = DISCXML.CODE;
                        row1["DISC_NAME"] = DISCXML.NAME;
                        row1["DISC_DESC"] = DISCXML.DESCRIPTION;
                        row1["DISC_HELPURL"] = DISCXML.HELP_URL;
                        row1["CALLOUT_TEXT"] = CALLOUTXML.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");

                        NORVERIO_PLACEMENT.CALLOUT_DATA.Rows.Add(row1);
                    }
                }
            }
            //Load combobox with unique note type menu names from NORVERIO_DATA datatable for its

            
            discFilter = "DISC_CODE = 'ITS'";
            // Only rows with DISC_CODE 'ITS' are offered in this window. The later filters all
            // start with this condition.
            DataRow[] foundnames = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(discFilter);
            // Several rows share one menu name, so Distinct leaves one combo entry for each menu.
            string[] uniqueoptions = (from DataRow dRow in foundnames select dRow["NTYPE_MENU"].ToString()).Distinct().Select(k => k).ToArray();
            for (int i = 0; i < uniqueoptions.Length; i++)
            {
                cmbNoteType.Items.Add(uniqueoptions.GetValue(i));
            }

           // Needs at least one ITS row. With none, foundnames[0] throws an
           // IndexOutOfRangeException and the combos stay empty.
           helpURL = foundnames[0]["DISC_HELPURL"].ToString();


        }

        private void cmbNoteType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while the combo has no selection, and the filter then matches
            // an empty menu name.
            string selnotetype = cmbNoteType.SelectedItem as string;
            bool loadSelection = false;
            // Single quotes are doubled for the DataTable expression syntax. For example, a menu
            // named Owner's becomes NTYPE_MENU = 'Owner''s'.
            noteTypeFilter = discFilter + " And NTYPE_MENU = '" + (selnotetype ?? string.Empty).Replace("'", "''") + "'";
            DataRow[] foundnames = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteTypeFilter);
            // A category that holds several notes appears in many rows, so Distinct keeps one
            // entry per category name.
            string[] uniquenames = (from DataRow dRow in foundnames select dRow["CAT_NAME"].ToString()).Distinct().Select(k => k).ToArray();

            //check global categoryname, then populate new index for equivelent, and reset combo to previous index

            CatLastSelValue = (string)cmbCategory.SelectedValue;
            // The previous category is saved just above, before this Clear drops the selection.
            // Clearing can itself raise cmbCategory_SelectionChanged.
            cmbCategory.Items.Clear();
            cmbCategory.SelectedIndex = 0;

            for (int i = 0; i < uniquenames.Length; i++)
            {
                cmbCategory.Items.Add(uniquenames.GetValue(i));
                // Keeps the user's category when the new note type has a category with the same
                // name. For example, if "Signs" was selected and sits at index 2 in the new list,
                // index 2 is reselected. Otherwise the first category is chosen.
                if (CatLastSelValue == (string)uniquenames.GetValue(i))
                {
                    GlobalCatSelectionIndex = i;
                    loadSelection = true;
                }
            }
            if (loadSelection == true)
            {
                cmbCategory.SelectedIndex = GlobalCatSelectionIndex;
            }
            else { cmbCategory.SelectedIndex = 0; }
        }

        private void cmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selcategory = cmbCategory.SelectedItem as string;
            // noteTypeFilter already begins with discFilter, so the discipline test appears twice.
            // Joining with And leaves the matching rows unchanged.
            categoryFilter = discFilter + " And " + noteTypeFilter + " And CAT_NAME = '" + (selcategory ?? string.Empty).Replace("'", "''") + "'";
            DataRow[] foundnames = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(categoryFilter);
            // The note texts are not deduplicated here. Two rows with the same NOTE under this
            // category produce two identical combo entries.
            string[] uniquenames = foundnames.Select(k => k["NOTE"].ToString()).ToArray();

            cmbNote.Items.Clear();
            cmbNote.SelectedIndex = 0;

            for (int i = 0; i < uniquenames.Length; i++)
            {
                // Rebuilds the full filter for one note text to read its top and bottom codes from
                // the first matching row.
                string filterexp = discFilter + " And " + noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + (uniquenames.GetValue(i)).ToString().Replace("'", "''") + "'";
                DataRow[] results = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(filterexp);
                if (results.Count() > 0)
                {
                    string Line1 = results[0]["NOTE_TOP_LINE"].ToString();
                    string Line2 = results[0]["NOTE_BOTTOM_LINE"].ToString();

                    // Labels show the codes in front of the note. For example, with top "A1" and
                    // bottom "" the label is "A1: text". With bottom "B" it is "A1/B: text".
                    // CmbNote_SelectionChanged depends on the first ": " to separate the codes
                    // from the note text.
                    if (Line2 == "")
                    {
                        cmbNote.Items.Add(Line1 + ": " + uniquenames.GetValue(i));
                    }
                    else
                    {
                        cmbNote.Items.Add(Line1 + "/" + Line2 + ": " + uniquenames.GetValue(i));
                    }
                }
                
            }
        }

        /// <summary>
        /// Turns the selected label back into a row, copies that row's note settings and its
        /// bubble's properties into bubblenoteInfo1, syncs the two checkbox flags, and requests a
        /// placement.
        /// </summary>
        private void CmbNote_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string selnotetext = cmbNote.SelectedItem as string;           
            if (selnotetext != null)
            {
                string[] split = null;
                // Display items are built as "TOP: note" or "TOP/BOTTOM: note". Only the first ": "
                // splits, so split[1] is the whole note text even when it holds ": " or the code
                // is empty.
                split = selnotetext.Split(new string[] { ": " }, 2, StringSplitOptions.None);
                string filterexp = discFilter + " And " + noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + split[1].Replace("'", "''") + "'";
                // When duplicate rows match, only the first one is used. When none match,
                // bubblenoteInfo1 keeps the values from the previous selection and the bubble name
                // stays empty.
                DataRow[] foundnotes = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(filterexp);

                string tag_bubblecellname = "";

                if (foundnotes.Count() > 0)
                {                   
                    bubblenoteInfo1.LegendText = foundnotes[0]["NTYPE_LEGEND"].ToString();
                    tag_bubblecellname = foundnotes[0]["BUBBLE_CODE"].ToString();
                    bubblenoteInfo1.NotePrepend = foundnotes[0]["NOTE_PREPEND"].ToString();
                    bubblenoteInfo1.Code1 = foundnotes[0]["NOTE_TOP_LINE"].ToString();
                    bubblenoteInfo1.Code2 = foundnotes[0]["NOTE_BOTTOM_LINE"].ToString();
                    bubblenoteInfo1.Note_Just = foundnotes[0]["NOTE_JUST"].ToString();

                    //open bubblenote shape properties filtered with bubble_code                 
                    string filterbubble = discFilter + " And BUBBLE_CODE = '" + tag_bubblecellname.Replace("'", "''") + "'";
                    DataRow[] foundprop = NORVERIO_PLACEMENT.BBL_DATA.Select(filterbubble);

                    //place on BubleNoteInfo to pass properties
                    if (foundprop.Count() > 0)
                    {
                        bubblenoteInfo1.LeaderWeight = foundprop[0]["LEADWT"].ToString();
                        bubblenoteInfo1.LeaderColor = foundprop[0]["LEADCL"].ToString();
                        bubblenoteInfo1.LeaderStyle = foundprop[0]["LEADST"].ToString();
                        bubblenoteInfo1.LegendFont = foundprop[0]["LGNDFNT"].ToString();
                        bubblenoteInfo1.LegendTextWidth = foundprop[0]["LGNDTXTWD"].ToString();
                        bubblenoteInfo1.LegendTextHeight = foundprop[0]["LGNDTXTHT"].ToString();
                        bubblenoteInfo1.LegendColor = foundprop[0]["LGNDCL"].ToString();
                        bubblenoteInfo1.LegendWeight = foundprop[0]["LGNDWT"].ToString();
                        bubblenoteInfo1.LegendStyle = foundprop[0]["LGNDST"].ToString();
                        bubblenoteInfo1.LegendDistance = foundprop[0]["LGNDDIST"].ToString();
                        bubblenoteInfo1.LegendLines = foundprop[0]["LGNDMAXLN"].ToString();
                        bubblenoteInfo1.LegendWidth = foundprop[0]["LGNDLNWD"].ToString();                                              
                        bubblenoteInfo1.MarginOffsetH = foundprop[0]["MGNOFFH"].ToString();
                        bubblenoteInfo1.MarginOffsetV = foundprop[0]["MGNOFFV"].ToString();
                        bubblenoteInfo1.ScaleX = foundprop[0]["SCALEX"].ToString();
                        bubblenoteInfo1.ScaleY = foundprop[0]["SCALEY"].ToString();
                        bubblenoteInfo1.LineSpacing = foundprop[0]["LGNDLNSPC"].ToString();
                    }

                }
                // A "txt" bubble always carries legend text, so the box is forced on and locked.
                // If the box was unchecked, setting it raises LegendText_Checked. That handler
                // calls InstallNewInstance before Note_text and BubbleCellname are updated below.
                if (tag_bubblecellname.ToLower() == "txt")
                {
                    LegendText.IsChecked = true;
                    LegendText.IsEnabled = false;
                }
                else
                {
                    LegendText.IsEnabled = true;
                }

                // IsChecked is a nullable bool. In the indeterminate state neither branch runs,
                // and WithLegendText keeps its earlier value.
                if (LegendText.IsChecked == true)
                {
                    bubblenoteInfo1.WithLegendText = true;
                }
                if (LegendText.IsChecked == false)
                {
                    bubblenoteInfo1.WithLegendText = false;
                }

                if (LeaderLine.IsChecked == true)
                {
                    bubblenoteInfo1.Leader = true;
                }
                if (LeaderLine.IsChecked == false)
                {
                    bubblenoteInfo1.Leader = false;
                }

                if (selnotetext != null)
                {
                    // The " | " separators added in LoadNotes become line breaks here, so "A | B"
                    // is placed as two lines. The cell name is lower-cased to match the comparison
                    // made above.
                    bubblenoteInfo1.Note_text = split[1].Replace(" | ", "\n"); //AND PLACE
                    bubblenoteInfo1.BubbleCellname = tag_bubblecellname.ToLower();  //PLACE
                    GetPlaceCell1.InstallNewInstance(bubblenoteInfo1, Properties.Resources.cellib_Its);    //PLACED
                }
            }
        }

        /// <summary>
        /// Each checkbox handler changes one flag on the shared bubblenoteInfo1 and requests
        /// placement again, so the toggle applies to the note already selected. Before any note is
        /// chosen, the request uses whatever defaults bubblenoteInfo1 has.
        /// </summary>
        private void LegendText_Checked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo1.WithLegendText = true;
            GetPlaceCell1.InstallNewInstance(bubblenoteInfo1, Properties.Resources.cellib_Its);

        }

        private void LegendText_Unchecked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo1.WithLegendText = false;
            GetPlaceCell1.InstallNewInstance(bubblenoteInfo1, Properties.Resources.cellib_Its);
        }

        private void LeaderLine_Checked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo1.Leader = true;
            GetPlaceCell1.InstallNewInstance(bubblenoteInfo1, Properties.Resources.cellib_Its);
        }

        private void LeaderLine_Unchecked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo1.Leader = false;
            GetPlaceCell1.InstallNewInstance(bubblenoteInfo1, Properties.Resources.cellib_Its);
        }

        private void cmd_Help(object sender, RoutedEventArgs e)
        {
            // Opens the help target taken from the first ITS row in LoadNotes, using the system's
            // default handler for that value.
            System.Diagnostics.Process.Start(helpURL);
        }

        private void Place_button_Click(object sender, RoutedEventArgs e)
        {
            // Requests placement again with the settings as they stand, without reading the
            // combos.
            GetPlaceCell1.InstallNewInstance(bubblenoteInfo1, Properties.Resources.cellib_Its);     //PLACED
        }

    }
}
