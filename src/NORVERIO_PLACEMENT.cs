/*
 * Keeps four shared static tables for note, bubble, callout and discipline note-type data, and
 * adds or removes their columns on request. The tables live for the whole process and start with
 * no columns. A caller adds the columns before a run and removes them afterwards, as
 * LegendCache.StartPlacement does in its finally block. This lets the next run add the same names
 * again without DataColumnCollection.Add throwing a DuplicateNameException.
 */
using System.Windows.Forms;
using Bentley.Interop.MicroStationDGN;
using System.Data;

namespace PlaceBubbleNote
{
    public static class NORVERIO_PLACEMENT
    {
        /// <summary>
        /// Note rows; the column names match the fields LegendCache reads from each note record,
        /// such as BUBBLE_CODE, NOTE_JUST and NOTE_LINE_COUNT.
        /// </summary>
        public static DataTable NORVERIO_DATA = new DataTable();
        /// <summary>
        /// Bubble style rows; LegendCache reads LGNDFNT, LGNDTXTHT, LGNDDIST, MGNOFFH and similar
        /// fields by these same names.
        /// </summary>
        public static DataTable BBL_DATA = new DataTable();
        /// <summary>
        /// Callout rows, holding the shared discipline columns plus the callout text.
        /// </summary>
        public static DataTable CALLOUT_DATA = new DataTable();
        /// <summary>
        /// Discipline and note-type rows without category, bubble or note fields.
        /// </summary>
        public static DataTable DISC_NTYPE_DATA = new DataTable();

        /// <summary>
        /// Adds the 19 note columns. Add with only a name makes each a string column, so numeric
        /// fields such as NOTE_LINE_COUNT stay text, and readers convert them as GetPlacementPoint
        /// does with Convert.ToUInt16. Calling this twice without Remove_NORVERIO_TabColumns in
        /// between throws at the first repeated name.
        /// </summary>
        public static void Create_NORVERIO_TabColumns()
        {
            NORVERIO_DATA.Columns.Add("DISC_CODE");
            NORVERIO_DATA.Columns.Add("DISC_NAME");
            NORVERIO_DATA.Columns.Add("DISC_DESC");
            NORVERIO_DATA.Columns.Add("DISC_HELPURL");
            NORVERIO_DATA.Columns.Add("NTYPE_CODE");
            NORVERIO_DATA.Columns.Add("NTYPE_NAME");
            NORVERIO_DATA.Columns.Add("NTYPE_DESC");
            NORVERIO_DATA.Columns.Add("NTYPE_MENU");
            NORVERIO_DATA.Columns.Add("NTYPE_LEGEND");
            NORVERIO_DATA.Columns.Add("CAT_CODE");
            NORVERIO_DATA.Columns.Add("CAT_NAME");
            NORVERIO_DATA.Columns.Add("CAT_DESC");
            NORVERIO_DATA.Columns.Add("BUBBLE_CODE");
            NORVERIO_DATA.Columns.Add("NOTE_PREPEND");
            NORVERIO_DATA.Columns.Add("NOTE_JUST");
            NORVERIO_DATA.Columns.Add("NOTE_TOP_LINE");
            NORVERIO_DATA.Columns.Add("NOTE_BOTTOM_LINE");
            NORVERIO_DATA.Columns.Add("NOTE_LINE_COUNT");
            NORVERIO_DATA.Columns.Add("NOTE");
        }
        public static void Create_BBL_TabColumns()
        {
            BBL_DATA.Columns.Add("DISC_CODE");
            BBL_DATA.Columns.Add("DISC_NAME");
            BBL_DATA.Columns.Add("DISC_DESC");
            BBL_DATA.Columns.Add("DISC_HELPURL");
            BBL_DATA.Columns.Add("BUBBLE_CODE");
            BBL_DATA.Columns.Add("BUBBLE_NAME");
            BBL_DATA.Columns.Add("BUBBLE_DESC");
            BBL_DATA.Columns.Add("LEADWT");
            BBL_DATA.Columns.Add("LEADCL");
            BBL_DATA.Columns.Add("LEADST");
            BBL_DATA.Columns.Add("LGNDFNT");
            BBL_DATA.Columns.Add("LGNDTXTWD");
            BBL_DATA.Columns.Add("LGNDTXTHT");
            BBL_DATA.Columns.Add("LGNDCL");
            BBL_DATA.Columns.Add("LGNDWT");
            BBL_DATA.Columns.Add("LGNDST");
            BBL_DATA.Columns.Add("LGNDDIST");
            BBL_DATA.Columns.Add("LGNDMAXLN");
            BBL_DATA.Columns.Add("LGNDLNWD");
            BBL_DATA.Columns.Add("LGNDLNSPC");
            BBL_DATA.Columns.Add("MGNOFFH");
            BBL_DATA.Columns.Add("MGNOFFV");
            BBL_DATA.Columns.Add("SCALEX");
            BBL_DATA.Columns.Add("SCALEY");
        }

