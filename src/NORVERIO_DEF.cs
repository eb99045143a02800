using System.Xml.Serialization;

namespace PlaceBubbleNote
{
    /// <summary>
    /// A discipline parameter file (NORVERIO_DEF_PAR.xsd), as XmlSerializer reads it. The type
    /// names spell the element path, and each plural element wraps its singular items.
    /// </summary>
    [XmlRoot("NORVERIO_DEF")]
    public class NORVERIO_DEF
    {
        [XmlArrayItem("DISCIPLINE")]
        public NORVERIO_DEFDISCIPLINE[] DISCIPLINES { get; set; }
    }

    public class NORVERIO_DEFDISCIPLINE
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
        public string DESCRIPTION { get; set; }
        public string HELP_URL { get; set; }

        [XmlArrayItem("NOTE_TYPE")]
        public NORVERIO_DEFDISCIPLINENOTE_TYPE[] NOTE_TYPES { get; set; }

        [XmlArrayItem("CATEGORY")]
        public NORVERIO_DEFDISCIPLINECATEGORY[] CATEGORIES { get; set; }

        [XmlArrayItem("BUBBLE")]
        public NORVERIO_DEFDISCIPLINEBUBBLE[] BUBBLES { get; set; }

        /// <summary>
        /// The only optional member: null when the file has no CALLOUTS element.
        /// </summary>
        [XmlArrayItem("CALLOUT")]
        public string[] CALLOUTS { get; set; }
    }

    public class NORVERIO_DEFDISCIPLINENOTE_TYPE
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
        public string DESCRIPTION { get; set; }
        public string MENU { get; set; }
        public string LEGEND { get; set; }
    }

    public class NORVERIO_DEFDISCIPLINECATEGORY
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
        public string DESCRIPTION { get; set; }

        [XmlArrayItem("NOTE_DEF")]
        public NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEF[] NOTE_DEFS { get; set; }
    }

    public class NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEF
    {
        public string PREPEND { get; set; }
        public string NOTE_JUSTIFICATION { get; set; }
        public string TOP_LINE { get; set; }
        public string BOTTOM_LINE { get; set; }

        /// <summary>
        /// One NOTE element for each line of the note text.
        /// </summary>
        [XmlElement("NOTE")]
        public string[] NOTE { get; set; }

        [XmlArrayItem("NOTE_DEF_TYPE")]
        public NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEFNOTE_DEF_TYPE[] NOTE_DEF_TYPES { get; set; }
    }

    public class NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEFNOTE_DEF_TYPE
    {
        public string NOTE_TYPE_CODE { get; set; }
        public string BUBBLE_CODE { get; set; }
    }

    public class NORVERIO_DEFDISCIPLINEBUBBLE
    {
        public string CODE { get; set; }
        public string NAME { get; set; }
        public string DESCRIPTION { get; set; }
        public NORVERIO_DEFDISCIPLINEBUBBLEPROPERTIES PROPERTIES { get; set; }
    }

    /// <summary>
    /// Bubble symbology, kept as text. The readers convert the numbers with Convert.ToDouble,
    /// ToInt16 and ToUInt16; LGNDFNT is a text style name.
    /// </summary>
    public class NORVERIO_DEFDISCIPLINEBUBBLEPROPERTIES
    {
        public string LEADCL { get; set; }
        public string LEADST { get; set; }
        public string LEADWT { get; set; }
        public string LGNDCL { get; set; }
        public string LGNDDIST { get; set; }
        public string LGNDFNT { get; set; }
        public string LGNDLNWD { get; set; }
        public string LGNDLNSPC { get; set; }
        public string LGNDMAXLN { get; set; }
        public string LGNDST { get; set; }
        public string LGNDTXTHT { get; set; }
        public string LGNDTXTWD { get; set; }
        public string LGNDWT { get; set; }
        public string MGNOFFH { get; set; }
        public string MGNOFFV { get; set; }
        public string SCALEX { get; set; }
        public string SCALEY { get; set; }
    }
}
