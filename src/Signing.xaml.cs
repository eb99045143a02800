/*
 * A window hosted by the add-in that builds shared lookup tables from signing.xml, picks one
 * signing note and its bubble properties, and starts placement of that note through PlaceCell.
 * LoadNotes deserializes the XML and flattens it into the static NORVERIO_PLACEMENT tables:
 * discipline/note-type pairs, note rows joined on note type code, bubble property rows and callout
 * rows. It then selects rows with the SGN discipline filter and copies the chosen note's text and
 * bubble settings into bubblenoteInfo6. BubbleTextEdit turns brace placeholders into editable text
 * boxes, and each later handler changes Code1, Code2 or Leader before calling InstallNewInstance
 * again. The static s_window6 keeps a single instance, and the _disableClose flag tells OnClosed
 * whether Closewindow started the close.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.IO;
using System.Data;
using System.Windows.Interop;
using Bentley.MstnPlatformNET.WPF;
using System.Diagnostics;
using System.Windows.Controls.Primitives;

namespace PlaceBubbleNote
{
    /// <summary>
    /// Interaction logic for Signing.xaml
    /// </summary>
    public partial class Signing : Window
    {
        /// <summary>
        /// The single open instance. OpenWindow sets it and OnClosed clears it, so the next
        /// OpenWindow call builds a fresh window.
        /// </summary>
        private static Signing s_window6;
        /// <summary>
        /// Holds the deserialized signing.xml. Each LoadNotes call replaces it.
        /// </summary>
        private NORVERIO_DEF NORVERIOXmlData6 = null;
        private PlaceCell GetPlaceCell6 = new PlaceCell();
        /// <summary>
        /// Placement state shared by every handler. LoadNotes fills its text and bubble properties,
        /// and the handlers adjust Code1, Code2 and Leader before each InstallNewInstance call.
        /// </summary>
        private BubbleNoteInfo bubblenoteInfo6 = new BubbleNoteInfo();
        /// <summary>
        /// Kept in a field so OnClosed can detach and dispose the same helper that the constructor
        /// attached.
        /// </summary>
        private WPFInteropHelper m_wndHelper6;
        /// <summary>
        /// Row filter expressions for DataTable.Select, rebuilt by every LoadNotes call.
        /// </summary>
        public string discFilter = string.Empty;
        public string noteTypeFilter = string.Empty;
        public string categoryFilter = string.Empty;
        /// <summary>
        /// Holds the placeholder values with braces removed, set by BubbleTextEdit. The text
        /// handlers fall back to these when a box is emptied.
        /// </summary>
        public string defaultCode1 = string.Empty;
        public string defaultCode2 = string.Empty;
        string helpURL = string.Empty;
        /// <summary>
        /// Static because the static Closewindow sets it. OnClosed reads it and then clears it.
        /// </summary>
        public static bool _disableClose = false;

        public Signing()
        {

            GlobalSettings.CloseAllBubbleToolWindows();
            InitializeComponent();
            // Attaches this window to the add-in through the helper; OnClosed undoes this with
            // Detach and Dispose.
            m_wndHelper6 = new Bentley.MstnPlatformNET.WPF.WPFInteropHelper((Window)this);

            m_wndHelper6.Attach(AppAddin.MyAddin, true, "Place Note Signing");
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Closing the window always resets the shared tool status, whichever way the close
            // started.
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;
            // A close started by the user starts the host's default command. A close started by
            // Closewindow sets _disableClose first, so this step is skipped.
            if (!_disableClose)
            {
                AppAddin.ComApp.CommandState.StartDefaultCommand();
            }
            // Cleared here so the next window's close is treated as a user close unless
            // Closewindow sets the flag again.
            _disableClose = false;

            // DataTable.Reset removes rows and columns from these shared tables, so no data from
            // this window remains after it closes.
            NORVERIO_PLACEMENT.NORVERIO_DATA.Reset();
            NORVERIO_PLACEMENT.BBL_DATA.Reset();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Reset();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Reset();
            base.OnClosed(e);

            // The helper is released after base.OnClosed. s_window6 is cleared last so OpenWindow
            // can create a new window.
            m_wndHelper6.Detach();
            m_wndHelper6.Dispose();
            s_window6 = null;
        }

        /// <summary>
        /// Creates and shows the window only when none is open. Otherwise the call leaves the
        /// existing window as it is.
        /// </summary>
        public static void OpenWindow(string unparsed)
        {
            if (s_window6 == null)
            {
                s_window6 = new Signing();

                //Labeling tool
                s_window6.Show();
                // Set after Show. The window can then be minimized but not resized or maximized.
                s_window6.ResizeMode = System.Windows.ResizeMode.CanMinimize;

            }

        }
        /// <summary>
        /// Closes the open window from code. It does nothing when no window exists or when a close
        /// through this method is already in progress.
        /// </summary>
        public static void Closewindow()
        {

            // Both operands are evaluated because this is the non-short-circuit &. The result is
            // the same as with && since both are plain reads.
            if (s_window6 != null & _disableClose == false)
            {
                // Set before Close so OnClosed sees it and skips starting the default command.
                _disableClose = true;
                s_window6.Close();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // LoadNotes must run first because BubbleTextEdit reads Code1 and Code2, which
            // LoadNotes fills. Index 0 selects the first category.
            LoadNotes(0);
            BubbleTextEdit();
        }
        //Description - This function populates the lists with data readed by XML
        private void LoadNotes(int categoryNumber)
        {

            //Reading a XML file into DataSet object
            XmlSerializer ser = new XmlSerializer(typeof(NORVERIO_DEF));
            // The file name is appended directly, so the configured path must already end with a
            // directory separator. The reader is disposed once deserialization finishes.
            using (TextReader reader = new StreamReader(GlobalSettings.CfgVarValue_xmlpath.ToString() + "signing.xml"))
            {
                object obj = ser.Deserialize(reader);

                NORVERIOXmlData6 = (NORVERIO_DEF)obj;
            }
            //initialize dataviews.
            NORVERIO_PLACEMENT.NORVERIO_DATA.Reset();
            // Reset drops the columns as well as the rows. That is why the Create_*_TabColumns
            // calls below must follow, which lets LoadNotes rebuild the tables on every call.
            NORVERIO_PLACEMENT.BBL_DATA.Reset();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Reset();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Reset();

            NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();
            NORVERIO_PLACEMENT.BBL_DATA.Clear();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Clear();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Clear();
            // The columns are recreated here before any rows are added. Each NewRow below depends
            // on the column names these calls define.
            NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
            NORVERIO_PLACEMENT.Create_BBL_TabColumns();
            NORVERIO_PLACEMENT.Create_CALLOUT_TabColumns();
            NORVERIO_PLACEMENT.Create_DISC_NTYPE_TabColumns();

            // Produces one row for each discipline and note-type pair. The NORVERIO_DATA join below
            // depends on these rows.
            for (int i = 0; i < (NORVERIOXmlData6.DISCIPLINES).Count(); i++)
            {

                // Example: a discipline with note types T1 and T2 adds two rows, each repeating
                // the discipline's code, name, description and help URL.
                NORVERIO_DEFDISCIPLINE item = NORVERIOXmlData6.DISCIPLINES[i];
                for (int j = 0; j < (item.NOTE_TYPES).Count(); j++)
                {
                    NORVERIO_DEFDISCIPLINENOTE_TYPE note = item.NOTE_TYPES[j];

                    DataRow dr = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.NewRow();
                    dr["DISC_CODE"] = item.CODE;
                    dr["DISC_NAME"] = item.NAME;
                    dr["DISC_DESC"] = item.DESCRIPTION;
                    dr["DISC_HELPURL"] = item.HELP_URL;

                    dr["NTYPE_CODE"] = note.CODE;
                    dr["NTYPE_NAME"] = note.NAME;
                    dr["NTYPE_DESC"] = note.DESCRIPTION;
                    dr["NTYPE_MENU"] = note.MENU;
                    dr["NTYPE_LEGEND"] = note.LEGEND;
                    NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows.Add(dr);

                }

            }
            // Joins each discipline/note-type row to the note definitions. For every discipline
            // with a matching code it walks the categories, their note defs and each note def's
            // types, and adds one NORVERIO_DATA row for each type whose NOTE_TYPE_CODE equals the
            // row's note type code.
            foreach (DataRow dr in NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows)
            {
                for (int i = 0; i < (NORVERIOXmlData6.DISCIPLINES).Count(); i++)
                {
                    if (NORVERIOXmlData6.DISCIPLINES[i].CODE == dr["DISC_CODE"].ToString()) //discipline
                    {

                        NORVERIO_DEFDISCIPLINE item = NORVERIOXmlData6.DISCIPLINES[i];
                        for (int j = 0; j < (item.CATEGORIES).Count(); j++)
                        {
                            NORVERIO_DEFDISCIPLINECATEGORY category = item.CATEGORIES[j];
                            for (int k = 0; k < (category.NOTE_DEFS).Count(); k++)
                            {
                                NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEF note = category.NOTE_DEFS[k];
                                for (int l = 0; l < (note.NOTE_DEF_TYPES).Count(); l++)
                                {
                                    NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEFNOTE_DEF_TYPE type = note.NOTE_DEF_TYPES[l];
                                    // Example: pair (SGN, T1) and a category whose three note defs
                                    // each list a T1 type gives three NORVERIO_DATA rows, one per
                                    // note def.
                                    if (type.NOTE_TYPE_CODE == dr["NTYPE_CODE"].ToString()) //note_Type
                                    {
                                        DataRow dr2 = NORVERIO_PLACEMENT.NORVERIO_DATA.NewRow();
                                        dr2["DISC_CODE"] = dr["DISC_CODE"].ToString();
                                        dr2["DISC_NAME"] = dr["DISC_NAME"].ToString();
                                        dr2["DISC_DESC"] = dr["DISC_DESC"].ToString();
                                        dr2["DISC_HELPURL"] = dr["DISC_HELPURL"].ToString();
                                        dr2["NTYPE_CODE"] = dr["NTYPE_CODE"].ToString();
                                        dr2["NTYPE_NAME"] = dr["NTYPE_NAME"].ToString();
                                        dr2["NTYPE_DESC"] = dr["NTYPE_DESC"].ToString();
                                        dr2["NTYPE_MENU"] = dr["NTYPE_MENU"].ToString();
                                        dr2["NTYPE_LEGEND"] = dr["NTYPE_LEGEND"].ToString();
                                        // Entities are unescaped in order, with &amp; replaced
                                        // first. For example, "&amp;lt;" becomes "&lt;" and then
                                        // "<".
                                        dr2["CAT_CODE"] = category.CODE.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "\'");
                                        dr2["CAT_NAME"] = category.NAME.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "\'");
                                        dr2["CAT_DESC"] = category.DESCRIPTION.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "\'");
                                        // The bubble code comes from the matching note def type,
                                        // not the note def, so the same note can use different
                                        // bubbles under different note types.
                                        dr2["BUBBLE_CODE"] = type.BUBBLE_CODE;
                                        dr2["NOTE_PREPEND"] = note.PREPEND;
                                        dr2["NOTE_JUST"] = note.NOTE_JUSTIFICATION;
                                        dr2["NOTE_TOP_LINE"] = note.TOP_LINE;
                                        dr2["NOTE_BOTTOM_LINE"] = note.BOTTOM_LINE;
                                        // The count is taken from the separate lines before they
                                        // are joined. For example, lines "A" and "B" give a count
                                        // of 2 and the text "A | B".
                                        dr2["NOTE_LINE_COUNT"] = note.NOTE.Count();
                                        dr2["NOTE"] = string.Join(" | ", note.NOTE);
                                        // Unescaping runs after the join, in the same &amp;-first
                                        // order as the category fields.
                                        dr2["NOTE"] = dr2["NOTE"].ToString().Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "\'");

                                        NORVERIO_PLACEMENT.NORVERIO_DATA.Rows.Add(dr2);
                                    }
                                }

                            }

                        }
                    }
                }
            }
            // Adds one BBL_DATA row per bubble per discipline and copies the property values
            // unchanged. The BUBBLE_CODE lookup below reads these rows.
            for (int i = 0; i < (NORVERIOXmlData6.DISCIPLINES).Count(); i++)
            {

                NORVERIO_DEFDISCIPLINE item = NORVERIOXmlData6.DISCIPLINES[i];
                for (int j = 0; j < (item.BUBBLES).Count(); j++)
                {
                    NORVERIO_DEFDISCIPLINEBUBBLE bubble = item.BUBBLES[j];

                    DataRow dr = NORVERIO_PLACEMENT.BBL_DATA.NewRow();
                    dr["DISC_CODE"] = item.CODE;
                    dr["DISC_NAME"] = item.NAME;
                    dr["DISC_DESC"] = item.DESCRIPTION;
                    dr["DISC_HELPURL"] = item.HELP_URL;

                    dr["BUBBLE_CODE"] = bubble.CODE;
                    dr["BUBBLE_NAME"] = bubble.NAME;
                    dr["BUBBLE_DESC"] = bubble.DESCRIPTION;
                    dr["LEADCL"] = bubble.PROPERTIES.LEADCL;
                    dr["LEADST"] = bubble.PROPERTIES.LEADST;
                    dr["LEADWT"] = bubble.PROPERTIES.LEADWT;
                    dr["LGNDCL"] = bubble.PROPERTIES.LGNDCL;
                    dr["LGNDDIST"] = bubble.PROPERTIES.LGNDDIST;
                    dr["LGNDFNT"] = bubble.PROPERTIES.LGNDFNT;
                    dr["LGNDLNWD"] = bubble.PROPERTIES.LGNDLNWD;
                    dr["LGNDLNSPC"] = bubble.PROPERTIES.LGNDLNSPC;
                    dr["LGNDMAXLN"] = bubble.PROPERTIES.LGNDMAXLN;
                    dr["LGNDST"] = bubble.PROPERTIES.LGNDST;
                    dr["LGNDTXTHT"] = bubble.PROPERTIES.LGNDTXTHT;
                    dr["LGNDTXTWD"] = bubble.PROPERTIES.LGNDTXTWD;
                    dr["LGNDWT"] = bubble.PROPERTIES.LGNDWT;
                    dr["MGNOFFH"] = bubble.PROPERTIES.MGNOFFH; ;
                    dr["MGNOFFV"] = bubble.PROPERTIES.MGNOFFV; ;
                    dr["SCALEX"] = bubble.PROPERTIES.SCALEX; ;
                    dr["SCALEY"] = bubble.PROPERTIES.SCALEY; ;
                    NORVERIO_PLACEMENT.BBL_DATA.Rows.Add(dr);
                }
            }
            for (int i = 0; i < (NORVERIOXmlData6.DISCIPLINES).Count(); i++)
            {
                NORVERIO_DEFDISCIPLINE item = NORVERIOXmlData6.DISCIPLINES[i];
                // A discipline without a callout list adds no callout rows.
                if (item.CALLOUTS != null)
                {
                    for (int j = 0; j < (item.CALLOUTS).Count(); j++)
                    {
                        string co = item.CALLOUTS[j];
                        DataRow dr = NORVERIO_PLACEMENT.CALLOUT_DATA.NewRow();
                        dr["DISC_CODE"] = item.CODE;
                        dr["DISC_NAME"] = item.NAME;

                        dr["DISC_DESC"] = item.DESCRIPTION;
                        dr["DISC_HELPURL"] = item.HELP_URL;
                        // Callout text is unescaped in the same order as the note fields.
                        dr["CALLOUT_TEXT"] = co.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "\'");
                        NORVERIO_PLACEMENT.CALLOUT_DATA.Rows.Add(dr);
                    }
                }
            }

            //select filtered data
            discFilter = "DISC_CODE = 'SGN'";

            //select the first siginhg group.
            DataRow[] rDisc = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(discFilter);
            // Collects the distinct NTYPE_MENU values of the SGN rows. Only the first one is used.
            string[] GroupSelection = rDisc.OfType<DataRow>().Select(k => k["NTYPE_MENU"].ToString()).Distinct().ToArray();
            // Single quotes are doubled to escape them inside a DataTable expression literal. For
            // example, O'Neil becomes 'O''Neil'. GetValue(0) throws IndexOutOfRangeException when
            // no SGN rows exist.
            noteTypeFilter = discFilter + " And NTYPE_MENU = '" + GroupSelection.GetValue(0).ToString().Replace("'", "''") + "'";

            //select the first categroy
            string[] catGroupSelection = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteTypeFilter).OfType<DataRow>().Select(k => k["CAT_NAME"].ToString()).Distinct().ToArray();
            // categoryNumber indexes the distinct category names: 0 gives the first and 1 gives
            // the second. The filter repeats discFilter, because noteTypeFilter already contains
            // it, and a row matches only when all the joined conditions hold.
            categoryFilter = discFilter + " And " + noteTypeFilter + " And CAT_NAME = '" + catGroupSelection.GetValue(categoryNumber).ToString().Replace("'", "''") + "'";

            //Select the first item on list.
            string[] sr = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(categoryFilter).OfType<DataRow>().Select(k => k["NOTE"].ToString()).ToArray();
            // Matches the full joined note text exactly, so it picks the rows that share the first
            // note's text in the selected category.
            string selection = discFilter + " And " + noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + sr.GetValue(0).ToString().Replace("'", "''") + "'";
            DataRow[] r = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(selection);
            if (r.Count() > 0)
            {
                string t1 = r[0]["NOTE_TOP_LINE"].ToString();
                string t2 = r[0]["NOTE_BOTTOM_LINE"].ToString();

            }
            //use the first item on the list to load lead/legend information.
            String selectionSingle = discFilter + " And " + noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + sr.GetValue(0).ToString().Replace("'", "''") + "'";
            // The first matching row supplies the legend text, bubble code, prepend text and both
            // placeholder lines.
            DataRow[] rSingle = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(selectionSingle);
            if (rSingle.Count() > 0)
            {
                bubblenoteInfo6.LegendText = rSingle[0]["NTYPE_LEGEND"].ToString();
                bubblenoteInfo6.BubbleCellname = rSingle[0]["BUBBLE_CODE"].ToString();
                bubblenoteInfo6.NotePrepend = rSingle[0]["NOTE_PREPEND"].ToString();
                bubblenoteInfo6.Code1 = rSingle[0]["NOTE_TOP_LINE"].ToString();
                bubblenoteInfo6.Code2 = rSingle[0]["NOTE_BOTTOM_LINE"].ToString();

                // Looks up the bubble only within the SGN discipline. If no bubble row matches,
                // the bubble fields keep whatever values they already had.
                string bubbleselection = discFilter + " And BUBBLE_CODE = '" + bubblenoteInfo6.BubbleCellname.Replace("'", "''") + "'";
                DataRow[] rBubble = NORVERIO_PLACEMENT.BBL_DATA.Select(bubbleselection);

                if (rBubble.Count() > 0)
                {
                    bubblenoteInfo6.LeaderWeight = rBubble[0]["LEADWT"].ToString();
                    bubblenoteInfo6.LeaderColor = rBubble[0]["LEADCL"].ToString();
                    bubblenoteInfo6.LeaderStyle = rBubble[0]["LEADST"].ToString();

                    bubblenoteInfo6.LegendFont = rBubble[0]["LGNDFNT"].ToString();
                    bubblenoteInfo6.LegendTextWidth = rBubble[0]["LGNDTXTWD"].ToString();
                    bubblenoteInfo6.LegendTextHeight = rBubble[0]["LGNDTXTHT"].ToString();
                    bubblenoteInfo6.LegendColor = rBubble[0]["LGNDCL"].ToString();
                    bubblenoteInfo6.LegendWeight = rBubble[0]["LGNDWT"].ToString();
                    bubblenoteInfo6.LegendStyle = rBubble[0]["LGNDST"].ToString();


                    bubblenoteInfo6.LegendDistance = rBubble[0]["LGNDDIST"].ToString();
                    bubblenoteInfo6.LegendLines = rBubble[0]["LGNDMAXLN"].ToString();
                    bubblenoteInfo6.LegendWidth = rBubble[0]["LGNDLNWD"].ToString();
                    bubblenoteInfo6.MarginOffsetH = rBubble[0]["MGNOFFH"].ToString();
                    bubblenoteInfo6.MarginOffsetV = rBubble[0]["MGNOFFV"].ToString();
                    bubblenoteInfo6.ScaleX = rBubble[0]["SCALEX"].ToString();
                    bubblenoteInfo6.ScaleY = rBubble[0]["SCALEY"].ToString();
                }


            }

            //help URL
            helpURL = rDisc[0]["DISC_HELPURL"].ToString();
        }

        /// <summary>
        /// Parses placeholders of the form "{value=label}" in Code1 and Code2. The value becomes
        /// the cell text and default code, and the label is shown beside its box. It then sets
        /// Leader from the checkbox, turns the legend off and starts placement.
        /// </summary>
        private void BubbleTextEdit()

        {

            //edit text1
            if (bubblenoteInfo6.Code1.Contains("{"))
            {
                // Example: "{123=Sheet}" splits into "{123" and "Sheet}". That gives Code1 and
                // defaultCode1 "123" and the label "Sheet :". Text without '=' leaves one element,
                // so temp1[1] throws.
                string[] temp1 = bubblenoteInfo6.Code1.Split(new char[] { '=' });
                bubblenoteInfo6.Code1 = temp1[0].Replace("{", "");
                defaultCode1 = temp1[0].Replace("{", "");
                label1.Content = temp1[1].Replace("}", " :");
                textBox1.IsReadOnly = false;
                // Only the first line's box is filled here. The second box keeps whatever the user
                // typed.
                textBox1.Text = bubblenoteInfo6.Code1;
            }
            else
            {
                label1.Content = string.Empty;
                textBox1.Text = string.Empty;
                // With no brace there is no value to edit, so the box is cleared and locked.
                textBox1.IsReadOnly = true;
            }

            //edit text2
            if (bubblenoteInfo6.Code2.Contains("{"))
            {

                // Same parsing for the second line. In the else branch textBox2 is cleared but its
                // read-only state is left unchanged.
                string[] temp1 = bubblenoteInfo6.Code2.Split(new char[] { '=' });
                bubblenoteInfo6.Code2 = temp1[0].Replace("{", "");
                defaultCode2 = temp1[0].Replace("{", "");
                label2.Content = temp1[1].Replace("}", " :");
                textBox2.IsReadOnly = false;

            }
            else
            {
                label2.Content = string.Empty;
                textBox2.Text = string.Empty;
            }
            //place leader line
            if (LeaderLine.IsChecked == true)
            {
                bubblenoteInfo6.Leader = true;
            }
            else
            {
                bubblenoteInfo6.Leader = false;
            }
            // Legend text is turned off for every placement started from this window.
            bubblenoteInfo6.WithLegendText = false;
            //call placecell
            GetPlaceCell6.InstallNewInstance(bubblenoteInfo6, PlaceBubbleNote.Properties.Resources.cellib_signing);
        }
        /// <summary>
        /// Same as BubbleTextEdit except that it never writes Code1 into textBox1. That lets the
        /// second box's handler refresh state without overwriting what the user typed in the first
        /// box.
        /// </summary>
        private void BubbleTextEdit1()

        {

            //edit text1
            if (bubblenoteInfo6.Code1.Contains("{"))
            {
                string[] temp1 = bubblenoteInfo6.Code1.Split(new char[] { '=' });
                bubblenoteInfo6.Code1 = temp1[0].Replace("{", "");
                defaultCode1 = temp1[0].Replace("{", "");
                label1.Content = temp1[1].Replace("}", " :");
                textBox1.IsReadOnly = false;
            }
            else
            {
                label1.Content = string.Empty;
                textBox1.Text = string.Empty;
                textBox1.IsReadOnly = true;
            }

            //edit text2
            if (bubblenoteInfo6.Code2.Contains("{"))
            {

                string[] temp1 = bubblenoteInfo6.Code2.Split(new char[] { '=' });
                bubblenoteInfo6.Code2 = temp1[0].Replace("{", "");
                defaultCode2 = temp1[0].Replace("{", "");
                label2.Content = temp1[1].Replace("}", " :");
                textBox2.IsReadOnly = false;

            }
            else
            {
                label2.Content = string.Empty;
                textBox2.Text = string.Empty;
            }
            //place leader line
            if (LeaderLine.IsChecked == true)
            {
                bubblenoteInfo6.Leader = true;
            }
            else
            {
                bubblenoteInfo6.Leader = false;
            }
            bubblenoteInfo6.WithLegendText = false;
            //call placecell
            GetPlaceCell6.InstallNewInstance(bubblenoteInfo6, PlaceBubbleNote.Properties.Resources.cellib_signing);
        }
        //Events!

        //This events happens when help button is clicked
        private void cmd_Help(object sender, RoutedEventArgs e)
        {
            // Opens the SGN discipline's help URL through the shell. The URL comes from the first
            // SGN row found by LoadNotes.
            Process.Start(helpURL);
        }
        //This events happens when text changes in textbox1
        private void TextBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            //reset cell text first line
            if (textBox1.Text != null)
            {
                // Every edit becomes the first cell line, and placement restarts below with the
                // new text.
                bubblenoteInfo6.Code1 = textBox1.Text;
            }
            else
            {
                bubblenoteInfo6.Code1 = defaultCode1;
            }

            // An emptied box places the default code from the placeholder instead of blank text.
            if (textBox1.Text == "")
            {
                bubblenoteInfo6.Code1 = defaultCode1;
            }

            //place leader line
            if (LeaderLine.IsChecked == true)
            {
                bubblenoteInfo6.Leader = true;
            }
            else
            {
                bubblenoteInfo6.Leader = false;
            }
            GetPlaceCell6.InstallNewInstance(bubblenoteInfo6, PlaceBubbleNote.Properties.Resources.cellib_signing);
            // Keeps the caret in the box after placement restarts.
            textBox1.Focus();

        }
        //This events happens when text changes in textbox2
        private void TextBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty second box reloads category 0, and any text reloads category 1. Each reload
            // rereads signing.xml and rebuilds all tables, so the typed values must be copied back
            // into bubblenoteInfo6 afterwards.
            if (textBox2.Text == "")
            {
                // LoadNotes overwrites Code1 and Code2 from the XML. BubbleTextEdit1 then strips
                // the braces, and the lines after it restore the user's entries.
                LoadNotes(0);
                BubbleTextEdit1();
                //reset cell text 2nd line
                bubblenoteInfo6.Code2 = defaultCode2;
                if (textBox1.Text != "")
                {
                    bubblenoteInfo6.Code1 = textBox1.Text;
                }
            }

            else
            {
                if (textBox2.Text != null)
                {

                    // Example: typing "A" loads the second category, restores Code1 from textBox1
                    // when it is non-empty, and sets Code2 to "A".
                    LoadNotes(1);
                    BubbleTextEdit1();
                    if (textBox1.Text != "")
                    {
                        bubblenoteInfo6.Code1 = textBox1.Text;
                    }
                    bubblenoteInfo6.Code2 = textBox2.Text;
                }
                else
                {
                    bubblenoteInfo6.Code2 = defaultCode2;
                }
            }
            //place leader line
            if (LeaderLine.IsChecked == true)
            {
                bubblenoteInfo6.Leader = true;
            }
            else
            {
                bubblenoteInfo6.Leader = false;
            }
            // Placement restarts with the state rebuilt above.
            GetPlaceCell6.InstallNewInstance(bubblenoteInfo6, PlaceBubbleNote.Properties.Resources.cellib_signing);
            textBox2.Focus();
        }
        //When leader line parameter is true
        private void LeaderLine_Checked(object sender, RoutedEventArgs e)
        {
            // Placement restarts so the leader change applies at once.
            bubblenoteInfo6.Leader = true;
            GetPlaceCell6.InstallNewInstance(bubblenoteInfo6, PlaceBubbleNote.Properties.Resources.cellib_signing);
        }
        //When leader line parameter is false
        private void LeaderLine_Unchecked(object sender, RoutedEventArgs e)
        {
            // Placement restarts without a leader line.
            bubblenoteInfo6.Leader = false;
            GetPlaceCell6.InstallNewInstance(bubblenoteInfo6, PlaceBubbleNote.Properties.Resources.cellib_signing);
        }

        private void Place_button_Click(object sender, RoutedEventArgs e)
        {
            // Starts placement again with the current text, leader and bubble settings.
            GetPlaceCell6.InstallNewInstance(bubblenoteInfo6, PlaceBubbleNote.Properties.Resources.cellib_signing);
        }
    }
}
