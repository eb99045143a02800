using System;
using System.Data;

namespace PlaceBubbleNote.Tests
{
    /// <summary>
    /// Gives each test the shared placement tables with their columns, as a key-in run makes them,
    /// and tears them down after it.
    /// </summary>
    public abstract class PlacementTables : IDisposable
    {
        protected PlacementTables()
        {
            NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
            NORVERIO_PLACEMENT.Create_BBL_TabColumns();
        }

        public void Dispose()
        {
            NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();
            NORVERIO_PLACEMENT.BBL_DATA.Clear();
            NORVERIO_PLACEMENT.Remove_NORVERIO_TabColumns();
            NORVERIO_PLACEMENT.Remove_BBL_TabColumns();
        }

        /// <summary>A note row with the values ReadNoteData copies from a note definition.</summary>
        protected static DataRow AddNote(string discName, string bubbleCode, string note, string topLine = "1", string bottomLine = "")
        {
            DataRow row = NORVERIO_PLACEMENT.NORVERIO_DATA.NewRow();
            row["DISC_NAME"] = discName;
            row["BUBBLE_CODE"] = bubbleCode;
            row["NOTE"] = note;
            row["NOTE_TOP_LINE"] = topLine;
            row["NOTE_BOTTOM_LINE"] = bottomLine;
            NORVERIO_PLACEMENT.NORVERIO_DATA.Rows.Add(row);
            return row;
        }

        /// <summary>A bubble row with the values ReadNoteData copies from a bubble.</summary>
        protected static DataRow AddBubble(string discName, string bubbleCode, string legendColor = "0")
        {
            DataRow row = NORVERIO_PLACEMENT.BBL_DATA.NewRow();
            row["DISC_NAME"] = discName;
            row["BUBBLE_CODE"] = bubbleCode;
            row["LGNDCL"] = legendColor;
            NORVERIO_PLACEMENT.BBL_DATA.Rows.Add(row);
            return row;
        }
    }
}
