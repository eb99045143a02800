/*
 * Checks the parameter XML of one named discipline, or of every discipline, and tells the user
 * whether it passed. StartValidation looks up the discipline's XML file name and resets the shared
 * NORVERIO_PLACEMENT tables. A Def_Par_Xml_Processor then reads each file with an XSD check, loads
 * its note data, and validates what it has loaded. A finally block clears the shared tables and
 * removes their columns, so they end up empty whether validation passes, fails or throws.
 */
using Bentley.DgnPlatformNET;
using System;
using System.Collections;
using System.IO;
using System.Windows;

namespace PlaceBubbleNote
{
    class XMLValidation
    {

        /// <summary>
        /// The keys are the accepted discipline names. The default Hashtable comparer matches them
        /// case-sensitively, so "signals" is rejected.
        /// </summary>
        Hashtable htDisciplineXML = new Hashtable { { "SIGNALS", "SIGNALS.XML" }, { "ITS", "ITS.XML" }, { "ILLUMINATION", "ILLUMINATION.XML" }, { "BRIDGE", "BRIDGE.XML" }, { "STRIPING", "STRIPING.XML" }, { "SIGNING", "SIGNING.XML" }, { "FDPLANS", "FDPLANS.XML" }, { "HYDRAULIC", "HYDRAULIC.XML" } };

        Hashtable htDisciplineCL = new Hashtable { { "SIGNALS", "Bubble Cells - Signals.cel" }, { "ITS", "Bubble Cells - ITS.cel" }, { "ILLUMINATION", "Bubble Cells - Illumination.cel" }, { "BRIDGE", "Bubble Cells - Bridge.cel" }, { "STRIPING", "Bubble Cells - Striping.cel" }, { "SIGNING", "Bubble Cells - Signing.cel" }, { "FDPLANS", "Bubble Cells - FD Plans.cel" }, { "HYDRAULIC", "Bubble Cells - Hydraulic.cel" } };

        public void StartValidation(string discName)
        {
            // "ALL" is accepted even though it is not a key; any other name falls through to the
            // "Command Not Available" message.
            if (htDisciplineXML.ContainsKey(discName) || discName == "ALL")
            {
                GlobalSettings.CloseAllBubbleToolWindows();
                
                bool Success = true;
                bool XsdCheck = true;
                bool FolderAccessError = false;

                // Clearing and recreating the columns before any read keeps data from an earlier
                // run out of this one.
                NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();
                NORVERIO_PLACEMENT.BBL_DATA.Clear();
                NORVERIO_PLACEMENT.CALLOUT_DATA.Clear();
                NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Clear();
                NORVERIO_PLACEMENT.Create_NORVERIO_TabColumns();
                NORVERIO_PLACEMENT.Create_BBL_TabColumns();
                NORVERIO_PLACEMENT.Create_CALLOUT_TabColumns();
                NORVERIO_PLACEMENT.Create_DISC_NTYPE_TabColumns();

                try
                {
                    if (discName == "ALL")
                    {
                        // One processor reads every file, so all disciplines' note data builds up
                        // before the single ValidateXML call. Hashtable enumeration does not
                        // follow the order in which the entries were written above.
                        Def_Par_Xml_Processor defParProcessor = new Def_Par_Xml_Processor();
                        foreach (DictionaryEntry entry in htDisciplineXML)
                        {
                            // A file that fails to read fails the whole run, whichever file is
                            // read after it.
                            if (defParProcessor.ReadXMLWithXSDCheck(entry.Value.ToString(), ref XsdCheck))
                            {
                                defParProcessor.ReadNoteData();
                            }
                            else
                            {
                                Success = false;
                            }

                            // A failed XSD check ends the loop at once. Other read failures only
                            // clear Success, and the loop goes on.
                            if (!XsdCheck) { break; }
                        }
                        if (Success)
                        {
                            Success = defParProcessor.ValidateXML("VALIDATE", discName.ToUpper(), ref FolderAccessError);
                        }

                        if (!Success)
                        {
                            // No message is shown here when the XSD check failed or
                            // FolderAccessError was set; only a plain validation failure points to
                            // the report.
                            if (XsdCheck && !FolderAccessError)
                            {
                                MessageBox.Show("Parameter XML FIle is not valid, Check Validation Report - " + GlobalSettings.CfgVarValue_xmlvallog + "NORVERIO_XML_VALIDATION_REPORT.csv");
                            }
                        }
                    }
                    else
                    {
                        Def_Par_Xml_Processor defParProcessor = new Def_Par_Xml_Processor();
                        // This is an assignment, not a comparison: Success takes the read result.
                        // A failed read therefore skips ValidateXML, and neither message appears.
                        if (Success = defParProcessor.ReadXMLWithXSDCheck(htDisciplineXML[discName].ToString(), ref XsdCheck))
                        {
                            defParProcessor.ReadNoteData();

                            if (!defParProcessor.ValidateXML("VALIDATE", discName.ToUpper(), ref FolderAccessError))
                            {
                                Success = false;
                                if (XsdCheck && !FolderAccessError)
                                {
                                    MessageBox.Show("Parameter XML FIle is not valid, Check Validation Report - " + GlobalSettings.CfgVarValue_xmlvallog + "NORVERIO_XML_VALIDATION_REPORT.csv");
                                }
                            }
                        }
                    }
                    // Success is still true only if every read and ValidateXML passed. The report
                    // path is plain concatenation, so CfgVarValue_xmlvallog must end in its own
                    // separator.
                    if (Success)
                    {
                        System.Windows.Forms.MessageBox.Show("Parameter XML File is validated, Check Validation Report - " + GlobalSettings.CfgVarValue_xmlvallog + "NORVERIO_XML_VALIDATION_REPORT.csv");
                        AppAddin.ComApp.CommandState.StartDefaultCommand();
                    }
                }
                finally
                {
                    NORVERIO_PLACEMENT.NORVERIO_DATA.Clear();
                    NORVERIO_PLACEMENT.BBL_DATA.Clear();
                    NORVERIO_PLACEMENT.CALLOUT_DATA.Clear();
                    NORVERIO_PLACEMENT.DISC_NTYPE_DATA.Clear();
                    NORVERIO_PLACEMENT.Remove_NORVERIO_TabColumns();
                    NORVERIO_PLACEMENT.Remove_BBL_TabColumns();
                    NORVERIO_PLACEMENT.Remove_CALLOUT_TabColumns();
                    NORVERIO_PLACEMENT.Remove_DISC_NTYPE_TabColumns();
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Command Not Available");
            }
        }
    }
}
