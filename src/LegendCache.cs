/*
 * Builds a legend in the active MicroStation model from XML note and bubble records, for one
 * discipline or for all but two. StartPlacement prepares the shared NORVERIO_PLACEMENT tables,
 * loops over disciplines and their notes, and calls PlaceCellWithLegend for each note. It tears
 * the tables down in a finally block. Placement follows a moving cursor, originPoint, which
 * GetPlacementPoint shifts down for each note and right for each new discipline. The downward step
 * depends on the line count of the previous note, kept in lastNoteNumLines, and startFlag keeps
 * the very first heading at the start point.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Linq;
using System.Collections;

using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace PlaceBubbleNote
{
    public class LegendCache
    {
        private String noteWithLegend = string.Empty;
        /// <summary>
        /// Line count of the note placed before, stored as text. GetPlacementPoint parses it to
        /// size the next downward step, and placing a heading resets it to "1" so the first note
        /// under a heading gets the base step.
        /// </summary>
        private string lastNoteNumLines = "1";
        
        /// <summary>
        /// Discipline names StartPlacement accepts, each mapped to the XML file read for it; a name
        /// not found here, other than "ALL", is refused.
        /// </summary>
        Hashtable htDisciplineXML = new Hashtable()
        {
            {"SIGNALS", "SIGNALS.XML"},
            {"ITS", "ITS.XML"},
            {"ILLUMINATION", "ILLUMINATION.XML"},
            {"BRIDGE", "BRIDGE.XML"},
            {"STRIPING", "STRIPING.XML"},
            {"SIGNING", "SIGNING.XML"},
            {"FDPLANS", "FDPLANS.XML"},
            {"HYDRAULIC", "HYDRAULIC.XML"}
        };
        
        /// <summary>
        /// Cell library for each discipline, looked up with the upper-cased discipline name of the
        /// notes. Hashtable returns null for a missing key, so every discipline the XML yields
        /// needs an entry here.
        /// </summary>
        Hashtable htDisciplineCL = new Hashtable()
        {
            {"SIGNALS", "Bubble Cells - Signals.cel"},
            {"ITS", "Bubble Cells - ITS.cel"},
            {"ILLUMINATION", "Bubble Cells - Illumination.cel"},
            {"BRIDGE", "Bubble Cells - Bridge.cel"},
            {"STRIPING", "Bubble Cells - Striping.cel"},
            {"SIGNING", "Bubble Cells - Signing.cel"},
            {"FDPLANS", "Bubble Cells - FD Plans.cel"},
            {"HYDRAULIC", "Bubble Cells - Hydraulic.cel"}
        };

        /// <summary>
        /// Units of resolution per master unit of the model that is active when this object is
        /// constructed; CheckForExistingElements divides the model range by it.
        /// </summary>
        private double UORPERMASTER = Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster;
        /// <summary>
        /// Starting X of the first heading, replaced by CheckForExistingElements when the model
        /// already holds graphics.
        /// </summary>
        private double START_XCOORD = 1839.496;
        /// <summary>
        /// Starting Y, which is also the Y each new discipline column returns to.
        /// </summary>
        private double START_YCOORD = 1323.822;
        /// <summary>
        /// Set by StartPlacement so that the first GetPlacementPoint call leaves originPoint at the
        /// start point and only clears the flag.
        /// </summary>
        private bool startFlag = false;
        /// <summary>
        /// Graphic group read at the start of each PlaceCellWithLegend call and given to that
        /// note's cell and legend text, so both share one group.
        /// </summary>
        private int GGNumber;

        /// <summary>
        /// Running placement cursor; StartPlacement sets it to the start point and
        /// GetPlacementPoint moves it.
        /// </summary>
        private Bentley.GeometryNET.DPoint3d originPoint;

        /// <summary>
        /// Accepts a key of htDisciplineXML or "ALL" and otherwise only reports that the command is
        /// not available. For ALL it reads each XML file except SIGNING and FDPLANS into one
        /// processor before placing anything; for a single name it reads just that file. Within
        /// each discipline the first note also places the heading.
        /// </summary>
        public void StartPlacement(string discName)
        {
            AppAddin.ComApp.ShowTempMessage(MsdStatusBarArea.msdStatusBarAreaLeft, "", null);
            startFlag = true;
            List<String> placedNotes = new List<String>();

            if (htDisciplineXML.ContainsKey(discName) || discName == "ALL")
            {
                GlobalSettings.CloseAllBubbleToolWindows();

                // CheckForExistingElements returns true on every path, so placement always
                // proceeds; its effect is moving START_XCOORD past existing graphics before the
                // cursor is set from it below.
                Boolean blExistingElements = CheckForExistingElements();

                Boolean discXMLPass = true;

                if (blExistingElements)
                {
                    AppAddin.ComApp.ShowTempMessage(MsdStatusBarArea.msdStatusBarAreaLeft, "Cache Creation in Progress", null);

                    // Resetting the cursor here, after CheckForExistingElements, makes the first
                    // heading land at the possibly moved start point.
                    originPoint.X = START_XCOORD;
                    originPoint.Y = START_YCOORD;
                    originPoint.Z = 0.0;


                    // The shared tables are emptied and given their columns before any XML is
                    // read. The finally block undoes both, so each run starts from tables without
                    // columns and the Create calls never meet a duplicate name.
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
                            Def_Par_Xml_Processor defParProcessor = new Def_Par_Xml_Processor();

                            foreach (DictionaryEntry entry in htDisciplineXML)
                            {
                                // SIGNING and FDPLANS are left out of ALL, though each can still
                                // be placed by name.
                                if (entry.Key.ToString() == "SIGNING" || entry.Key.ToString() == "FDPLANS")
                                    continue;

                                // A file that fails to read fails the whole run, whichever file is
                                // read after it, and nothing is placed.
                                if (defParProcessor.ReadXML(entry.Value.ToString()))
                                {
                                    defParProcessor.ReadNoteData();
                                }
                                else
                                {
                                    discXMLPass = false;
                                }
                            }

                            if (discXMLPass)
                            {
                                // Disciplines come from all files read into the one processor, and
                                // each is placed as its own column with its own heading.
                                foreach (String dName in defParProcessor.GetDistinctDiscipline())
                                {
                                    // Passed by ref so PlaceCellWithLegend can clear it after
                                    // placing the heading; only the first note of each discipline
                                    // gets one.
                                    Boolean firstDiscCell = true;
                                    placedNotes.Clear();

                                    foreach (DataRow noteRow in defParProcessor.GetNoteRecords(dName))
                                    {
                                        String bubbleCode = noteRow["BUBBLE_CODE"].ToString();

                                        DataRow bubbleRow = defParProcessor.GetBubbleRecord(dName, bubbleCode);

                                        // &= on bools evaluates the right side every time, so
                                        // later notes are still placed after one fails; a failure
                                        // only withholds the success message.
                                        discXMLPass &= PlaceCellWithLegend(noteRow, bubbleRow, htDisciplineCL[dName.ToUpper()].ToString(), ref firstDiscCell);

                                        // Read after the note is placed, so GetPlacementPoint sees
                                        // this note's line count when it places the next one.
                                        lastNoteNumLines = noteRow["NOTE_LINE_COUNT"].ToString();
                                    }
                                }
                            }
                        }
                        else
                        {
                            Def_Par_Xml_Processor defParProcessor = new Def_Par_Xml_Processor();

                            // This is an assignment, not a comparison: discXMLPass takes the
                            // result of reading the single file.
                            if (discXMLPass = defParProcessor.ReadXML(htDisciplineXML[discName].ToString()))
                            {
                                defParProcessor.ReadNoteData();

                                foreach (String dName in defParProcessor.GetDistinctDiscipline())
                                {
                                    Boolean firstDiscCell = true;
                                    placedNotes.Clear();

                                    foreach (DataRow noteRow in defParProcessor.GetNoteRecords(dName))
                                    {
                                        String bubbleCode = noteRow["BUBBLE_CODE"].ToString();

                                        DataRow bubbleRow = defParProcessor.GetBubbleRecord(dName, bubbleCode);

                                        discXMLPass &= PlaceCellWithLegend(noteRow, bubbleRow, htDisciplineCL[dName.ToUpper()].ToString(), ref firstDiscCell);

                                        lastNoteNumLines = noteRow["NOTE_LINE_COUNT"].ToString();
                                    }
                                }
                            }
                        }

                        // Shown whether or not every note was placed; only the message box, the
                        // view fit and the return to the default command depend on success.
                        AppAddin.ComApp.ShowTempMessage(MsdStatusBarArea.msdStatusBarAreaLeft, "Cache Creation Completed", null);

                        if (discXMLPass)
                        {
                            MessageBox.Show("Cache Created Successfully");
                            Session.Instance.Keyin("FIT VIEW EXTENDED");
                            AppAddin.ComApp.CommandState.StartDefaultCommand();
                        }
                    }
                    finally
                    {
                        // Runs even when reading or placing throws, so the static tables keep no
                        // rows or columns into the next run; any exception still propagates after
                        // this block.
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
            }
            else
            {
                MessageBox.Show("Command Not Available");
            }
        }

        /// <summary>
        /// Places one note: first the discipline heading when firstDiscCell is set, then the bubble
        /// cell unless BUBBLE_CODE is "TXT", then legend text unless it is "HDG". Returns false
        /// when the cell library cannot be attached or is not attached afterwards, or when the cell
        /// cannot be created. A heading already added before such a failure stays in the model.
        /// </summary>
        public Boolean PlaceCellWithLegend(DataRow noteRecord, DataRow bubbleRecord, String cellLibName, ref Boolean firstDiscCell)
        {
            try
            {
                // The library is attached again for every note, so in an ALL run each discipline's
                // notes use that discipline's library.
                AppAddin.ComApp.AttachCellLibrary(cellLibName, (MsdConversionMode)0);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Attaching Cell Library " + cellLibName + " : \n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (AppAddin.ComApp.IsCellLibraryAttached)
            {
                GGNumber = AppAddin.ComApp.CurrentGraphicGroup;

                if (firstDiscCell)
                {
                    AppAddin.ComApp.ActiveSettings.AnnotationScaleEnabled = true;

                    double discCellRotationAngle = 0.0;
                    // An angle of 0 gives an unrotated heading, independent of the active angle
                    // used for the notes.
                    Matrix3d rotation = AppAddin.ComApp.Matrix3dFromAxisAndRotationAngle(2, discCellRotationAngle);

                    // The style named in LGNDFNT is first copied in from the DgnLibs, so the Find
                    // on the next line can locate it in the active file.
                    GetTextStylesInDgnLibs(bubbleRecord["LGNDFNT"].ToString());

                    AppAddin.ComApp.ActiveSettings.TextStyle = AppAddin.ComApp.ActiveDesignFile.TextStyles.Find((bubbleRecord["LGNDFNT"].ToString()), null);
                    AppAddin.ComApp.ActiveSettings.TextStyle.Justification = MsdTextJustification.msdTextJustificationLeftCenter;
                    // The heading has a fixed text size; only its line spacing comes from the
                    // bubble record.
                    AppAddin.ComApp.ActiveSettings.TextStyle.Height = 0.0417;
                    AppAddin.ComApp.ActiveSettings.TextStyle.Width = 0.0417;
                    AppAddin.ComApp.ActiveSettings.TextStyle.NodeLineSpacing = Convert.ToDouble(bubbleRecord["LGNDLNSPC"].ToString());

                    // On the first call of a run this only clears startFlag; for later disciplines
                    // it moves the cursor one column right and back to the top.
                    GetPlacementPoint(noteRecord, firstDiscCell);

                    Bentley.Interop.MicroStationDGN.Point3d createPoint;

                    createPoint.X = originPoint.X;
                    createPoint.Y = originPoint.Y;
                    createPoint.Z = originPoint.Z;

                    String discName = noteRecord["DISC_NAME"].ToString();
                    
                    Bentley.Interop.MicroStationDGN.TextElement myTxtElm = AppAddin.ComApp.CreateTextElement1(null, discName, ref createPoint, ref rotation);
                    AppAddin.ComApp.ActiveModelReference.AddElement(myTxtElm);

                    // Written back through ref to the caller's loop, so the next note of this
                    // discipline skips the heading. Resetting lastNoteNumLines makes the first
                    // note step down by the one-line amount.
                    firstDiscCell = false;
                    lastNoteNumLines = "1";
                }

                string bubbleCode = noteRecord["BUBBLE_CODE"].ToString();
                

                Point3d scale;

                scale.X = 1;
                scale.Y = 1;
                scale.Z = 1;

                Bentley.GeometryNET.DPoint3d scale1 = new Bentley.GeometryNET.DPoint3d(1, 1, 1);

                // Scaling by 1 leaves (1,1,1), so cells are placed at unit scale.
                scale1.ScaleInPlace(1);

                scale.X = scale1.X;
                scale.Y = scale1.Y;
                scale.Z = scale1.Z;

                // Cells and legend text use the active angle, unlike the heading.
                Double cellRotationAngle = AppAddin.ComApp.ActiveSettings.Angle;

                Matrix3d rotation1 = AppAddin.ComApp.Matrix3dFromAxisAndRotationAngle(2, cellRotationAngle);

                // firstDiscCell is false by this point in every case, so this call always steps
                // the cursor down from the previous note or heading.
                GetPlacementPoint(noteRecord, firstDiscCell);

                Bentley.Interop.MicroStationDGN.Point3d createPoint1;
                createPoint1.X = originPoint.X;
                createPoint1.Y = originPoint.Y;
                createPoint1.Z = originPoint.Z;

                // Use the annotation scale factor for the offsets
                double AnnotationScaleFactor = Session.Instance.GetActiveDgnModelRef().GetModelInfo().AnnotationScaleFactor;

                // Offsets scale with the annotation factor. For example, MGNOFFH 0.5 with a factor
                // of 20 places the bubble 10 units right of the cursor.
                createPoint1.X += (Convert.ToDouble(bubbleRecord["MGNOFFH"].ToString())*AnnotationScaleFactor);
                createPoint1.Y += (Convert.ToDouble(bubbleRecord["MGNOFFV"].ToString())*AnnotationScaleFactor);

                // For Bubble Notes Only
                if (bubbleCode != "TXT")
                {
                    CellElement bblCell;

                    try
                    {
                        // The cell is taken by name from the attached library; if creation throws,
                        // the note fails and nothing more is placed for it.
                        bblCell = AppAddin.ComApp.CreateCellElement2(bubbleCode, ref createPoint1, ref scale, true, ref rotation1);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error Creating Cell " + bubbleCode + " in Cell Library " + cellLibName + " : \n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }

                    // The placeholder texts are filled in before the cell is added, so the model
                    // receives the cell with its note text.
                    bblCell = EditCellText(noteRecord, bubbleRecord, bblCell);
                    bblCell.GraphicGroup = GGNumber;
                    AppAddin.ComApp.ActiveModelReference.AddElement(bblCell);
                    bblCell.Redraw(MsdDrawingMode.msdDrawingModeNormal);

                    PropertyHandler ph = AppAddin.ComApp.CreatePropertyHandler(bblCell);
                    ph.SelectByAccessString("IsAnnotation");
                    object arg = true;
                    ph.SetValue(ref arg);
                    ph.SelectByAccessString("AnnotationPurpose");
                    // The cell is already in the model, so the flag is stored by rewriting it.
                    bblCell.Rewrite();
                }

                // Only place the Bubble Legend if the Bubble Code is not HDG
                if (bubbleCode != "HDG")
                {
                    AppAddin.ComApp.ActiveSettings.AnnotationScaleEnabled = true;

                    // NOTE_JUST "LT" anchors the text at its top left, and any other value centres
                    // it vertically on the point.
                    if (noteRecord["NOTE_JUST"].ToString() == "LT")
                        AppAddin.ComApp.ActiveSettings.TextStyle.Justification = MsdTextJustification.msdTextJustificationLeftTop;
                    else
                        AppAddin.ComApp.ActiveSettings.TextStyle.Justification = MsdTextJustification.msdTextJustificationLeftCenter;

                    AppAddin.ComApp.ActiveSettings.TextStyle.Height = Convert.ToDouble(bubbleRecord["LGNDTXTHT"].ToString());
                    AppAddin.ComApp.ActiveSettings.TextStyle.Width = Convert.ToDouble(bubbleRecord["LGNDTXTWD"].ToString());
                    AppAddin.ComApp.ActiveSettings.TextStyle.NodeLineSpacing = Convert.ToDouble(bubbleRecord["LGNDLNSPC"].ToString());

                    Bentley.Interop.MicroStationDGN.Point3d includeTXTPoint = createPoint1;
                    // Legend text sits LGNDDIST times the scale factor to the right of the bubble
                    // point, on the same Y.
                    includeTXTPoint.X += (Convert.ToDouble(bubbleRecord["LGNDDIST"].ToString())* AnnotationScaleFactor);




                    // With NOTE_PREPEND "Y" the note type legend goes in front: legend "A" and
                    // note "POLE" give "A POLE".
                    if (noteRecord["NOTE_PREPEND"].ToString() == "Y")
                    {

                        noteWithLegend = noteRecord["NTYPE_LEGEND"].ToString() + " " + noteRecord["NOTE"].ToString();
                    }
                    else
                    {
                        noteWithLegend = noteRecord["NOTE"].ToString();
                    }

                    Bentley.Interop.MicroStationDGN.TextElement myInlineTxtElm = AppAddin.ComApp.CreateTextElement1(null, noteWithLegend, ref includeTXTPoint, ref rotation1);

                    // LGNDCL must parse as a 16-bit integer, or Convert.ToInt16 throws.
                    myInlineTxtElm.Color = Convert.ToInt16(bubbleRecord["LGNDCL"].ToString());
                    // This is the same group as the note's bubble cell, read at the start of this
                    // call.
                    myInlineTxtElm.GraphicGroup = GGNumber;

                    AppAddin.ComApp.ActiveModelReference.AddElement(myInlineTxtElm);

                    //Refresh the graphics that were just placed in the session
                    myInlineTxtElm.Redraw(MsdDrawingMode.msdDrawingModeNormal);

                    //Update the Element Graphic Group Nr so that they can be deleted individually per session, if needed
                    AppAddin.ComApp.UpdateGraphicGroupNumber();
                }

            }

            else
            {
                AppAddin.ComApp.ShowError("Cell Library not found");
                return false;
            }

            return true;
        }

        // Adds text to note and bubbles
        public CellElement EditCellText(DataRow noteRecord, DataRow bubbleRecord, CellElement HexCell)
        {
            // Edits the cell's components in place and returns the same cell. Text nodes are kept
            // only for HDG bubbles, compared case-insensitively here; their first line becomes
            // NOTE in colour LGNDCL, and in other bubbles they are deleted. Text elements reading
            // exactly "@1" or "@2" become the top and bottom note lines, and the bottom line is
            // cut at the first "^", so "12^B" gives "12".
            while (HexCell.MoveToNextElement(true))
            {
                Bentley.Interop.MicroStationDGN.Element nextElement = HexCell.CopyCurrentElement();
                if(nextElement.IsTextNodeElement())
                {
                    if(noteRecord["BUBBLE_CODE"].ToString().ToLower() == "hdg")
                    {
                        TextNodeElement myTxtElm = HexCell.CopyCurrentElement().AsTextNodeElement();
                        myTxtElm.set_TextLine(1, noteRecord["NOTE"].ToString());
                        myTxtElm.Color = Convert.ToInt16(bubbleRecord["LGNDCL"].ToString());
                        HexCell.ReplaceCurrentElement(myTxtElm);
                    }
                    else
                    {
                        HexCell.DeleteCurrentElement();
                    }
                }

                if (nextElement.IsTextElement())
                {
                    TextElement myTxtElm = nextElement.AsTextElement();

                    if (myTxtElm.Text == "@1")
                    {
                        myTxtElm.Text = noteRecord["NOTE_TOP_LINE"].ToString();
                    }
                    else if (myTxtElm.Text == "@2")
                    {
                        if(!noteRecord["NOTE_BOTTOM_LINE"].ToString().Contains("^"))
                        {
                            myTxtElm.Text = noteRecord["NOTE_BOTTOM_LINE"].ToString();
                        }
                        else
                        {                            
                            string[] split = noteRecord["NOTE_BOTTOM_LINE"].ToString().Split('^');
                            myTxtElm.Text = split[0];
                        }
                    }
                    // Every text element is written back, whether it changed or not.
                    HexCell.ReplaceCurrentElement(myTxtElm);
                }
            }
            return HexCell;
        }

        /// <summary>
        /// Moves originPoint for the next item. While startFlag is set it only clears the flag. For
        /// a new discipline it moves right by 1.5 times the scale factor and back to START_YCOORD.
        /// Otherwise it moves down by 0.2 times the factor, plus 0.017 times the factor for each
        /// line of the previous note beyond the first: with factor 1 and three lines the step is
        /// 0.2 + 0.034 = 0.234.
        /// </summary>
        public void GetPlacementPoint(DataRow noteRecord, Boolean firstDiscCell)
        {
            double AnnotationScaleFactor = Session.Instance.GetActiveDgnModelRef().GetModelInfo().AnnotationScaleFactor;

            if (!startFlag)
            {
                if (firstDiscCell)
                {
                    originPoint.X = originPoint.X + 1.5 * AnnotationScaleFactor;
                    originPoint.Y = START_YCOORD;
                }
                else
                {
                    double newLocation;

                    // lastNoteNumLines must parse as an unsigned 16-bit number, or
                    // Convert.ToUInt16 throws; zero and one both give the base step.
                    if (Convert.ToUInt16(lastNoteNumLines) <= 1)
                    {
                        newLocation = 0.2 * AnnotationScaleFactor;
                    }

                    else
                    {
                        newLocation = 0.2 * AnnotationScaleFactor;

                        newLocation = newLocation + 0.017 * AnnotationScaleFactor * (Convert.ToUInt16(lastNoteNumLines) - 1);
                    }

                    originPoint.Y = originPoint.Y - newLocation;

                    return;
                }
            }
            else startFlag = false;
        }

        /// <summary>
        /// If the model holds any graphics, this moves START_XCOORD a quarter of the scale factor
        /// right of their range, dividing by UORPERMASTER to match the other coordinates. For
        /// example, high X 500000 with 1000 per master unit and factor 40 gives 500 + 10 = 510. It
        /// returns true in either case.
        /// </summary>
        public Boolean CheckForExistingElements()
        {
            if (Session.Instance.GetActiveDgnModel().GetGraphicElements().Count() > 0)
            {
                Bentley.GeometryNET.DRange3d modelRange;

                Session.Instance.GetActiveDgnModel().GetRange(out modelRange);

                double AnnotationScaleFactor = Session.Instance.GetActiveDgnModelRef().GetModelInfo().AnnotationScaleFactor;

                START_XCOORD = (modelRange.High.X / UORPERMASTER) + (.25 * AnnotationScaleFactor);
            }

            return true;
        }

        /// <summary>
        /// Copies each text style named exactly legendTextstyle from every DgnLib into the active
        /// file, so it can be found there by name; a name found in no library copies nothing.
        /// </summary>
        private static void GetTextStylesInDgnLibs(string legendTextstyle)
        {
            foreach (DgnFile dgnFile in new DgnLibIterator(DgnLibSelector.DgnFileLibraryType))
            {
                foreach (DgnTextStyle textStyle in dgnFile.GetTextStyles())
                {
                    if (textStyle.Name == legendTextstyle)
                    {
                        textStyle.Add(Session.Instance.GetActiveDgnFile());
                    }
                }
            }
        }        
    }
}