        /// <summary>
        /// Adds the five callout columns; the first four are the same discipline columns that open
        /// every table here.
        /// </summary>
        public static void Create_CALLOUT_TabColumns()
        {
            CALLOUT_DATA.Columns.Add("DISC_CODE");
            CALLOUT_DATA.Columns.Add("DISC_NAME");
            CALLOUT_DATA.Columns.Add("DISC_DESC");
            CALLOUT_DATA.Columns.Add("DISC_HELPURL");
            CALLOUT_DATA.Columns.Add("CALLOUT_TEXT");
        }

        /// <summary>
        /// Adds the nine discipline note-type columns, which are also the first nine columns of the
        /// note table, in the same order.
        /// </summary>
        public static void Create_DISC_NTYPE_TabColumns()
        {
            DISC_NTYPE_DATA.Columns.Add("DISC_CODE");
            DISC_NTYPE_DATA.Columns.Add("DISC_NAME");
            DISC_NTYPE_DATA.Columns.Add("DISC_DESC");
            DISC_NTYPE_DATA.Columns.Add("DISC_HELPURL");
            DISC_NTYPE_DATA.Columns.Add("NTYPE_CODE");
            DISC_NTYPE_DATA.Columns.Add("NTYPE_NAME");
            DISC_NTYPE_DATA.Columns.Add("NTYPE_DESC");
            DISC_NTYPE_DATA.Columns.Add("NTYPE_MENU");
            DISC_NTYPE_DATA.Columns.Add("NTYPE_LEGEND");
        }

