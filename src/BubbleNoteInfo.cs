/*
 * Holds one user's choices for placing a bubble note as plain data: four on/off flags, a five-slot
 * string array and text settings for the legend, bubble, leader, margin, scale and note. It has no
 * methods and runs no checks, so whatever fills it decides what the values mean.
 */
namespace PlaceBubbleNote
{
    // Class to contain the users selction for bubble notes
    internal class BubbleNoteInfo
    {
        /// <summary>
        /// The four flags start false, and every string property starts null until it is set.
        /// </summary>
        public bool WithLegendText { get; set; }
        public bool Leader { get; set; }
        public bool MarginOffset { get; set; }
        public bool AutoIncrement { get; set; }
        /// <summary>
        /// A public field rather than a property, so callers can replace the whole array. Each
        /// instance gets its own five-element array whose slots start null; valid indexes are 0 to
        /// 4.
        /// </summary>
        public string[] SNum = new string[5];
        public string LegendText { get; set; }
        public string Note_text { get; set; }
        public string Note_Just { get; set; }
        public string LegendFont { get; set; }
        public string LegendTextWidth { get; set; }
        /// <summary>
        /// Sizes, weights, offsets and scales are kept as text, so any number parsing or range
        /// check has to happen where the values are read.
        /// </summary>
        public string LegendTextHeight { get; set; }
        public string LegendColor { get; set; }
        public string LegendWeight { get; set; }
        public string LegendStyle { get; set; }
        public string LegendDistance { get; set; }
        public string LegendLines { get; set; }
        public string LegendWidth { get; set; }
        public string MarginOffsetH { get; set; }
        public string MarginOffsetV { get; set; }
        public string BubbleCellname { get; set; }
        public string BubbleLevel { get; set; }
        public string BubbleFont { get; set; }
        public string BubbleTextWidth { get; set; }
        public string BubbleTextHeight { get; set; }
        public string BubbleColor { get; set; }
        public string BubbleWeight { get; set; }
        public string BubbleStyle { get; set; }
        public string LeaderWeight { get; set; }
        public string LeaderColor { get; set; }
        public string LeaderStyle { get; set; }
        public string TopCallout { get; set; }
        public string BottomCallout { get; set; }
        public string ScaleX { get; set; }
        public string ScaleY { get; set; }
        /// <summary>
        /// The name matches the NOTE_PREPEND column that ReadNoteData in Def_Par_Xml_Processor
        /// fills from a note definition's PREPEND value.
        /// </summary>
        public string NotePrepend { get; set; }//NOTE_PREPEND
        public string Code1 { get; set; }
        public string Code2 { get; set; }
        public string LineSpacing { get; set; }
    }
}
