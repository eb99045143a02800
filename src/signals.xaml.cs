/*
 * Builds a WPF window hosted in MicroStation that reads a signals XML file into four shared
 * DataTables and lets the user pick a note through three linked combo boxes: note type, category
 * and note. Loading flattens the XML into discipline/note-type rows, then joins those rows with
 * note definitions, and also collects bubbles and callouts. Each combo handler builds a
 * DataTable.Select filter from the filter string that the previous handler stored in a field.
 * Picking a note copies its fields and the matching bubble's properties into one shared
 * BubbleNoteInfo and starts placement through PlaceCell. The checkboxes and the Place button start
 * placement again with that same instance, and closing the window resets the tables and clears the
 * single static instance.
 */
namespace PlaceBubbleNote
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Serialization;
    using System.Data;
    using System.Linq;

    using Bentley.MstnPlatformNET;
    using Bentley.MstnPlatformNET.WPF;
    /// <summary>
    /// Interaction logic for Signals.xaml
    /// </summary>
    public partial class Signals : Window
    {
        public Signals()
        {
            // Any other bubble tool windows are closed before this window's components are built.
            GlobalSettings.CloseAllBubbleToolWindows();
            InitializeComponent();
            // Attach registers this WPF window with the host under the add-in. OnClosed undoes
            // this with Detach and Dispose, so the helper must live as long as the window.
            m_wndHelper = new WPFInteropHelper(this);
            m_wndHelper.Attach(AppAddin.MyAddin, true, "Place Note Signals");
        }

        /// <summary>
        /// Holds the one open window. OpenWindow sets it, OnClosed sets it back to null, and null
        /// means no window is open.
        /// </summary>
        private static Signals s_window;
        /// <summary>
        /// Root object read from signals.xml by LoadNotes. Nothing outside that method reads it.
        /// </summary>
        private NORVERIO_DEF NORVERIOXmlData;
        private WPFInteropHelper m_wndHelper;
        /// <summary>
        /// Placement helper. Every InstallNewInstance call passes it the shared bubblenoteInfo
        /// together with the signals cell library resource.
        /// </summary>
        private PlaceCell GetPlaceCell = new PlaceCell();
        /// <summary>
        /// Gathers note and bubble settings across handlers. The checkbox handlers change a single
        /// flag and keep the rest of the values from the last note selection.
        /// </summary>
        private BubbleNoteInfo bubblenoteInfo = new BubbleNoteInfo();
        /// <summary>
        /// Called when the tool frame is closed.
        /// </summary>
        /// <param name="e">The EventArgs.</param>
        protected override void OnClosed(EventArgs e)
        {
            // The tool status is reset on every close path, whether the user closed the window or
            // Closewindow did.
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;

            // When the user closes the window directly, the flag is false, so the host is sent
            // back to its default command here.
            if (!_disableClose)
            {
                // Signals.Closewindow will already have closed window when _disableClose is True
                AppAddin.ComApp.CommandState.StartDefaultCommand();
            }
            // The flag is cleared so that Closewindow can close the next window that opens.
            _disableClose = false;
            
            //clear datatables
            NORVERIO_PLACEMENT.NORVERIO_DATA.Reset();
            NORVERIO_PLACEMENT.BBL_DATA.Reset();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Reset();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Reset();

            base.OnClosed(e);

            // Detach the WPF window from MicroStation.
            m_wndHelper.Detach();
            m_wndHelper.Dispose();

            // With the field cleared, the next OpenWindow call creates a new window.
            s_window = null;
        }
        
        /// <summary>
        /// Opens the Signals window.  If the window is already opened then it does nothing.
        /// </summary>
        /// <param name="unparsed">This command does not use this parameter</param>
        public static void OpenWindow(string unparsed)
        {
           // While a window is open, a second call does nothing. It neither shows nor activates
           // the existing window.
           if (s_window == null)
            {
                s_window = new Signals();
                s_window.Show();
            }
        }
        
        public static void Closewindow()
        {
            // The flag is set before Close so that OnClosed skips StartDefaultCommand. It also
            // stops a nested call from closing the window twice.
            if (s_window != null && _disableClose == false)
            {
                _disableClose = true;
                s_window.Close();
            }
        }

        /// <summary>
        /// Shared by every instance. It is true only between Closewindow and the end of OnClosed.
        /// </summary>
        public static bool _disableClose = false;
        public static bool FirstCatChange = false;
        /// <summary>
        /// Index in the rebuilt category list of the category that was selected before the note
        /// type changed.
        /// </summary>
        public static int GlobalCatSelectionIndex = 0;

        public string CatLastSelValue = string.Empty;
        /// <summary>
        /// Base filter that all later filters start with. LoadNotes fixes it to the SGL discipline.
        /// </summary>
        public string discFilter = string.Empty;
        public string noteTypeFilter = string.Empty;
        /// <summary>
        /// Built from discFilter and noteTypeFilter, and noteTypeFilter already holds discFilter.
        /// Repeating an AND clause does not change which rows match.
        /// </summary>
        public string categoryFilter = string.Empty;
        /// <summary>
        /// Taken from the first SGL row in LoadNotes and opened by cmd_Help.
        /// </summary>
        private string helpURL = string.Empty;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadNotes fills only cmbNoteType. Setting its index to 0 raises its
            // SelectionChanged, which fills the category combo and then the note combo in turn.
            LoadNotes();  
            
            cmbNoteType.SelectedIndex = 0;
            cmbCategory.SelectedIndex = 0;
            cmbNote.SelectedIndex = 0;
        }

        private void LoadNotes()
        {
            // load XML-data
            XmlSerializer reader = new XmlSerializer(typeof(NORVERIO_DEF));
            // The path is joined without a separator, so the configured value must already end
            // with one.
            string xml = GlobalSettings.CfgVarValue_xmlpath.ToString() + "signals.xml";
            using (TextReader file = new StreamReader(xml))
            {
                // A missing file makes StreamReader throw, and malformed XML makes Deserialize
                // throw. Either way the exception leaves LoadNotes before any table is touched.
                object obj = reader.Deserialize(file);
                NORVERIOXmlData = (NORVERIO_DEF)obj;
            }

            // Rows are cleared and the columns are created before any rows are added. The join
            // below reads DISC_NTYPE_DATA, so that table has to be filled first.
            NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();
            NORVERIO_PLACEMENT.BBL_DATA.Clear();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Clear();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Clear();
            
            NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
            NORVERIO_PLACEMENT.Create_BBL_TabColumns();
            NORVERIO_PLACEMENT.Create_CALLOUT_TabColumns();
            NORVERIO_PLACEMENT.Create_DISC_NTYPE_TabColumns();
            //Disciplines
            for (int i = 0; i < NORVERIOXmlData.DISCIPLINES.Count(); i++)
            {
                // Each note type of each discipline becomes one DISC_NTYPE_DATA row that carries
                // its discipline's fields.
                NORVERIO_DEFDISCIPLINE DISCIPLINE = NORVERIOXmlData.DISCIPLINES[i];
                //Note types in Disciplines
                for (int y = 0; y < DISCIPLINE.NOTE_TYPES.Count(); y++)
                {
                    NORVERIO_DEFDISCIPLINENOTE_TYPE NOTE_TYPES = DISCIPLINE.NOTE_TYPES[y];
                    DataRow data = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.NewRow();
                    data["DISC_CODE"] = DISCIPLINE.CODE;
                    data["DISC_NAME"] = DISCIPLINE.NAME;
                    data["DISC_DESC"] = DISCIPLINE.DESCRIPTION;
                    data["DISC_HELPURL"] = DISCIPLINE.HELP_URL;
                    data["NTYPE_CODE"] = NOTE_TYPES.CODE;
                    data["NTYPE_NAME"] = NOTE_TYPES.NAME;
                    data["NTYPE_DESC"] = NOTE_TYPES.DESCRIPTION;
                    data["NTYPE_MENU"] = NOTE_TYPES.MENU;
                    data["NTYPE_LEGEND"] = NOTE_TYPES.LEGEND;
                    NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows.Add(data);
                }
            }

            // Joins each discipline/note-type row with every note definition type in that
            // discipline that has the same NOTE_TYPE_CODE. A note definition listed under two note
            // types gives one NORVERIO_DATA row for each.
            foreach (DataRow row in NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows)
            {
                for (int i = 0; i < NORVERIOXmlData.DISCIPLINES.Count(); i++)
                {
                    // Disciplines are matched by CODE. If two disciplines shared a code, both
                    // would add their categories to the same discipline/note-type row.
                    if (NORVERIOXmlData.DISCIPLINES[i].CODE == row["DISC_CODE"].ToString())
                    {
                        NORVERIO_DEFDISCIPLINE DISCIPLINE = NORVERIOXmlData.DISCIPLINES[i];
                        //Categories in Disciplines
                        for (int j = 0; j < DISCIPLINE.CATEGORIES.Count(); j++)
                        {
                            NORVERIO_DEFDISCIPLINECATEGORY CATEGORIES = DISCIPLINE.CATEGORIES[j];
                            for (int m = 0; m < CATEGORIES.NOTE_DEFS.Count(); m++)
                            {
                                NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEF NOTE_DEFS = CATEGORIES.NOTE_DEFS[m];
                                for (int n = 0; n < NOTE_DEFS.NOTE_DEF_TYPES.Count(); n++)
                                {
                                    NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEFNOTE_DEF_TYPE NOTE_DEF_TYPES = NOTE_DEFS.NOTE_DEF_TYPES[n];
                                    // Ordinal string comparison, so a note type code that differs
                                    // only in case gives no row.
                                    if(NOTE_DEF_TYPES.NOTE_TYPE_CODE == row["NTYPE_CODE"].ToString())
                                    {
                                        DataRow data1 = NORVERIO_PLACEMENT.NORVERIO_DATA.NewRow();
                                        data1["DISC_CODE"] = row["DISC_CODE"].ToString();
                                        data1["DISC_NAME"] = row["DISC_NAME"].ToString();
                                        data1["DISC_DESC"] = row["DISC_DESC"].ToString();
                                        data1["DISC_HELPURL"] = row["DISC_HELPURL"].ToString();
                                        data1["NTYPE_CODE"] = row["NTYPE_CODE"].ToString();
                                        data1["NTYPE_NAME"] = row["NTYPE_NAME"].ToString();
                                        data1["NTYPE_DESC"] = row["NTYPE_DESC"].ToString();
                                        data1["NTYPE_MENU"] = row["NTYPE_MENU"].ToString();
                                        data1["NTYPE_LEGEND"] = row["NTYPE_LEGEND"].ToString();
                                        // Decodes five XML entity names left in the text. &amp; is
                                        // replaced first, so "&amp;lt;" becomes "&lt;" and then
                                        // "<".
                                        data1["CAT_CODE"] = CATEGORIES.CODE.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                                            .Replace("&quot;", "\"").Replace("&apos;", "'");
                                        data1["CAT_NAME"] = CATEGORIES.NAME.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                                            .Replace("&quot;", "\"").Replace("&apos;", "'");
                                        data1["CAT_DESC"] = CATEGORIES.DESCRIPTION.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                                            .Replace("&quot;", "\"").Replace("&apos;", "'");
                                        data1["BUBBLE_CODE"] = NOTE_DEF_TYPES.BUBBLE_CODE;
                                        data1["NOTE_PREPEND"] = NOTE_DEFS.PREPEND;
                                        data1["NOTE_JUST"] = NOTE_DEFS.NOTE_JUSTIFICATION;
                                        data1["NOTE_TOP_LINE"] = NOTE_DEFS.TOP_LINE;
                                        data1["NOTE_BOTTOM_LINE"] = NOTE_DEFS.BOTTOM_LINE;
                                        // The NOTE array lines are joined with " | ". For example,
                                        // ["Lamp", "Pole"] gives "Lamp | Pole" with a line count
                                        // of 2, and CmbNote_SelectionChanged turns the separators
                                        // back into newlines.
                                        data1["NOTE_LINE_COUNT"] = NOTE_DEFS.NOTE.Count();
                                        data1["NOTE"] = string.Join (" | ", NOTE_DEFS.NOTE);
                                        NORVERIO_PLACEMENT.NORVERIO_DATA.Rows.Add(data1);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Bubbles in Disciplines
            for (int i = 0; i < NORVERIOXmlData.DISCIPLINES.Count(); i++)
            {
                // Each bubble of each discipline becomes one BBL_DATA row. Its PROPERTIES values
                // are copied as they are and read later as strings.
                NORVERIO_DEFDISCIPLINE DISCIPLINE = NORVERIOXmlData.DISCIPLINES[i];
                // Bubbles in Disciplines
                for (int j = 0; j < DISCIPLINE.BUBBLES.Count(); j++)
                {
                    NORVERIO_DEFDISCIPLINEBUBBLE BUBBLES = DISCIPLINE.BUBBLES[j];
                    DataRow dataB = NORVERIO_PLACEMENT.BBL_DATA.NewRow();
                    dataB["DISC_CODE"] = DISCIPLINE.CODE;
                    dataB["DISC_NAME"] = DISCIPLINE.NAME;
                    dataB["DISC_DESC"] = DISCIPLINE.DESCRIPTION;
                    dataB["DISC_HELPURL"] = DISCIPLINE.HELP_URL;
                    dataB["BUBBLE_CODE"] = BUBBLES.CODE;
                    dataB["BUBBLE_NAME"] = BUBBLES.NAME;
                    dataB["BUBBLE_DESC"] = BUBBLES.DESCRIPTION;
                    dataB["LEADCL"] = BUBBLES.PROPERTIES.LEADCL;
                    dataB["LEADST"] = BUBBLES.PROPERTIES.LEADST;
                    dataB["LEADWT"] = BUBBLES.PROPERTIES.LEADWT;
                    dataB["LGNDCL"] = BUBBLES.PROPERTIES.LGNDCL;
                    dataB["LGNDDIST"] = BUBBLES.PROPERTIES.LGNDDIST;
                    dataB["LGNDFNT"] = BUBBLES.PROPERTIES.LGNDFNT;
                    dataB["LGNDLNWD"] = BUBBLES.PROPERTIES.LGNDLNWD;
                    dataB["LGNDLNSPC"] = BUBBLES.PROPERTIES.LGNDLNSPC;
                    dataB["LGNDMAXLN"] = BUBBLES.PROPERTIES.LGNDMAXLN;
                    dataB["LGNDST"] = BUBBLES.PROPERTIES.LGNDST;
                    dataB["LGNDTXTHT"] = BUBBLES.PROPERTIES.LGNDTXTHT;
                    dataB["LGNDTXTWD"] = BUBBLES.PROPERTIES.LGNDTXTWD;
                    dataB["LGNDWT"] = BUBBLES.PROPERTIES.LGNDWT;
                    dataB["MGNOFFH"] = BUBBLES.PROPERTIES.MGNOFFH;
                    dataB["MGNOFFV"] = BUBBLES.PROPERTIES.MGNOFFV;
                    dataB["SCALEX"] = BUBBLES.PROPERTIES.SCALEX;
                    dataB["SCALEY"] = BUBBLES.PROPERTIES.SCALEY;
                    NORVERIO_PLACEMENT.BBL_DATA.Rows.Add(dataB);
                }
            }

            //Callouts in Disciplines
            for (int i = 0; i < NORVERIOXmlData.DISCIPLINES.Count(); i++)
            {
                NORVERIO_DEFDISCIPLINE DISCIPLINE = NORVERIOXmlData.DISCIPLINES[i];
                // CALLOUTS may be absent from a discipline. When it is null, that discipline adds
                // no callout rows.
                if (DISCIPLINE.CALLOUTS != null)
                {
                    //Callouts in Disciplines
                    for (int j = 0; j < DISCIPLINE.CALLOUTS.Count(); j++)
                    {
                        string CALLOUTS = DISCIPLINE.CALLOUTS[j];
                        DataRow dataC = NORVERIO_PLACEMENT.CALLOUT_DATA.NewRow();
                        dataC["DISC_CODE"] = DISCIPLINE.CODE;
                        dataC["DISC_NAME"] = DISCIPLINE.NAME;
                        dataC["DISC_DESC"] = DISCIPLINE.DESCRIPTION;
                        dataC["DISC_HELPURL"] = DISCIPLINE.HELP_URL;
                        dataC["CALLOUT_TEXT"] = CALLOUTS.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                            .Replace("&quot;", "\"").Replace("&apos;", "'");
                        NORVERIO_PLACEMENT.CALLOUT_DATA.Rows.Add(dataC);
                    }
                }
            }
            // Only rows whose DISC_CODE is SGL are offered. Every later filter starts with this
            // string.
            discFilter = "DISC_CODE = 'SGL'";
            DataRow[] drRead1 = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(discFilter);
            // Distinct menu labels, kept in the order they first appear in NORVERIO_DATA.
            string[] NoteType = drRead1.OfType<DataRow>().Select(k => k["NTYPE_MENU"].ToString()).Distinct().ToArray();
            for (int item = 0; item < NoteType.Length; item++)
            {
                cmbNoteType.Items.Add(NoteType.GetValue(item));
            }
            // At least one SGL row is needed here. With none, indexing element 0 throws.
            helpURL = drRead1[0]["DISC_HELPURL"].ToString();
            
        }
        
        private void cmbNoteType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var noteType = cmbNoteType.SelectedItem as string;
            bool GlobalCatSelSet = false;

            // Single quotes are doubled to escape them in the Select expression, so O'Neil becomes
            // 'O''Neil'. A null selection gives NTYPE_MENU = '', which matches nothing.
            noteTypeFilter = discFilter + " And NTYPE_MENU = " + "'" + noteType?.Replace("'", "''") + "'";
            DataRow[] drRead2 = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteTypeFilter);
            string[] CategoryType = drRead2.OfType<DataRow>().Select(k => k["CAT_NAME"].ToString()).Distinct().ToArray();
            // The previous category text is kept so it can be selected again if the new note type
            // has a category with the same name.
            CatLastSelValue = (string)this.cmbCategory.SelectedValue;
            cmbCategory.Items.Clear();
            cmbCategory.SelectedIndex = 0;
            for (int iCategory = 0; iCategory < CategoryType.Length; iCategory++)
            {
                cmbCategory.Items.Add(CategoryType.GetValue(iCategory));
                if (CatLastSelValue == (string)CategoryType.GetValue(iCategory))
                {
                   // Category names are distinct after Distinct, so at most one index matches.
                   GlobalCatSelectionIndex = iCategory;
                   GlobalCatSelSet = true;
                }
            }    

            // Setting SelectedIndex raises cmbCategory_SelectionChanged, which rebuilds the note
            // list for the chosen category.
            if (GlobalCatSelSet==true)
            {
                cmbCategory.SelectedIndex = GlobalCatSelectionIndex;
            }
            else 
            {
                cmbCategory.SelectedIndex = 0;
            }
        }
        #pragma warning restore 618

        private void cmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var category = cmbCategory.SelectedItem as string;
            categoryFilter = discFilter + " And " + noteTypeFilter + " And CAT_NAME = " + "'" + category?.Replace("'", "''") + "'";
            DataRow[] drRead3 = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(categoryFilter);
            // No Distinct is applied here, so every matching row gives one entry, duplicates
            // included.
            string[] NoteType = drRead3.OfType<DataRow>().Select(k => k["NOTE"].ToString()).ToArray();
            cmbNote.Items.Clear();
            cmbNote.SelectedIndex = 0;
            for (int item = 0; item < NoteType.Length; item++)//create preview for signal ID-creation
            {
                var noteStr = NoteType.GetValue(item).ToString().Replace("'", "''");
                // The row is looked up again by its NOTE text to get the top and bottom codes. The
                // first matching row supplies them.
                var note = discFilter + " And " + noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + noteStr + "'";
                DataRow[] drRead4 = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(note);
                if (drRead4.Count() > 0)
                {
                    string code1 = drRead4[0]["NOTE_TOP_LINE"].ToString();
                    string code2 = drRead4[0]["NOTE_BOTTOM_LINE"].ToString();
                    // With top line "S1" and an empty bottom line, the entry reads "S1: Lamp".
                    // With both lines it reads "top/bottom: note".
                    if (code2 == "")
                    {
                        cmbNote.Items.Add(code1 + ": " + NoteType.GetValue(item));
                    }
                    else
                    {
                        cmbNote.Items.Add(code1 + "/" + code2 + ": " + NoteType.GetValue(item));
                    }
                }
            }
        }
        
        private void CmbNote_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var note = cmbNote.SelectedItem as string;

            if (note != null)
            {
                // Example: "A/B: Lamp | Pole" splits into "A/B" and "Lamp | Pole"; the second part
                // is the stored NOTE.
                // Only the first ": " splits, so a note holding ": " or an empty code stays whole.
                string[] notes = note.Split(new[] { ": " }, 2, StringSplitOptions.None);
                // notes[1] exists only if the item contains ": ". Every item built by
                // cmbCategory_SelectionChanged does.
                var noteNew = discFilter + " And " + noteTypeFilter + " And " + categoryFilter 
                        + " And NOTE = " + "'" + notes[1].Replace("'", "''") + "'";
                // If several rows share this NOTE text, only the first one is used.
                DataRow[] drRead = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteNew);
                string bubble = string.Empty;

                //create Notetext and check for bubble
                if (drRead.Count() > 0)
                {
                    bubblenoteInfo.LegendText = drRead[0]["NTYPE_LEGEND"].ToString();
                    // When no row matches, bubble stays empty, so the bubble lookup below is
                    // skipped and the cell name ends up empty.
                    bubble = drRead[0]["BUBBLE_CODE"].ToString();
                    bubblenoteInfo.NotePrepend = drRead[0]["NOTE_PREPEND"].ToString();
                    bubblenoteInfo.Code1 = drRead[0]["NOTE_TOP_LINE"].ToString();
                    bubblenoteInfo.Code2 = drRead[0]["NOTE_BOTTOM_LINE"].ToString();
                    bubblenoteInfo.Note_Just = drRead[0]["NOTE_JUST"].ToString();
                    //Get Bubble Stuff
                    var bubbleNew = discFilter + " And BUBBLE_CODE = " + "'" + bubble.Replace("'", "''") + "'";
                    DataRow[] dataBubl = NORVERIO_PLACEMENT.BBL_DATA.Select(bubbleNew);
                    if (dataBubl.Count() > 0)
                    {
                        bubblenoteInfo.LeaderWeight = dataBubl[0]["LEADWT"].ToString();
                        bubblenoteInfo.LeaderColor = dataBubl[0]["LEADCL"].ToString();
                        bubblenoteInfo.LeaderStyle = dataBubl[0]["LEADST"].ToString();
                        bubblenoteInfo.LegendFont = dataBubl[0]["LGNDFNT"].ToString();
                        bubblenoteInfo.LegendTextWidth = dataBubl[0]["LGNDTXTWD"].ToString();
                        bubblenoteInfo.LegendTextHeight = dataBubl[0]["LGNDTXTHT"].ToString();
                        bubblenoteInfo.LegendColor = dataBubl[0]["LGNDCL"].ToString();
                        bubblenoteInfo.LegendWeight = dataBubl[0]["LGNDWT"].ToString();
                        bubblenoteInfo.LegendStyle = dataBubl[0]["LGNDST"].ToString();
                        bubblenoteInfo.LegendDistance = dataBubl[0]["LGNDDIST"].ToString();
                        bubblenoteInfo.LegendLines = dataBubl[0]["LGNDMAXLN"].ToString();
                        bubblenoteInfo.LegendWidth = dataBubl[0]["LGNDLNWD"].ToString();
                        bubblenoteInfo.MarginOffsetH = dataBubl[0]["MGNOFFH"].ToString();
                        bubblenoteInfo.MarginOffsetV = dataBubl[0]["MGNOFFV"].ToString();
                        bubblenoteInfo.ScaleX = dataBubl[0]["SCALEX"].ToString();
                        bubblenoteInfo.ScaleY = dataBubl[0]["SCALEY"].ToString();
                        bubblenoteInfo.LineSpacing = dataBubl[0]["LGNDLNSPC"].ToString();
                    }
                }
                //forced LegendCheckbox to checked if no bubble in XML
                if (bubble.ToLower() == "txt")
                {
                    LegendText.IsChecked = true;
                    LegendText.IsEnabled = false;
                }
                else
                {
                    LegendText.IsEnabled = true;
                }
                //Leader/LegendText?
                    if (LegendText.IsChecked == true)
                    { bubblenoteInfo.WithLegendText = true; }
                    if (LegendText.IsChecked == false)
                    { bubblenoteInfo.WithLegendText = false; }
                    if (LeaderLine.IsChecked == true)
                    { bubblenoteInfo.Leader = true; }
                    if (LeaderLine.IsChecked == false)
                    { bubblenoteInfo.Leader = false; }
                    //Creat the bubblenote
                if (note != null)
                {
                    // The stored separator becomes a newline, so "Lamp | Pole" is placed as two
                    // lines.
                    bubblenoteInfo.Note_text = notes[1].Replace(" | ","\n");
                    // The cell name is the lowercase bubble code. For example, "TXT" gives "txt".
                    bubblenoteInfo.BubbleCellname = bubble.ToLower();
                    GetPlaceCell.InstallNewInstance(bubblenoteInfo, Properties.Resources.cellib_signals);
                }
            }
        }

        private void LegendText_Checked(object sender, RoutedEventArgs e)
        {
            // Only this flag changes. Placement restarts with the values from the last note
            // selection, or with the defaults if no note has been picked yet.
            bubblenoteInfo.WithLegendText = true;
            GetPlaceCell.InstallNewInstance(bubblenoteInfo, Properties.Resources.cellib_signals);
        }

        private void LegendText_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same as LegendText_Checked, but it turns the legend text off before placement
            // restarts.
            bubblenoteInfo.WithLegendText = false;
            GetPlaceCell.InstallNewInstance(bubblenoteInfo, Properties.Resources.cellib_signals);
        }
        
        private void LeaderLine_Checked(object sender, RoutedEventArgs e)
        {
            // Only the Leader flag changes. The other values stay as the last note selection left
            // them.
            bubblenoteInfo.Leader = true;
            GetPlaceCell.InstallNewInstance(bubblenoteInfo, Properties.Resources.cellib_signals);
        }
        
        private void LeaderLine_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same as LeaderLine_Checked, but it turns the leader line off before placement
            // restarts.
            bubblenoteInfo.Leader = false;
            GetPlaceCell.InstallNewInstance(bubblenoteInfo, Properties.Resources.cellib_signals);
        }

        private void cmd_Help(object sender, RoutedEventArgs e)
        {
            // Opens helpURL through the shell, so the result depends on what the system associates
            // with that string.
            Process.Start(helpURL);
        }

        private void CmbNote_DropDownOpened(object sender, EventArgs e)
        {
           
        }
        
        private void Place_button_Click(object sender, RoutedEventArgs e)
        {
            // Starts placement again with the current info, which makes it possible to place the
            // same note more than once.
            GetPlaceCell.InstallNewInstance(bubblenoteInfo, Properties.Resources.cellib_signals);
        }
    }
}
