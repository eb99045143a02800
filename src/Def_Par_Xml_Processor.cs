/*
 * Loads NORVERIO_DEF definition XML from the configured xml folder with XmlSerializer, either
 * directly or after checking it against a fixed XSD, and flattens the most recently loaded
 * definition into the shared NORVERIO_PLACEMENT tables. Each successful read replaces
 * NORVERIOXmlData and also appends to ODOTDEFLIST. ReadNoteData turns NORVERIOXmlData into rows in
 * DISC_NTYPE_DATA, NORVERIO_DATA, BBL_DATA and CALLOUT_DATA. ValidateXML then writes a timestamped
 * CSV report of duplicate codes, bubble codes missing from MicroStation cell libraries and
 * note-definition codes missing from the tables, and clears ODOTDEFLIST. The lookup methods query
 * those tables, so the expected order is read, ReadNoteData, then validation or lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using System.Data;
using System.Xml.Linq;
using System.Xml.Schema;
using System.IO;

namespace PlaceBubbleNote
{
    public class Def_Par_Xml_Processor
    {
        /// <summary>
        /// The last definition deserialized; ReadNoteData reads only this one, even when
        /// ODOTDEFLIST holds several.
        /// </summary>
        private NORVERIO_DEF NORVERIOXmlData;
        /// <summary>
        /// Reads NORVERIO_DEF.par Xml file
        /// </summary>
        /// <param name="xmlName">XML name </param>
        /// <returns>returns true of file name esits</returns>
        public bool ReadXML(string xmlName)
        {
            // Plain concatenation, so the configured path must already end with a separator for
            // the file name to land inside that folder.
            string fullFileName = GlobalSettings.CfgVarValue_xmlpath.ToString() + xmlName;

            if(System.IO.File.Exists(fullFileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(NORVERIO_DEF));
                using (TextReader reader = new StreamReader(fullFileName))
                {
                    // Deserialize throws on XML that does not fit NORVERIO_DEF; the exception is
                    // not caught here and leaves NORVERIOXmlData and ODOTDEFLIST unchanged.
                    object obj = serializer.Deserialize(reader);
                    NORVERIOXmlData = (NORVERIO_DEF)obj;
                }
                // Kept in the list so the next ValidateXML run checks every definition read since
                // the previous run.
                ODOTDEFLIST.Add(NORVERIOXmlData);
                return true;
            }
            else
            {
                MessageBox.Show("File does not exist - " + fullFileName);
                return false;
            }
            
        }

        /// <summary>
        /// Checks run in a fixed order: the XSD exists, the XML exists, the XML passes the schema,
        /// and only then is it deserialized. Any failure shows a message and returns false.
        /// </summary>
        public bool ReadXMLWithXSDCheck(string xmlName, ref bool validXSDFlag)
        {
            string mydocpath = GlobalSettings.CfgVarValue_xmlpath.ToString();
            // The schema name is fixed and looked up in the same folder as the XML file.
            string xsdName = "NORVERIO_DEF_PAR.xsd";
            string fullFileName = mydocpath + xmlName;
            string fullxsdFileName = mydocpath + xsdName;

            if (System.IO.File.Exists(fullxsdFileName))
            {
                if (System.IO.File.Exists(fullFileName))
                {
                    // The schema is checked before deserializing, so an invalid file never reaches
                    // NORVERIOXmlData or ODOTDEFLIST.
                    if (!ValidateXMLSchema(fullFileName, fullxsdFileName))
                    {
                        MessageBox.Show("Invalid XML - " + fullFileName);
                        return false;
                    }
                    XmlSerializer serializer = new XmlSerializer(typeof(NORVERIO_DEF));
                    using (TextReader reader = new StreamReader(fullFileName))
                    {
                        object obj = serializer.Deserialize(reader);
                        NORVERIOXmlData = (NORVERIO_DEF)obj;
                    }
                    ODOTDEFLIST.Add(NORVERIOXmlData);
                    return true;
                }
                else
                {
                    MessageBox.Show("XML File does not exist - " + fullFileName);
                    return false;
                }
            }
            else
            {
                MessageBox.Show("XSD File does not exist - " + fullxsdFileName);
                // validXSDFlag is cleared only here, so a caller can tell a missing XSD apart from
                // a missing or invalid XML file. Other paths leave it as passed in.
                validXSDFlag = false;
                return false;
            }
        }
        /// <summary>
        /// Maps each discipline key to the cell library file that ValidateXML attaches to check
        /// bubble codes. Discipline names passed to ValidateXML must be one of these keys, matched
        /// with exact case.
        /// </summary>
        private Hashtable htDisciplineCL = new Hashtable{ {"SIGNALS","Bubble Cells - Signals.cel" }, {"ITS","Bubble Cells - ITS.cel" }, {"ILLUMINATION","Bubble Cells - Illumination.cel" }, {"BRIDGE","Bubble Cells - Bridge.cel" }, {"STRIPING","Bubble Cells - Striping.cel" }, { "SIGNING","Bubble Cells - Signing.cel" }, { "FDPLANS","Bubble Cells - FD Plans.cel" }, { "HYDRAULIC","Bubble Cells - Hydraulic.cel" } };
        /// <summary>
        /// Maps the same discipline keys to the DISC_CODE values used to pick BBL_DATA rows; for
        /// example, "SIGNALS" gives the filter DISC_CODE = 'SGL'.
        /// </summary>
        private Hashtable htDisciplineCD = new Hashtable { { "SIGNALS", "SGL" }, { "ITS", "ITS" }, { "ILLUMINATION", "ILM" }, { "BRIDGE", "BRD" }, { "STRIPING", "STR" }, { "SIGNING", "SGN" }, { "FDPLANS", "FDP" }, { "HYDRAULIC", "HDL" } };
        /// <summary>
        /// Every definition loaded since ValidateXML last finished; it is cleared only when a
        /// validation run reaches its end.
        /// </summary>
        private List<NORVERIO_DEF> ODOTDEFLIST = new List<NORVERIO_DEF>();

        /// <summary>
        /// Checks the specified cell name is present in the specified cell library
        /// </summary>
        /// <param name="cellLibName">Cell Library Name</param>
        /// <param name="cellName">Cell Name</param>
        /// <returns>true if cell name is present in the cell library false otherwise</returns>
        private bool CheckCellPresentInLibrary(string cellLibName,string cellName,ref string ErrorEx)
        {
            // Whatever library was attached is detached first, so after a failed attach
            // IsCellLibraryAttached reports false rather than the old library. The checked library
            // stays attached when this method returns.
            bool foundNameFlag = false;
            AppAddin.ComApp.DetachCellLibrary();
            try
            {
                AppAddin.ComApp.AttachCellLibrary(cellLibName,Bentley.Interop.MicroStationDGN.MsdConversionMode.msdConversionModeAlways);
            }
            catch (Exception ex)
            {
                //There is a bug in Microstation which starts throwing exceptions when an invalid cell library is attached wo throw an exception
                MessageBox.Show("Error Attaching Cell Library " + cellLibName + " : \n" + ex.Message,"Error",MessageBoxButton.OK,MessageBoxImage.Error);
                // ErrorEx is set only when attaching fails. ValidateXML uses a non-empty ErrorEx
                // to stop the whole run, while false with an empty ErrorEx just means the cell was
                // not found.
                ErrorEx = ex.Message;
                return false;
            }
            if (AppAddin.ComApp.IsCellLibraryAttached)
            {
                //Get the cell information enumerator from the attached cell library
                Bentley.Interop.MicroStationDGN.CellInformationEnumerator cellInformationEnum = AppAddin.ComApp.GetCellInformationEnumerator(false, false);
                // Linear scan of the library's cells that stops at the first match; the comparison
                // ignores case by upper-casing both names, so "sg1" matches a cell named "SG1".
                while (cellInformationEnum.MoveNext())
                {
                    Bentley.Interop.MicroStationDGN.CellInformation ci = cellInformationEnum.Current;
                    if (cellName.ToUpper() == ci.Name.ToUpper())
                    {
                        foundNameFlag = true;
                        break;
                    }
                }
            }
            else
                foundNameFlag = false;

            return foundNameFlag;
        }

        /// <summary>
        /// Validates NORVERIO_DEF.par Xml file
        /// </summary>
        /// <returns>Returns true if XML is valid false otherwise</returns>
        public bool ValidateXML(string callFunction, string disciplineName,ref bool reportFileLocked)
        {
            // Starts true; any reported problem, a locked report or a missing folder turns it
            // false.
            bool xmlValidFlag = true;

            string xmlValLogPath = GlobalSettings.CfgVarValue_xmlvallog.ToString();

            // The timestamp uses hyphens rather than colons, because colons are not allowed in
            // Windows file names. Each run to the second gets its own file.
            string xmlValidationFilename = "NORVERIO_XML_VALIDATION_REPORT-" + DateTime.Now.ToString("MM-dd-yyyy HH-mm-ss") + ".csv";

            string fullFileName = xmlValLogPath + xmlValidationFilename;
            // The log path is expected to end with a separator, which is cut off before the folder
            // check; for example, "D:\reports\" is checked as "D:\reports".
            if (System.IO.Directory.Exists(xmlValLogPath.Substring(0, xmlValLogPath.Length - 1)))
            {
                //Check the access of the file
                FileInfo fInfo = new FileInfo(fullFileName);
                // IsFileLocked returns false for a file that does not exist, so a new report name
                // passes. File.Delete does nothing when the file is missing, so the writer always
                // starts an empty file.
                if (!IsFileLocked(fInfo))
                {
                    System.IO.File.Delete(fullFileName);
                    using (System.IO.StreamWriter w = new System.IO.StreamWriter(fullFileName, true))
                    {
                        // Every later row fills these five columns and leaves the ones that do not
                        // apply empty.
                        w.WriteLine("DISCIPLINE_CODE,DISCIPLINE_NAME,NOTE_TYPE_CODE,BUBBLE_CODE,ERROR_DESCRIPTION");
                        string[] disciplines;
                        if (disciplineName == "ALL")
                        {
                            // With CREATE_CACHE, SIGNING and FDPLANS are left out, but only of the
                            // cell-library check below. The duplicate and note-definition checks
                            // always cover the whole tables.
                            if (callFunction == "CREATE_CACHE")
                                disciplines = new string[] { "SIGNALS", "ITS", "ILLUMINATION", "BRIDGE", "STRIPING","HYDRAULIC" };
                            else
                                disciplines = new string[] { "SIGNALS", "ITS", "ILLUMINATION", "BRIDGE", "STRIPING","HYDRAULIC","SIGNING","FDPLANS" };
                        }
                        else
                        {
                            disciplines = new string[] { disciplineName };
                        }
                        // Groups all DISC_NTYPE_DATA rows by discipline code, discipline name and
                        // note type code. Any key found in more than one row is reported once; for
                        // example, three rows of SGL, SIGNALS, N1 give a single report line.
                        var dupes = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.AsEnumerable().
                                    GroupBy(i => new { 
                                        DISC_CODE = i.Field<string>("DISC_CODE"),
                                        DISC_NAME = i.Field<string>("DISC_NAME"),
                                        NTYPE_CODE = i.Field<string>("NTYPE_CODE")
                                    }).
                                    Where(g => g.Count() > 1).
                                    Select(g => new {
                                        DISC_CODE = g.Key.DISC_CODE,
                                        DISC_NAME = g.Key.DISC_NAME,
                                        NTYPE_CODE = g.Key.NTYPE_CODE
                                    }).ToList();

                        
                        if (dupes.Count > 0)
                        {
                            foreach (var x in dupes)
                            {
                                w.WriteLine(x.DISC_CODE + "," + x.DISC_NAME + "," + x.NTYPE_CODE + "," + "," + "Duplicate NOTE_TYPE CODE");
                                xmlValidFlag = false;
                            }
                        }

                        // The same duplicate check for BBL_DATA, keyed on discipline code,
                        // discipline name and bubble code.
                        var dupesbbl = NORVERIO_PLACEMENT.BBL_DATA.AsEnumerable().
                                    GroupBy(i => new
                                    {
                                        DISC_CODE = i.Field<string>("DISC_CODE"),
                                        DISC_NAME = i.Field<string>("DISC_NAME"),
                                        BUBBLE_CODE = i.Field<string>("BUBBLE_CODE")
                                    }).
                                    Where(g => g.Count() > 1).
                                    Select(g => new {
                                        DISC_CODE = g.Key.DISC_CODE,
                                        DISC_NAME = g.Key.DISC_NAME,
                                        BUBBLE_CODE = g.Key.BUBBLE_CODE
                                    }).ToList();

                        
                        if (dupesbbl.Count > 0)
                        {
                            foreach (var x in dupesbbl)
                            {
                                w.WriteLine(x.DISC_CODE + "," + x.DISC_NAME + "," + "," + x.BUBBLE_CODE + "," + "Duplicate BUBBLE CODE");
                                xmlValidFlag = false;
                            }
                        }

                        foreach (string discipline_name in disciplines)
                        {
                            string ErrorEx = string.Empty;
                            // Each discipline name must be a key of htDisciplineCD, and only
                            // bubble rows with that code are checked against its library.
                            string whereStr = "DISC_CODE = '" + htDisciplineCD[discipline_name].ToString() + "'";
                            DataRow[] bblRecords = NORVERIO_PLACEMENT.BBL_DATA.Select(whereStr);
                            if (bblRecords.Count() > 0)
                            {
                                foreach (DataRow x in bblRecords)
                                {
                                    string attachedLibraryName = htDisciplineCL[discipline_name].ToString();
                                    // Called once per bubble row, so the library is detached and
                                    // attached again for every bubble checked.
                                    if (!CheckCellPresentInLibrary(attachedLibraryName, x["BUBBLE_CODE"].ToString(), ref ErrorEx))
                                    {
                                        if (ErrorEx != string.Empty)
                                        {
                                            // An attach failure ends validation at once. The
                                            // report keeps only the lines written so far,
                                            // ODOTDEFLIST is not cleared and reportFileLocked is
                                            // left unchanged.
                                            return false;
                                        }
                                        else
                                        {
                                            w.WriteLine(x["DISC_CODE"].ToString() + "," + x["DISC_NAME"].ToString() +  "," + "," + x["BUBBLE_CODE"].ToString() + "," + "BUBBLE CODE Not Present In Cell Library - " + attachedLibraryName);
                                            xmlValidFlag = false;
                                        }
                                    }
                                }
                            }
                        }
                        // Each loaded definition is checked against whatever rows the shared
                        // tables hold at this point. The seen-lists span all disciplines of one
                        // definition, so a code checked under one discipline is skipped under a
                        // later one.
                        foreach (NORVERIO_DEF def in ODOTDEFLIST)
                        {
                            List<string> notecodelist = new List<string>();
                            List<string> BubbleCodelist = new List<string>();
                            for (int i = 0; i < def.DISCIPLINES.Count(); i++)
                            {
                                NORVERIO_DEFDISCIPLINE disc = def.DISCIPLINES[i];
                                for (int j = 0; j < disc.CATEGORIES.Count(); j++)
                                {
                                    NORVERIO_DEFDISCIPLINECATEGORY cat = disc.CATEGORIES[j];
                                    for (int k = 0; k < cat.NOTE_DEFS.Count(); k++)
                                    {

                                        NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEF notedef = cat.NOTE_DEFS[k];
                                        for (int l = 0; l < notedef.NOTE_DEF_TYPES.Count(); l++)
                                        {
                                            NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEFNOTE_DEF_TYPE notedeftype = notedef.NOTE_DEF_TYPES[l];
                                            if (!notecodelist.Contains(notedeftype.NOTE_TYPE_CODE))
                                            {
                                                // Values are escaped for the DataTable filter, so a
                                                // quote in a name such as A'B becomes A''B inside
                                                // the literal.
                                                string whereStr = "DISC_NAME = '" + EscapeFilterValue(disc.NAME) + "' And NTYPE_CODE = '" + EscapeFilterValue(notedeftype.NOTE_TYPE_CODE) + "'";
                                                DataRow[] discntyperows = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Select(whereStr);
                                                if (discntyperows.Count() == 0)
                                                {
                                                    w.WriteLine(disc.CODE + "," + disc.NAME + "," + notedeftype.NOTE_TYPE_CODE + "," + ",NOTETYPE CODE in NOTE Definition Not Present In NOTETYPE Table");
                                                    xmlValidFlag = false;
                                                }
                                                notecodelist.Add(notedeftype.NOTE_TYPE_CODE);
                                            }

                                            if (!BubbleCodelist.Contains(notedeftype.BUBBLE_CODE))
                                            {
                                                string whereStr = "DISC_NAME = '" + EscapeFilterValue(disc.NAME) + "' And BUBBLE_CODE = '" + EscapeFilterValue(notedeftype.BUBBLE_CODE) + "'";
                                                DataRow[] discbblrows = NORVERIO_PLACEMENT.BBL_DATA.Select(whereStr);
                                                if (discbblrows.Count() == 0)
                                                {
                                                    w.WriteLine(disc.CODE + "," + disc.NAME + "," + "," + notedeftype.BUBBLE_CODE +  "," + "BUBBLE CODE in NOTE Definition Not Present In BUBBLE Table");
                                                    xmlValidFlag = false;
                                                }
                                                BubbleCodelist.Add(notedeftype.BUBBLE_CODE);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        // Reached only when the run was not stopped by an attach failure; later
                        // runs then check only definitions read after this.
                        ODOTDEFLIST.Clear();
                    }
                }
                else
                {
                    // The report is not written at all in this case, and reportFileLocked tells
                    // the caller why validation failed.
                    xmlValidFlag = false;
                    reportFileLocked = true;
                    MessageBox.Show("Validation report NORVERIO_XML_VALIDATION_REPORT.csv is opened in another application, Please close and proceed");
                }
            }
            else
            {
                // No report is written when the log folder is missing.
                MessageBox.Show("Directory does not exist - " + xmlValLogPath);
                xmlValidFlag = false;
            }
            return xmlValidFlag;
        }

        /// <summary>
        /// Returns true when the loaded document raises no schema errors. XmlReader or
        /// XDocument.Load throws on XML that is not well-formed, and that exception is not caught
        /// here.
        /// </summary>
        private bool ValidateXMLSchema(string xmlFullName, string xsdFullName)
        {
            bool retFlag = true;
            XmlSchemaSet schema = new XmlSchemaSet();
            //Empty string used as the schema has no namespace associated with it
            schema.Add("", xsdFullName);
            XDocument doc;
            using (XmlReader xmlReader = XmlReader.Create(xmlFullName))
                doc = XDocument.Load(xmlReader);
            // The lambda captures the local retFlag so the handler can clear it. Because a handler
            // is given, Validate reports each problem through it instead of throwing, so every
            // schema error shows its own message box.
            ValidationEventHandler eventHandler = (sender, e) => NORVERIOValidationEvent(sender, e, ref retFlag);
            doc.Validate(schema, eventHandler);
            return retFlag;         
        }

        private void NORVERIOValidationEvent(object sender, ValidationEventArgs e,ref bool retFlag)
        {
            // Only errors show a message and fail the check; warnings pass.
            if (e.Severity == XmlSeverityType.Error)
            {
                // Each schema error opens a separate message box, one per problem found.
                MessageBox.Show("Schema Validation Error: " + e.Message);
                retFlag = false;
            }
        }
        /// <summary>
        /// Requires a prior successful ReadXML or ReadXMLWithXSDCheck, because NORVERIOXmlData is
        /// used without a null check. Rows are appended, so calling this twice duplicates every
        /// table row.
        /// </summary>
        public void ReadNoteData()
        {
            // Adds one DISC_NTYPE_DATA row for each note type of each discipline, with the
            // discipline's fields repeated on every row.
            foreach (NORVERIO_DEFDISCIPLINE disc in NORVERIOXmlData.DISCIPLINES)
            {
                foreach (NORVERIO_DEFDISCIPLINENOTE_TYPE note_type in disc.NOTE_TYPES)
                {
                    DataRow discntyperow = NORVERIO_PLACEMENT.DISC_NTYPE_DATA.NewRow();
                    discntyperow["DISC_CODE"] = disc.CODE;
                    discntyperow["DISC_NAME"] = disc.NAME;
                    discntyperow["DISC_DESC"] = disc.DESCRIPTION;
                    discntyperow["DISC_HELPURL"] = disc.HELP_URL;
                    discntyperow["NTYPE_CODE"] = note_type.CODE;
                    discntyperow["NTYPE_NAME"] = note_type.NAME;
                    discntyperow["NTYPE_DESC"] = note_type.DESCRIPTION;
                    discntyperow["NTYPE_MENU"] = note_type.MENU;
                    discntyperow["NTYPE_LEGEND"] = note_type.LEGEND;
                    NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows.Add(discntyperow);
                }
            }
            // Builds one NORVERIO_DATA row for every pairing of a discipline and note type row with
            // a note definition type using that note type code. A code used by three definition
            // types gives three rows.
            foreach (DataRow discntype in NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Rows)
            {
                // Looks up the discipline by code in the current definition only. Rows left in the
                // table from earlier loads are matched against this definition too.
                for (int i = 0; i < NORVERIOXmlData.DISCIPLINES.Count(); i++)
                {
                    if (NORVERIOXmlData.DISCIPLINES[i].CODE == discntype["DISC_CODE"].ToString())
                    {
                        NORVERIO_DEFDISCIPLINE disc = NORVERIOXmlData.DISCIPLINES[i];
                        for (int j = 0; j < disc.CATEGORIES.Count(); j++)
                        {
                            NORVERIO_DEFDISCIPLINECATEGORY cat = disc.CATEGORIES[j];
                            for (int k = 0; k < cat.NOTE_DEFS.Count(); k++)
                            {

                                NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEF notedef = cat.NOTE_DEFS[k];
                                for (int l = 0; l < notedef.NOTE_DEF_TYPES.Count(); l++)
                                {
                                    NORVERIO_DEFDISCIPLINECATEGORYNOTE_DEFNOTE_DEF_TYPE notedeftype = notedef.NOTE_DEF_TYPES[l];
                                    // Within the matched discipline, every category and note
                                    // definition is searched, so one note type can produce rows
                                    // under several categories.
                                    if (notedeftype.NOTE_TYPE_CODE == discntype["NTYPE_CODE"].ToString())
                                    {
                                        DataRow discntyperow = NORVERIO_PLACEMENT.NORVERIO_DATA.NewRow();
                                        discntyperow["DISC_CODE"] = discntype["DISC_CODE"].ToString();
                                        discntyperow["DISC_NAME"] = discntype["DISC_NAME"].ToString();
                                        discntyperow["DISC_DESC"] = discntype["DISC_DESC"].ToString();
                                        discntyperow["DISC_HELPURL"] = discntype["DISC_HELPURL"].ToString();
                                        discntyperow["NTYPE_CODE"] = discntype["NTYPE_CODE"].ToString();
                                        discntyperow["NTYPE_NAME"] = discntype["NTYPE_NAME"].ToString();
                                        discntyperow["NTYPE_DESC"] = discntype["NTYPE_DESC"].ToString();
                                        discntyperow["NTYPE_MENU"] = discntype["NTYPE_MENU"].ToString();
                                        discntyperow["NTYPE_LEGEND"] = discntype["NTYPE_LEGEND"].ToString();
                                        // Turns leftover entity text back into characters.
                                        // "&amp;" is replaced first, so "&amp;lt;" ends as "<".
                                        discntyperow["CAT_CODE"] = cat.CODE.Replace("&amp;","&").Replace("&lt;","<").Replace("&gt;",">").Replace("&quot;", "\"").Replace("&apos;","'");
                                        discntyperow["CAT_NAME"] = cat.NAME.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        discntyperow["CAT_DESC"] = cat.DESCRIPTION.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        discntyperow["BUBBLE_CODE"] = notedeftype.BUBBLE_CODE;
                                        discntyperow["NOTE_PREPEND"] = notedef.PREPEND;
                                        discntyperow["NOTE_JUST"] = notedef.NOTE_JUSTIFICATION;
                                        discntyperow["NOTE_TOP_LINE"] = notedef.TOP_LINE;
                                        discntyperow["NOTE_BOTTOM_LINE"] = notedef.BOTTOM_LINE;
                                        // NOTE_LINE_COUNT is the number of NOTE elements; for
                                        // example, NOTE ["A","B"] gives a count of 2 and the text
                                        // "A\nB".
                                        discntyperow["NOTE_LINE_COUNT"] = notedef.NOTE.Count();
                                        discntyperow["NOTE"] = string.Join("\n",notedef.NOTE);
                                        // Entity text is decoded after joining, in the same order
                                        // as the category fields.
                                        discntyperow["NOTE"] = discntyperow["NOTE"].ToString().Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                                        NORVERIO_PLACEMENT.NORVERIO_DATA.Rows.Add(discntyperow);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            
            // One BBL_DATA row per bubble of each discipline. The property values are copied as
            // they are, without the entity decoding used for notes and categories.
            for (int i = 0; i < NORVERIOXmlData.DISCIPLINES.Count(); i++ )
            {
                NORVERIO_DEFDISCIPLINE disc = NORVERIOXmlData.DISCIPLINES[i];
                for (int j=0;j<disc.BUBBLES.Count();j++)
                {
                    NORVERIO_DEFDISCIPLINEBUBBLE bbl = disc.BUBBLES[j];
                    DataRow discbblrow = NORVERIO_PLACEMENT.BBL_DATA.NewRow();
                    discbblrow["DISC_CODE"] = disc.CODE;
                    discbblrow["DISC_NAME"] = disc.NAME;
                    discbblrow["DISC_DESC"] = disc.DESCRIPTION;
                    discbblrow["DISC_HELPURL"] = disc.HELP_URL;
                    discbblrow["BUBBLE_CODE"] = bbl.CODE;
                    discbblrow["BUBBLE_NAME"] = bbl.NAME;
                    discbblrow["BUBBLE_DESC"] = bbl.DESCRIPTION;
                    discbblrow["LEADCL"] = bbl.PROPERTIES.LEADCL;
                    discbblrow["LEADST"] = bbl.PROPERTIES.LEADST;
                    discbblrow["LEADWT"] = bbl.PROPERTIES.LEADWT;
                    discbblrow["LGNDCL"] = bbl.PROPERTIES.LGNDCL;
                    discbblrow["LGNDDIST"] = bbl.PROPERTIES.LGNDDIST;
                    discbblrow["LGNDFNT"] = bbl.PROPERTIES.LGNDFNT;
                    discbblrow["LGNDLNWD"] = bbl.PROPERTIES.LGNDLNWD;
                    discbblrow["LGNDLNSPC"] = bbl.PROPERTIES.LGNDLNSPC;
                    discbblrow["LGNDMAXLN"] = bbl.PROPERTIES.LGNDMAXLN;
                    discbblrow["LGNDST"] = bbl.PROPERTIES.LGNDST;
                    discbblrow["LGNDTXTHT"] = bbl.PROPERTIES.LGNDTXTHT;
                    discbblrow["LGNDTXTWD"] = bbl.PROPERTIES.LGNDTXTWD;
                    discbblrow["LGNDWT"] = bbl.PROPERTIES.LGNDWT;
                    discbblrow["MGNOFFH"] = bbl.PROPERTIES.MGNOFFH;
                    discbblrow["MGNOFFV"] = bbl.PROPERTIES.MGNOFFV;
                    discbblrow["SCALEX"] = bbl.PROPERTIES.SCALEX;
                    discbblrow["SCALEY"] = bbl.PROPERTIES.SCALEY;
                    NORVERIO_PLACEMENT.BBL_DATA.Rows.Add(discbblrow);
                }
            }
            for (int i = 0; i < NORVERIOXmlData.DISCIPLINES.Count(); i++)
            {
                NORVERIO_DEFDISCIPLINE disc = NORVERIOXmlData.DISCIPLINES[i];
                // A discipline without callouts adds no CALLOUT_DATA rows.
                if(disc.CALLOUTS != null)
                {
                    for (int j = 0; j < disc.CALLOUTS.Count(); j++)
                    {
                        string callout = disc.CALLOUTS[j];
                        DataRow discbblrow = NORVERIO_PLACEMENT.CALLOUT_DATA.NewRow();
                        discbblrow["DISC_CODE"] = disc.CODE;
                        discbblrow["DISC_NAME"] = disc.NAME;
                        discbblrow["DISC_DESC"] = disc.DESCRIPTION;
                        discbblrow["DISC_HELPURL"] = disc.HELP_URL;
                        discbblrow["CALLOUT_TEXT"] = callout.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'");
                        NORVERIO_PLACEMENT.CALLOUT_DATA.Rows.Add(discbblrow);
                    }
                }
                
            }
        }

        /// <summary>
        /// Distinct discipline names in first-seen order from NORVERIO_DATA. A discipline appears
        /// only if at least one note definition type matched one of its note types in ReadNoteData.
        /// </summary>
        public string[] GetDistinctDiscipline()
        {
            return NORVERIO_PLACEMENT.NORVERIO_DATA.Select().OfType<DataRow>().Select(k => k["DISC_NAME"].ToString()).Distinct().ToArray();
        }

        /// <summary>
        /// Returns every NORVERIO_DATA row for the discipline, or an empty array when there are
        /// none.
        /// </summary>
        public DataRow[] GetNoteRecords(string disciplineName)
        {
            string whereStr = "DISC_NAME = '" + EscapeFilterValue(disciplineName) + "'";
            DataRow[] filterRows = NORVERIO_PLACEMENT.NORVERIO_DATA.Select(whereStr);
            return filterRows;
        }

        /// <summary>
        /// When duplicate bubble codes exist, which ValidateXML reports, the first matching row in
        /// filter order is returned; null means no match.
        /// </summary>
        public DataRow GetBubbleRecord(string disciplineName,string bubbleCode)
        {
            string whereStr = "DISC_NAME = '" + EscapeFilterValue(disciplineName) + "' And BUBBLE_CODE = '" + EscapeFilterValue(bubbleCode) + "'";
            DataRow[] filterRows = NORVERIO_PLACEMENT.BBL_DATA.Select(whereStr);
            if (filterRows.Count() > 0)
                return filterRows[0];
            else
                return null;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted DataTable filter literal; a
        /// null value is returned unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Tries to open the file with FileShare.None. An IOException, such as the file being open
        /// in another program, counts as locked, and a missing file counts as not locked.
        /// Exceptions other than IOException are not caught here. The method is virtual, so a
        /// subclass can replace the check.
        /// </summary>
        protected virtual bool IsFileLocked(FileInfo file)
        {
            if (file.Exists)
            {
                FileStream stream = null;

                try
                {
                    stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
                }
                catch (IOException)
                {
                    //the file is unavailable because it is:
                    //still being written to
                    //or being processed by another thread
                    //or does not exist (has already been processed)
                    return true;
                }
                finally
                {
                    // The stream is closed in every case, so the check itself never leaves the
                    // file held open.
                    if (stream != null)
                        stream.Close();
                }
            }
            return false;
        }
    }
}
