/*
 * Presents a window for choosing and placing hydraulic bubble notes. LoadNotes reads Hydraulic.xml
 * into four shared tables on NORVERIO_PLACEMENT. The note type, category and note combo boxes then
 * narrow those rows step by step, using DataTable filter strings held in discFilter,
 * noteTypeFilter and categoryFilter. Picking a note fills the one shared bubblenoteInfo7 with note
 * text and bubble styling and passes it, with the Hydraulic cell library, to
 * GetPlaceCell7.InstallNewInstance; the checkboxes and Place button repeat that call with the
 * current settings. OpenWindow keeps at most one window in s_window7, and OnClosed resets the
 * tables and static state so the next window starts fresh.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Data;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace PlaceBubbleNote
{
    /// <summary>
    /// Interaction logic for Hydraulic.xaml
    /// </summary>
    public partial class Hydraulic : Window
    {
        /// <summary>
        /// One placement helper, reused for every InstallNewInstance call this window makes.
        /// </summary>
        private PlaceCell GetPlaceCell7 = new PlaceCell();
        /// <summary>
        /// The single settings object every handler mutates; it carries whatever the last selection
        /// and checkbox states set, and each install passes it as it stands.
        /// </summary>
        private BubbleNoteInfo bubblenoteInfo7 = new BubbleNoteInfo();
        /// <summary>
        /// The open window, or null when none is open; OpenWindow, Closewindow and
        /// SetcmbNoteNextValue all go through it, and OnClosed clears it.
        /// </summary>
        static Hydraulic s_window7;
        /// <summary>
        /// Deserialized contents of Hydraulic.xml, set by LoadNotes.
        /// </summary>
        private NORVERIO_DEF NORVERIOXmlData7;

        /// <summary>
        /// Created and attached in the constructor, then detached and disposed in OnClosed.
        /// </summary>
        private Bentley.MstnPlatformNET.WPF.WPFInteropHelper m_wndHelper7;

        /// <summary>
        /// DataTable.Select expression for the discipline, set in LoadNotes to the fixed code HDL;
        /// the two filters below are built on top of it.
        /// </summary>
        public string discFilter = string.Empty;
        /// <summary>
        /// Discipline filter plus the chosen NTYPE_MENU, rebuilt on every note type change.
        /// </summary>
        public string noteTypeFilter = string.Empty;
        /// <summary>
        /// Previous filters plus the chosen CAT_NAME, rebuilt on every category change.
        /// </summary>
        public string categoryFilter = string.Empty;
        /// <summary>
        /// Set by Closewindow just before it closes the window, so OnClosed skips starting the
        /// default command; OnClosed clears it again. While it is true, Closewindow does not start
        /// another close.
        /// </summary>
        public static bool _disableClose;
        /// <summary>
        /// DISC_HELPURL of the first HDL row, opened by cmd_Help.
        /// </summary>
        private string helpURL = string.Empty;

        /// <summary>
        /// Closes any other bubble tool windows first, then builds the WPF content and attaches the
        /// window to the host through the interop helper.
        /// </summary>
        public Hydraulic()
        {
            GlobalSettings.CloseAllBubbleToolWindows();
            InitializeComponent();
            m_wndHelper7 = new Bentley.MstnPlatformNET.WPF.WPFInteropHelper(this);
            m_wndHelper7.Attach(AppAddin.MyAddin, true, "Place Note Hydraulic");
        }

        /// <summary>
        /// Runs on every close, whether the user closed the window or Closewindow did. A user close
        /// restarts the default command; a Closewindow close skips that because _disableClose is
        /// set, and the flag is cleared either way.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;
            if (!_disableClose)
            {
                AppAddin.ComApp.CommandState.StartDefaultCommand();
            }
            _disableClose = false;
            // DataTable.Reset drops both the rows and the columns of the four shared tables, which
            // is why LoadNotes creates the columns again before refilling them.
            NORVERIO_PLACEMENT.NORVERIO_DATA.Reset();
            NORVERIO_PLACEMENT.BBL_DATA.Reset();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Reset();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Reset();


            base.OnClosed(e);
            m_wndHelper7.Detach();
            m_wndHelper7.Dispose();
            // Cleared last so OpenWindow can create a new window.
            s_window7 = null;
        }


        /// <summary>
        /// Creates and shows the window only when none is open; a call while one is open leaves
        /// that window as it is.
        /// </summary>
        public static void OpenWindow(string unparsed)
        {
            if (s_window7 == null)
            {
                s_window7 = new Hydraulic();
                s_window7.Show();
            }
        }

        /// <summary>
        /// Closes the open window with _disableClose set, so OnClosed leaves the active command
        /// alone. Does nothing when no window is open or when a close started here is already under
        /// way.
        /// </summary>
        public static void Closewindow()
        {
            if ((s_window7 != null) && !_disableClose)
            {
                _disableClose = true;
                s_window7.Close();
            }
        }

        /// <summary>
        /// LoadNotes fills the note type list, then the first entry of each list is selected in
        /// turn. Choosing a note type runs cmbNoteType_SelectionChanged, which fills the
        /// categories, and the category handler in turn fills the note list.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadNotes();
            cmbNoteType.SelectedIndex = 0;
            cmbCategory.SelectedIndex = 0;
            cmbNote.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the four shared tables from the XML file, then fills the note type list from the
        /// HDL rows. The file name is appended straight to CfgVarValue_xmlpath, so that value has
        /// to end with a path separator. It needs at least one NORVERIO_DATA row with DISC_CODE
        /// HDL, since the help link is read from rows[0] at the end.
        /// </summary>
        private void LoadNotes()
        {
            XmlSerializer reader = new XmlSerializer(typeof(NORVERIO_DEF));

            using (TextReader tr = new StreamReader(GlobalSettings.CfgVarValue_xmlpath.ToString() + "Hydraulic.xml"))
            {
                // A missing file, or XML that does not fit NORVERIO_DEF, throws out of LoadNotes
                // and so out of Window_Loaded.
                object obj = reader.Deserialize(tr);

                NORVERIOXmlData7 = (NORVERIO_DEF)obj;
            }

            // Rows from an earlier load are removed before the columns are created and the tables
            // refilled.
            NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();
            NORVERIO_PLACEMENT.BBL_DATA.Clear();
            NORVERIO_PLACEMENT.CALLOUT_DATA.Clear();
            NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Clear();

            NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
            NORVERIO_PLACEMENT.Create_BBL_TabColumns();
            NORVERIO_PLACEMENT.Create_CALLOUT_TabColumns();
            NORVERIO_PLACEMENT.Create_DISC_NTYPE_TabColumns();

            // Adds one DISC_NTYPE_DATA row per discipline and note type pair; for example, two
            // disciplines with three and two note types give five rows.
            for (int d = 0; d < NORVERIOXmlData7.DISCIPLINES.Count(); d++)
            {
                NORVERIO_DEFDISCIPLINE disc = NORVERIOXmlData7.DISCIPLINES[d];
                for (int n = 0; n < disc.NOTE_TYPES.Count(); n++)
                {
                    NORVERIO_DEFDISCIPLINENOTE_TYPE ntype = disc.NOTE_TYPES[n];
                    DataRow row = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.NewRow();
                    row["DISC_CODE"] = disc.CODE;
                    row["DISC_NAME"] = disc.NAME;
                    row["DISC_DESC"] = disc.DESCRIPTION;
                    row["DISC_HELPURL"] = disc.HELP_URL;
                    row["NTYPE_CODE"] = ntype.CODE;
                    row["NTYPE_NAME"] = ntype.NAME;
                    row["NTYPE_DESC"] = ntype.DESCRIPTION;
                    row["NTYPE_MENU"] = ntype.MENU;
                    row["NTYPE_LEGEND"] = ntype.LEGEND;
                    NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows.Add(row);
                }
            }

            // Builds one NORVERIO_DATA row per note type and note definition pair: every
            // NOTE_DEF_TYPE whose NOTE_TYPE_CODE matches this row's note type, within the same
            // discipline, adds a flattened row carrying discipline, type, category and note
            // fields.
            foreach (DataRow row1 in NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows)
            {
                for (int d = 0; d < NORVERIOXmlData7.DISCIPLINES.Count(); d++)
                {
                    // Disciplines are matched by CODE, so every discipline with the row's code
                    // contributes its note definitions.
                    if (NORVERIOXmlData7.DISCIPLINES[d].CODE == row1["DISC_CODE"].ToString())
                    {
                        NORVERIO_DEFDISCIPLINE disc = NORVERIOXmlData7.DISCIPLINES[d];
                        for (int c = 0; c < disc.CATEGORIES.Count(); c++)
                        {
                            NORVERIO_DEFDISCIPLINECATEGORY cat = disc.CATEGORIES[c];
                            for (int nd = 0; nd < cat.NOTE_DEFS.Count(); nd++)
                            {
                                NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEF note_def = cat.NOTE_DEFS[nd];
                                for (int ndt = 0; ndt < note_def.NOTE_DEF_TYPES.Count(); ndt++)
                                {
                                    NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEFNOTE_DEF_TYPE ndt_def = note_def.NOTE_DEF_TYPES[ndt];
                                    if (ndt_def.NOTE_TYPE_CODE == row1["NTYPE_CODE"].ToString())
                                    {
                                        DataRow row = NORVERIO_PLACEMENT.NORVERIO_DATA.NewRow();
                                        row["DISC_CODE"] = row1["DISC_CODE"].ToString();
                                        row["DISC_NAME"] = row1["DISC_NAME"].ToString();
                                        row["DISC_DESC"] = row1["DISC_DESC"].ToString();
                                        row["DISC_HELPURL"] = row1["DISC_HELPURL"].ToString();
                                        row["NTYPE_CODE"] = row1["NTYPE_CODE"].ToString();
                                        row["NTYPE_NAME"] = row1["NTYPE_NAME"].ToString();
                                        row["NTYPE_DESC"] = row1["NTYPE_DESC"].ToString();
                                        row["NTYPE_MENU"] = row1["NTYPE_MENU"].ToString();
                                        row["NTYPE_LEGEND"] = row1["NTYPE_LEGEND"].ToString();
                                        // Replaces the five XML entity forms with their
                                        // characters; for example, "Pumps &amp; Valves" becomes
                                        // "Pumps & Valves". CAT_NAME, CAT_DESC, NOTE and
                                        // CALLOUT_TEXT get the same treatment.
                                        row["CAT_CODE"] = cat.CODE.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        row["CAT_NAME"] = cat.NAME.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        row["CAT_DESC"] = cat.DESCRIPTION.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        row["BUBBLE_CODE"] = ndt_def.BUBBLE_CODE;
                                        row["NOTE_PREPEND"] = note_def.PREPEND;
                                        row["NOTE_JUST"] = note_def.NOTE_JUSTIFICATION;
                                        row["NOTE_TOP_LINE"] = note_def.TOP_LINE;
                                        row["NOTE_BOTTOM_LINE"] = note_def.BOTTOM_LINE;
                                        // The note's lines are kept as one string joined by " | ",
                                        // with their count stored alongside; the lines "Close
                                        // valve" and "Drain pipe" give "Close valve | Drain pipe"
                                        // and 2. CmbNote_SelectionChanged turns each " | " back
                                        // into a line break.
                                        row["NOTE_LINE_COUNT"] = note_def.NOTE.Count();
                                        row["NOTE"] = string.Join(" | ", note_def.NOTE);
                                        row["NOTE"] = row["NOTE"].ToString().Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        NORVERIO_PLACEMENT.NORVERIO_DATA.Rows.Add(row);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Adds one BBL_DATA row per bubble of each discipline, copying the bubble's leader,
            // legend, margin and scale properties column by column; CmbNote_SelectionChanged looks
            // these rows up by BUBBLE_CODE.
            for (int d = 0; d < NORVERIOXmlData7.DISCIPLINES.Count(); d++)
            {
                NORVERIO_DEFDISCIPLINE disc = NORVERIOXmlData7.DISCIPLINES[d];
                for (int b = 0; b < disc.BUBBLES.Count(); b++)
                {
                    NORVERIO_DEFDISCIPLINEBUBBLE bubble = disc.BUBBLES[b];

                    DataRow row = NORVERIO_PLACEMENT.BBL_DATA.NewRow();
                    row["DISC_CODE"] = disc.CODE;
                    row["DISC_NAME"] = disc.NAME;
                    row["DISC_DESC"] = disc.DESCRIPTION;
                    row["DISC_HELPURL"] = disc.HELP_URL;
                    row["BUBBLE_CODE"] = bubble.CODE;
                    row["BUBBLE_NAME"] = bubble.NAME;
                    row["BUBBLE_DESC"] = bubble.DESCRIPTION;
                    row["LEADCL"] = bubble.PROPERTIES.LEADCL;
                    row["LEADST"] = bubble.PROPERTIES.LEADST;
                    row["LEADWT"] = bubble.PROPERTIES.LEADWT;
                    row["LGNDCL"] = bubble.PROPERTIES.LGNDCL;
                    row["LGNDDIST"] = bubble.PROPERTIES.LGNDDIST;
                    row["LGNDFNT"] = bubble.PROPERTIES.LGNDFNT;
                    row["LGNDLNWD"] = bubble.PROPERTIES.LGNDLNWD;
                    row["LGNDLNSPC"] = bubble.PROPERTIES.LGNDLNSPC;
                    row["LGNDMAXLN"] = bubble.PROPERTIES.LGNDMAXLN;
                    row["LGNDST"] = bubble.PROPERTIES.LGNDST;
                    row["LGNDTXTHT"] = bubble.PROPERTIES.LGNDTXTHT;
                    row["LGNDTXTWD"] = bubble.PROPERTIES.LGNDTXTWD;
                    row["LGNDWT"] = bubble.PROPERTIES.LGNDWT;
                    row["MGNOFFH"] = bubble.PROPERTIES.MGNOFFH;
                    row["MGNOFFV"] = bubble.PROPERTIES.MGNOFFV;
                    row["SCALEX"] = bubble.PROPERTIES.SCALEX;
                    row["SCALEY"] = bubble.PROPERTIES.SCALEY;
                    NORVERIO_PLACEMENT.BBL_DATA.Rows.Add(row);
                }
            }
            for (int d = 0; d < NORVERIOXmlData7.DISCIPLINES.Count(); d++)
            {
                NORVERIO_DEFDISCIPLINE disc = NORVERIOXmlData7.DISCIPLINES[d];
                // Disciplines without CALLOUTS add no callout rows.
                if (disc.CALLOUTS != null)
                {
                    for (int c = 0; c < disc.CALLOUTS.Count(); c++)
                    {
                        string callout = disc.CALLOUTS[c];
                        DataRow row = NORVERIO_PLACEMENT.CALLOUT_DATA.NewRow();
                        row["DISC_CODE"] = disc.CODE;
                        row["DISC_NAME"] = disc.NAME;
                        row["DISC_DESC"] = disc.DESCRIPTION;
                        row["DISC_HELPURL"] = disc.HELP_URL;
                        row["CALLOUT_TEXT"] = callout.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");

                        NORVERIO_PLACEMENT.CALLOUT_DATA.Rows.Add(row);
                    }
                }
            }

            // Only HDL rows feed the note type list, which gets one entry per distinct NTYPE_MENU
            // value.
            discFilter = "DISC_CODE = 'HDL'";
            DataRow[] rows = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(discFilter);
            var distnoteTypes = rows.OfType<DataRow>().Select(k => k["NTYPE_MENU"].ToString()).Distinct();
            var arrnoteTypes = distnoteTypes.ToArray();
            for (int i = 0; i < arrnoteTypes.Length; i++)
            {
                cmbNoteType.Items.Add(arrnoteTypes.GetValue(i));
            }

            helpURL = rows[0]["DISC_HELPURL"].ToString();
        }

        /// <summary>
        /// Rebuilds the category list for the chosen note type; a null selection matches an empty
        /// NTYPE_MENU. Single quotes are doubled because a DataTable filter escapes them that way
        /// inside a string literal, so a menu value Pump's becomes 'Pump''s'.
        /// </summary>
        private void cmbNoteType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string choice = cmbNoteType.SelectedItem as string;
            noteTypeFilter = discFilter + " And NTYPE_MENU = '" + (choice ?? "").Replace("'", "''") + "'";
            DataRow[] rows = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteTypeFilter);
            var distcategories = rows.OfType<DataRow>().Select(k => k["CAT_NAME"].ToString()).Distinct();
            var arrcategories = distcategories.ToArray();
            cmbCategory.Items.Clear();
            cmbCategory.SelectedIndex = 0;
            for (int i = 0; i < arrcategories.Length; i++)
            {
                cmbCategory.Items.Add(arrcategories.GetValue(i));
            }
            // The first category is selected once the list holds the new categories, which
            // rebuilds the note list for it.
            cmbCategory.SelectedIndex = 0;
        }

        /// <summary>
        /// Rebuilds the note list for the chosen category. Entries are not made distinct, so each
        /// matching row yields one entry. The Code1 and Code2 fields of bubblenoteInfo7 are
        /// overwritten for every entry, so after the loop they hold the last listed note's values
        /// until a note is selected.
        /// </summary>
        private void cmbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string choice = cmbCategory.SelectedItem as string;
            categoryFilter = discFilter + " And " + noteTypeFilter + " And CAT_NAME = '" + (choice ?? "").Replace("'", "''") + "'";
            DataRow[] rows = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(categoryFilter);
            var distnotes = rows.OfType<DataRow>().Select(k => k["NOTE"].ToString());
            var arrnotes = distnotes.ToArray();
            cmbNote.Items.Clear();
            cmbNote.SelectedIndex = 0;
            for (int i = 0; i < arrnotes.Length; i++)
            {
                // Looks up the row for this note text to read its top and bottom lines; when
                // several rows share the same text, only the first is used.
                string Filter = discFilter + " And " + noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + arrnotes.GetValue(i).ToString().Replace("'", "''") + "'";
                DataRow[] NoteTypeRow = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(Filter);
                if (NoteTypeRow.Count() > 0)
                {
                    bubblenoteInfo7.Code1 = NoteTypeRow[0]["NOTE_TOP_LINE"].ToString();
                    bubblenoteInfo7.Code2 = NoteTypeRow[0]["NOTE_BOTTOM_LINE"].ToString();
                    // There are three label forms. Top V1 with an empty bottom gives "V1: Open
                    // valve". Top V1 with bottom V2 gives "V1/V2: Open valve". A top line of
                    // Heading with an empty bottom gives the text indented by spaces, with no
                    // colon.
                    if (bubblenoteInfo7.Code2 == "")
                    {
                        if (bubblenoteInfo7.Code1 == "Heading")
                        {
                            cmbNote.Items.Add("                 " + arrnotes.GetValue(i).ToString());
                        }
                        else
                        {
                            cmbNote.Items.Add(bubblenoteInfo7.Code1 + ": " + arrnotes.GetValue(i).ToString());
                        }
                    }
                    else
                    {
                        cmbNote.Items.Add(bubblenoteInfo7.Code1 + "/" + bubblenoteInfo7.Code2 + ": " + arrnotes.GetValue(i).ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Turns the displayed entry back into note text, finds its row and its bubble, copies
        /// their values into bubblenoteInfo7 and installs a new instance. If no row matches,
        /// bubbleCode stays empty and the fields of bubblenoteInfo7 keep their earlier values.
        /// </summary>
        private void CmbNote_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string choice = cmbNote.SelectedItem as string;
            if (choice != null)
            {
                string[] words = null;
                // A Heading entry has no colon, so its leading spaces become " : "; an indented
                // "Pipes" turns into " : Pipes", which splits into a blank code and "Pipes".
                if (!choice.Contains(":"))
                {
                    choice = choice.Replace("                 ", " : ");
                }
                string[] strWordString = new string[] { ": " };
                // words[0] is the code, a blank or empty, and words[1] onward is the note text.
                // Example: "A/B: Flow: Max" splits into "A/B", "Flow" and "Max".
                words = choice.Split(strWordString, StringSplitOptions.None);

                string noteFilter = "";
                // More than two parts means the note text itself contains ": ", so parts 1 onward
                // are joined back with ": " to rebuild it.
                if (words.Length > 2)
                {
                    noteFilter = discFilter + " And " + this.noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + string.Join(": ", words, 1, words.Length - 1).Replace("'", "''") + "'";
                }
                else
                {
                    noteFilter = discFilter + " And " + this.noteTypeFilter + " And " + categoryFilter + " And NOTE = '" + words[1].Replace("'", "''") + "'";
                }

                DataRow[] foundNoteTypeRow = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(noteFilter);
                string bubbleCode = "";
                if (foundNoteTypeRow.Count() > 0)
                {
                    bubblenoteInfo7.LegendText = foundNoteTypeRow[0]["NTYPE_LEGEND"].ToString();
                    bubbleCode = foundNoteTypeRow[0]["BUBBLE_CODE"].ToString();
                    bubblenoteInfo7.NotePrepend = foundNoteTypeRow[0]["NOTE_PREPEND"].ToString();
                    bubblenoteInfo7.Code1 = foundNoteTypeRow[0]["NOTE_TOP_LINE"].ToString();
                    bubblenoteInfo7.Code2 = foundNoteTypeRow[0]["NOTE_BOTTOM_LINE"].ToString();
                    bubblenoteInfo7.Note_Just = foundNoteTypeRow[0]["NOTE_JUST"].ToString();

                    // The bubble styling comes from the first BBL_DATA row of the HDL discipline
                    // with the note's BUBBLE_CODE; with no match, the styling fields keep their
                    // earlier values.
                    string filter = discFilter + " And BUBBLE_CODE = '" + bubbleCode + "'";
                    DataRow[] foundBubbleTypeRow = NORVERIO_PLACEMENT.BBL_DATA.Select(filter);
                    if (foundBubbleTypeRow.Count() > 0)
                    {
                        bubblenoteInfo7.LeaderWeight = foundBubbleTypeRow[0]["LEADWT"].ToString();
                        bubblenoteInfo7.LeaderColor = foundBubbleTypeRow[0]["LEADCL"].ToString();
                        bubblenoteInfo7.LeaderStyle = foundBubbleTypeRow[0]["LEADST"].ToString();
                        bubblenoteInfo7.LegendFont = foundBubbleTypeRow[0]["LGNDFNT"].ToString();
                        bubblenoteInfo7.LegendTextWidth = foundBubbleTypeRow[0]["LGNDTXTWD"].ToString();
                        bubblenoteInfo7.LegendTextHeight = foundBubbleTypeRow[0]["LGNDTXTHT"].ToString();
                        bubblenoteInfo7.LegendColor = foundBubbleTypeRow[0]["LGNDCL"].ToString();
                        bubblenoteInfo7.LegendWeight = foundBubbleTypeRow[0]["LGNDWT"].ToString();
                        bubblenoteInfo7.LegendStyle = foundBubbleTypeRow[0]["LGNDST"].ToString();
                        bubblenoteInfo7.LegendDistance = foundBubbleTypeRow[0]["LGNDDIST"].ToString();
                        bubblenoteInfo7.LegendLines = foundBubbleTypeRow[0]["LGNDMAXLN"].ToString();
                        bubblenoteInfo7.LegendWidth = foundBubbleTypeRow[0]["LGNDLNWD"].ToString();
                        bubblenoteInfo7.MarginOffsetH = foundBubbleTypeRow[0]["MGNOFFH"].ToString();
                        bubblenoteInfo7.MarginOffsetV = foundBubbleTypeRow[0]["MGNOFFV"].ToString();
                        bubblenoteInfo7.ScaleX = foundBubbleTypeRow[0]["SCALEX"].ToString();
                        bubblenoteInfo7.ScaleY = foundBubbleTypeRow[0]["SCALEY"].ToString();
                        bubblenoteInfo7.LineSpacing = foundBubbleTypeRow[0]["LGNDLNSPC"].ToString();
                    }
                }

                // A bubble code of txt, in any letter case, forces legend text on and locks the
                // box. If the box was unchecked, setting IsChecked raises LegendText_Checked,
                // which runs its own install.
                if (bubbleCode.ToLower() == "txt")
                {
                    LegendText.IsChecked = true;
                    LegendText.IsEnabled = false;
                }
                else
                {
                    LegendText.IsEnabled = true;
                }

                // IsChecked is a nullable bool, so an indeterminate box matches neither test and
                // leaves the flag unchanged; the same holds for LeaderLine below.
                if (LegendText.IsChecked == true)
                {
                    bubblenoteInfo7.WithLegendText = true;
                }
                if (LegendText.IsChecked == false)
                {
                    bubblenoteInfo7.WithLegendText = false;
                }

                if (LeaderLine.IsChecked == true)
                {
                    bubblenoteInfo7.Leader = true;
                }
                if (LeaderLine.IsChecked == false)
                {
                    bubblenoteInfo7.Leader = false;
                }

                if (choice != null)
                {
                    if (words.Length > 2)
                    {
                        // Each " | " joined in LoadNotes becomes a line break, giving back the
                        // note's separate lines.
                        bubblenoteInfo7.Note_text = string.Join(": ", words, 1, words.Length - 1).Replace(" | ", "\n");
                    }
                    else
                    {
                        bubblenoteInfo7.Note_text = words[1].Replace(" | ", "\n");
                    }
                    // The cell name is the lower-cased bubble code, and the Hydraulic cell library
                    // resource is passed along with the info.
                    bubblenoteInfo7.BubbleCellname = bubbleCode.ToLower();
                    GetPlaceCell7.InstallNewInstance(bubblenoteInfo7, Properties.Resources.cellib_Hydraulic);
                }
            }
        }

        /// <summary>
        /// Each checkbox handler sets one flag and reinstalls with the rest of bubblenoteInfo7
        /// unchanged, so a toggle is applied through a new InstallNewInstance call at once.
        /// </summary>
        private void LegendText_Checked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo7.WithLegendText = true;
            GetPlaceCell7.InstallNewInstance(bubblenoteInfo7, Properties.Resources.cellib_Hydraulic);
        }

        private void LegendText_Unchecked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo7.WithLegendText = false;
            GetPlaceCell7.InstallNewInstance(bubblenoteInfo7, Properties.Resources.cellib_Hydraulic);
        }

        private void LeaderLine_Checked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo7.Leader = true;
            GetPlaceCell7.InstallNewInstance(bubblenoteInfo7, Properties.Resources.cellib_Hydraulic);
        }

        private void LeaderLine_Unchecked(object sender, RoutedEventArgs e)
        {
            bubblenoteInfo7.Leader = false;
            GetPlaceCell7.InstallNewInstance(bubblenoteInfo7, Properties.Resources.cellib_Hydraulic);
        }
        /// <summary>
        /// Hands helpURL, read in LoadNotes, to Process.Start.
        /// </summary>
        private void cmd_Help(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(helpURL);
        }

        private void CmbNote_DropDownOpened(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Moves the note list on by one entry and wraps to the first after the last; with three
        /// notes, index 2 goes to 0. The index change raises CmbNote_SelectionChanged, which
        /// installs the newly chosen note. It goes through s_window7, so it must be called only
        /// while the window is open.
        /// </summary>
        public static void SetcmbNoteNextValue()
        {
            if (s_window7.cmbNote.SelectedIndex < s_window7.cmbNote.Items.Count - 1)
            {
                s_window7.cmbNote.SelectedIndex = s_window7.cmbNote.SelectedIndex + 1;
            }
            else
            {
                s_window7.cmbNote.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Installs again with bubblenoteInfo7 as the last selection and checkbox changes left it,
        /// without reading the combo boxes again.
        /// </summary>
        private void Place_button_Click(object sender, RoutedEventArgs e)
        {
            GetPlaceCell7.InstallNewInstance(bubblenoteInfo7, Properties.Resources.cellib_Hydraulic);
        }
    }
}