        /// <summary>
        /// Each name removed here must match a column added in Create_NORVERIO_TabColumns. A name
        /// that is not present makes Remove throw.
        /// </summary>
        public static void Remove_NORVERIO_TabColumns()
        {
            // Columns are removed by name, so the order here need not follow the order in which
            // they were added.
            NORVERIO_DATA.Columns.Remove("DISC_CODE");
            NORVERIO_DATA.Columns.Remove("DISC_NAME");
            NORVERIO_DATA.Columns.Remove("DISC_DESC");
            NORVERIO_DATA.Columns.Remove("DISC_HELPURL");
            NORVERIO_DATA.Columns.Remove("NTYPE_CODE");
            NORVERIO_DATA.Columns.Remove("NTYPE_NAME");
            NORVERIO_DATA.Columns.Remove("NTYPE_DESC");
            NORVERIO_DATA.Columns.Remove("NTYPE_MENU");
            NORVERIO_DATA.Columns.Remove("NTYPE_LEGEND");
            NORVERIO_DATA.Columns.Remove("CAT_CODE");
            NORVERIO_DATA.Columns.Remove("CAT_NAME");
            NORVERIO_DATA.Columns.Remove("CAT_DESC");
            NORVERIO_DATA.Columns.Remove("BUBBLE_CODE");
            NORVERIO_DATA.Columns.Remove("NOTE_PREPEND");
            NORVERIO_DATA.Columns.Remove("NOTE_JUST");
            NORVERIO_DATA.Columns.Remove("NOTE_TOP_LINE");
            NORVERIO_DATA.Columns.Remove("NOTE_BOTTOM_LINE");
            NORVERIO_DATA.Columns.Remove("NOTE_LINE_COUNT");
            NORVERIO_DATA.Columns.Remove("NOTE");
        }
        /// <summary>
        /// Drops the bubble columns. This throws if Create_BBL_TabColumns did not run first, or if
        /// a name was changed in only one of the two lists.
        /// </summary>
        public static void Remove_BBL_TabColumns()
        {
            BBL_DATA.Columns.Remove("DISC_CODE");
            BBL_DATA.Columns.Remove("DISC_NAME");
            BBL_DATA.Columns.Remove("DISC_DESC");
            BBL_DATA.Columns.Remove("DISC_HELPURL");
            BBL_DATA.Columns.Remove("BUBBLE_CODE");
            BBL_DATA.Columns.Remove("BUBBLE_NAME");
            BBL_DATA.Columns.Remove("BUBBLE_DESC");
            BBL_DATA.Columns.Remove("LEADWT");
            BBL_DATA.Columns.Remove("LEADCL");
            BBL_DATA.Columns.Remove("LEADST");
            BBL_DATA.Columns.Remove("LGNDFNT");
            BBL_DATA.Columns.Remove("LGNDTXTWD");
            BBL_DATA.Columns.Remove("LGNDTXTHT");
            BBL_DATA.Columns.Remove("LGNDCL");
            BBL_DATA.Columns.Remove("LGNDWT");
            BBL_DATA.Columns.Remove("LGNDST");
            BBL_DATA.Columns.Remove("LGNDDIST");
            BBL_DATA.Columns.Remove("LGNDMAXLN");
            BBL_DATA.Columns.Remove("LGNDLNWD");
            BBL_DATA.Columns.Remove("LGNDLNSPC");
            BBL_DATA.Columns.Remove("MGNOFFH");
            BBL_DATA.Columns.Remove("MGNOFFV");
            BBL_DATA.Columns.Remove("SCALEX");
            BBL_DATA.Columns.Remove("SCALEY");
        }

        /// <summary>
        /// Drops the callout columns under the same rule: every name must still be present.
        /// </summary>
        public static void Remove_CALLOUT_TabColumns()
        {
            CALLOUT_DATA.Columns.Remove("DISC_CODE");
            CALLOUT_DATA.Columns.Remove("DISC_NAME");
            CALLOUT_DATA.Columns.Remove("DISC_DESC");
            CALLOUT_DATA.Columns.Remove("DISC_HELPURL");
            CALLOUT_DATA.Columns.Remove("CALLOUT_TEXT");
        }
        /// <summary>
        /// Drops the discipline note-type columns. After this call and the other three removals the
        /// tables have no columns, ready for the next Create calls.
        /// </summary>
        public static void Remove_DISC_NTYPE_TabColumns()
        {
            DISC_NTYPE_DATA.Columns.Remove("DISC_CODE");
            DISC_NTYPE_DATA.Columns.Remove("DISC_NAME");
            DISC_NTYPE_DATA.Columns.Remove("DISC_DESC");
            DISC_NTYPE_DATA.Columns.Remove("DISC_HELPURL");
            DISC_NTYPE_DATA.Columns.Remove("NTYPE_CODE");
            DISC_NTYPE_DATA.Columns.Remove("NTYPE_NAME");
            DISC_NTYPE_DATA.Columns.Remove("NTYPE_DESC");
            DISC_NTYPE_DATA.Columns.Remove("NTYPE_MENU");
            DISC_NTYPE_DATA.Columns.Remove("NTYPE_LEGEND");
        }
    }
}
