/*
 * Runs an interactive placement tool that drops one bubble note cell, chosen by
 * BubbleNoteinfo.BubbleCellname among the RwcirA, RwcirB and RwcirP resource names. For RwcirB the
 * first data point places the cell at once. For the other two, the first point must locate a line
 * or line string, whose direction sets the cell rotation, and a second point places the cell;
 * RwcirA first draws a leader line, or after Shift a two-segment line string that needs a third
 * point. The current step lives in the shared GlobalSettings.toolstatus, and running note numbers
 * live in BlockIncrement and ParcelIncrement. After each placement a fresh Rwcir carrying the same
 * note info and cell library is installed, so placing repeats until reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using MicroStationDGN = Bentley.Interop.MicroStationDGN;

namespace PlaceBubbleNote
{
    /// <summary>
    /// Each instance handles one note from first click to placement and then hands over to a new
    /// instance. Its fields are therefore per-note, while the step, counters and graphic group are
    /// held in shared static classes.
    /// </summary>
    internal class Rwcir : DgnElementSetTool
    {
        #region Global declarations

        /// <summary>
        /// points[0] is the first click: the pick on the line, or the RwcirB cell origin. points[1]
        /// is the second click, where the cell and the end of a straight leader go.
        /// </summary>
        DPoint3d[] points = new DPoint3d[2];
        /// <summary>
        /// Route for the line-string leader, in the order start, bend, end. The first click seeds
        /// the start. Dynamics briefly append the cursor to draw a preview and then remove it, so
        /// between frames the list holds only confirmed points.
        /// </summary>
        private List<DPoint3d> jRoutePoints = new List<DPoint3d>();

        /// <summary>
        /// True only after a line has been picked for RwcirA. Dynamics then draw a leader; when it
        /// is false they preview the cell instead.
        /// </summary>
        bool isLine;
        /// <summary>
        /// Set when Shift goes down with RwcirA. It switches placement from a straight line to a
        /// bent line string and defers the cell to a third click.
        /// </summary>
        bool isLineString;
        /// <summary>
        /// Cursor position from the latest one-point line-string frame. The second click uses it as
        /// the bend point instead of the event point.
        /// </summary>
        public DPoint3d secondPt { get; private set; }
        public DPoint3d thirdPt { get; private set; }

        /// <summary>
        /// Line string built by the latest dynamics frame. Placeline adds it to the model and then
        /// replaces it with lstrEle, so it must have been drawn at least once before a line-string
        /// click.
        /// </summary>
        private LineStringElement routeLine;
        /// <summary>
        /// Persistent line string of the leader. The reset handler deletes it if the tool is
        /// abandoned at the third step.
        /// </summary>
        private LineStringElement lstrEle;
        /// <summary>
        /// Head element of the located path. Placecell reads its type to choose between
        /// selectedLine and segmentFrmLinestrng; it stays null for RwcirB, which never locates.
        /// </summary>
        private Element element;
        private LineElement selectedLine;
        /// <summary>
        /// Segment of a picked line string that supplies the cell rotation. It starts null in every
        /// new instance.
        /// </summary>
        private LineElement segmentFrmLinestrng;
        /// <summary>
        /// Cell library name passed to AttachCellLibrary before every placement and preview.
        /// </summary>
        String cellib = String.Empty;
        /// <summary>
        /// Note data such as the cell name and Code1/Code2 texts. It is handed on to each follow-up
        /// instance.
        /// </summary>
        BubbleNoteInfo BubbleNoteinfo = new BubbleNoteInfo();
        private LineStringElement selectedLineString;
        #endregion
        protected override void OnPostInstall()
        {
            // Closed in OnCleanup, so everything one instance places is undone as a single step.
            Session.Instance.StartUndoGroup();


            AccuSnap.SnapEnabled = true;

            //Making AccuDraw active
            AccuDraw.Active = true;

            // Aligns the AccuDraw compass with the active ACS rotation of the current viewport,
            // using its X and Z columns.
            DMatrix3d rotMatrix;
            ACSManager.GetActive(Session.GetActiveViewport()).GetRotation(out rotMatrix);
            AccuDraw.SetRotationFromXZVectors(rotMatrix.ColumnX, rotMatrix.ColumnZ);

            AppAddin.ComApp.ShowCommand(Properties.Resources.cmd_name);

            // RwcirB needs no line, so its cell preview starts following the cursor at once. The
            // other cells snap to the nearest point so the first click lands on the line to be
            // located.
            if (BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirB_Cellname)
            {
                isLine = false;
                this.BeginDynamics();
            }
            else
            {
                Settings.SnapMode = SnapMode.Nearest;
            }

            // Shared step state read by the data, reset and prompt handlers. It always starts at
            // the first point.
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_1;

            //Active AccuDraw CompassMode (Rectangular, Polar, or Temporary)
            AccuDraw.ActiveCompassMode = AccuDraw.CompassMode.Rectangular;

            SetupAndPromptForNextAction();

        }
        /// <summary>
        /// Advances through the steps kept in GlobalSettings.toolstatus. point_1 places an RwcirB
        /// cell or locates a line, point_2 places the leader and cell, and bmd_define_3 finishes
        /// the bent leader. Each branch that places a cell installs a new instance.
        /// </summary>
        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            switch (GlobalSettings.toolstatus)
            {

                case GlobalSettings.Toolstatus.point_1:

                    //Place line and hexagon cell at first data point
                    points[0] = ev.Point;
                    // Seeds the route start only once. LineEleFound is 0 until a line is accepted,
                    // and the list is cleared after a failed pick, so the next click reseeds it.
                    if (BlockIncrement.LineEleFound == 0 && jRoutePoints.Count == 0)
                    {
                        jRoutePoints.Add(points[0]);
                    }
                    // Moves the AccuDraw origin to the click, so distances to the next point are
                    // measured from it.
                    AccuDraw.Origin = points[0];
                    GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_2;
                    if (BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirB_Cellname)
                    {
                        // The cell shows the current Code1. The block number is raised only
                        // afterwards for the next note; with Code1 "7" this cell reads 7 and the
                        // next instance gets Code1 "8".
                        Placecell(points[0]);

                        var noteinfo = BubbleNoteinfo;
                        var cellibName = cellib;
                        BlockIncrement.BlockNum += 1;
                        noteinfo.Code1 = BlockIncrement.BlockNum.ToString();
                        RwcirB rwcirB = new RwcirB();
                        rwcirB.ChangeTextboxText();
                        // The follow-up instance takes over as the active tool and continues with
                        // the next block number.
                        Rwcir rwcir = new Rwcir { BubbleNoteinfo = noteinfo , cellib = cellibName };
                        rwcir.InstallTool();
                    
                        
                        
                    }
                    else
                    {
                        // Locates the element under the click; when nothing is found, hitpath is
                        // null and the else branch below reports it.
                        HitPath hitpath = DoLocate(ev, true, 1);
                        if (hitpath != null)
                        {
                            element = hitpath.GetHeadElement();
                            if (element.ElementType == MSElementType.Line || element.ElementType == MSElementType.LineString)
                            {
                                // Marks that a line is in use, so the seed check above does not
                                // add a second start point.
                                BlockIncrement.LineEleFound = 1;
                                if (element.ElementType == MSElementType.Line)
                                {
                                    selectedLine = element as LineElement;
                                }
                                else if (element.ElementType == MSElementType.LineString)
                                {
                                    selectedLineString = element as LineStringElement;
                                    // A line string is split into its segments, and the segment
                                    // whose range holds the picked point is kept for cell
                                    // rotation. When several ranges hold the point, the last one
                                    // wins. When none does, the first segment is kept.
                                    var primitive = selectedLineString.GetCurveVector().GetPrimitive(0);
                                    var ptList = new List<DPoint3d>();
                                   
                                    primitive.TryGetLineString(ptList);
                                    for (int i = 0; i < ptList.Count - 1; i++)
                                    {
                                        var segment = new DSegment3d(ptList[i], ptList[i + 1]);
                                        // The loop keeps overwriting selectedLine, which ends as
                                        // the last segment. Placecell reads segmentFrmLinestrng
                                        // for line strings, so this does not affect the rotation.
                                        selectedLine = new LineElement(GlobalSettings.GetActiveDgnModel(), null, segment);
                                        var range = new DRange3d();
                                        selectedLine.GetCurveVector().GetPrimitive(0).GetRange(out range);
                                        if (range.Contains(points[0]) || segmentFrmLinestrng == null)
                                        {
                                            segmentFrmLinestrng = selectedLine;
                                           
                                        }
                                    }

                                }
                                SetupAndPromptForNextAction();
                                // RwcirA previews a leader from the picked point, while RwcirP
                                // previews the rotated cell itself.
                                if (BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirA_Cellname)
                                {
                                    isLine = true;
                                    this.BeginDynamics();
                                }
                                else
                                {
                                    isLine = false;
                                    this.BeginDynamics();
                                }
                            }
                            else
                            {
                                // A non-line pick drops the step back to the first point and
                                // clears the seeded route, so the next click starts over.
                                MessageBox.Show("Please Select Line Element");
                                GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_1;
                                jRoutePoints.Clear();
                                BlockIncrement.LineEleFound = 0;
                            }

                        }
                        else
                        {
                            MessageBox.Show("Please Select Line Element");
                            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_1;
                            jRoutePoints.Clear();
                            BlockIncrement.LineEleFound = 0;
                        }
                    }
                    return true;

                case GlobalSettings.Toolstatus.point_2:

                    // The second click is the leader end and, for straight placement, the cell
                    // origin.
                    points[1] = ev.Point;
                    AccuDraw.Origin = points[1];
                    GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_2;
                    if (BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirA_Cellname)
                    {
                        // Trace with a route of [start]: secondPt is appended, giving two points.
                        // Placeline stores a two-point line string and removes the bend, leaving
                        // one point. The step moves to bmd_define_3, and secondPt is appended
                        // again, so the list is [start, bend] for the third click.
                        if (isLineString && jRoutePoints.Count < 2)
                        {
                            jRoutePoints.Add(secondPt);
                            Placeline();
                            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_define_3;
                            SetupAndPromptForNextAction();
                            jRoutePoints.Add(secondPt);

                        }
                        // A straight leader is stored here from points[0] to points[1]; in
                        // line-string mode it was already handled above.
                        if (!isLineString)
                        {
                            Placeline();
                        }
                    }
                    // In line-string mode the cell waits for the third click, so nothing more is
                    // placed here.
                    if (!isLineString)
                    {
                        if (BubbleNoteinfo.BubbleCellname != Properties.Resources.RwcirB_Cellname)
                        {
                            // Covers RwcirA and RwcirP; RwcirB places its cell on the first click.
                            Placecell(points[1]);
                            AppAddin.ComApp.ShowTempMessage(MicroStationDGN.MsdStatusBarArea.msdStatusBarAreaLeft, " Note Cell Placed ");
                            string cellibName = cellib;
                            var noteinfo = BubbleNoteinfo;
                            // Parcel numbers rise after placement, as block numbers do. With Code1
                            // "3" this cell reads 3 and the next instance gets "4".
                            if (noteinfo.BubbleCellname == Properties.Resources.RwcirP_Cellname)
                            {
                                ParcelIncrement.ParcelNum += 1;
                                noteinfo.Code1 = ParcelIncrement.ParcelNum.ToString();
                                RwcirP rwcirP = new RwcirP();
                                rwcirP.ChangeTextboxText();

                            }
                            Rwcir rwcir = new Rwcir { cellib = cellibName, BubbleNoteinfo = noteinfo };
                            rwcir.InstallTool();
                        }
                    }
                    return true;
                case GlobalSettings.Toolstatus.bmd_define_3:

                    // Third click: the route becomes [start, bend, end], and the count of three
                    // selects the line-string rebuild branch in Placeline.
                    jRoutePoints.Add(ev.Point);
                    BeginDynamics();
                    Placeline();
                    // The cell goes at the route end, index 2, the point just added.
                    Placecell(jRoutePoints[2]);

                    string cellibname = cellib;
                    var noteinfo2 = BubbleNoteinfo;
                    // Unlike the second-click branch, no counter is raised here, since RwcirA uses
                    // no numbering.
                    Rwcir rwcir2 = new Rwcir { cellib = cellibname, BubbleNoteinfo = noteinfo2 };
                    rwcir2.InstallTool();
                    return true;



                default:
                    return false;
            }

        }
        /// <summary>
        /// Every reset ends the tool and returns both counters to 0, so a later InstallNewInstance
        /// reseeds them from Code1.
        /// </summary>
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            switch (GlobalSettings.toolstatus)
            {
                case GlobalSettings.Toolstatus.point_1:

                    ExitTool();
                    BlockIncrement.BlockNum = 0;
                    ParcelIncrement.ParcelNum = 0;
                    break;
                case GlobalSettings.Toolstatus.point_2:

                    ExitTool();
                    BlockIncrement.BlockNum = 0;
                    ParcelIncrement.ParcelNum = 0;
                    GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_1;
                    break;
                case GlobalSettings.Toolstatus.bmd_define_3:

                    // Removes the two-point line string stored on the second click, so an
                    // unfinished bent leader does not stay in the model.
                    lstrEle.DeleteFromModel();
                    ExitTool();
                    BlockIncrement.BlockNum = 0;
                    ParcelIncrement.ParcelNum = 0;
                    GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_1;
                    break;

            }
            return true;

        }
        /// <summary>
        /// Builds temporary preview graphics for each cursor move. What it draws depends on isLine,
        /// isLineString and how many route points are confirmed.
        /// </summary>
        protected override void OnDynamicFrame(DgnButtonEvent ev)
        {
            RedrawElems redrawElems = new RedrawElems();
            redrawElems.SetDynamicsViewsFromActiveViewSet(ev.Viewport);
            redrawElems.DrawMode = DgnDrawMode.TempDraw;
            redrawElems.DrawPurpose = DrawPurpose.Dynamics;

            redrawElems.SearchDgnAttachments = true;

            if (isLine)
            {
                if (isLineString)
                {
                    // Only the start is confirmed. The cursor is appended, the start-to-cursor
                    // line string is drawn, the cursor is kept as secondPt, and then it is removed
                    // again.
                    if (jRoutePoints.Count == 1)
                    {

                        jRoutePoints.Add(ev.Point);
                        routeLine = new LineStringElement(GlobalSettings.GetActiveDgnModel(), null, jRoutePoints.ToArray());
                        ElementPropertiesSetter properties = new ElementPropertiesSetter();
                        properties.SetColor(5);
                        properties.Apply(routeLine);
                        redrawElems.DoRedraw(routeLine);
                        secondPt = jRoutePoints[1];
                        jRoutePoints.RemoveAt(1);
                    }
                    else if (jRoutePoints.Count == 2)
                    {
                        // Start and bend are confirmed, so only the second segment, from the bend
                        // to the cursor, is previewed.
                        var localPoints = new List<DPoint3d>();
                        localPoints.Add(jRoutePoints[1]);
                        localPoints.Add(ev.Point);
                        routeLine = new LineStringElement(GlobalSettings.GetActiveDgnModel(), null, localPoints.ToArray());
                        ElementPropertiesSetter properties = new ElementPropertiesSetter();
                        properties.SetColor(5);
                        properties.Apply(routeLine);
                        redrawElems.DoRedraw(routeLine);
                    }
                }
                else
                {
                    // The local routeLine hides the field, so a straight-line preview never
                    // becomes the element that Placeline adds to the model.
                    var pt1 = points[0];
                    var pt2 = ev.Point;
                    DSegment3d segment = new DSegment3d(pt1, pt2);
                    LineElement routeLine = new LineElement(GlobalSettings.GetActiveDgnModel(), null, segment);
                    ElementPropertiesSetter properties = new ElementPropertiesSetter();
                    properties.SetColor(5);
                    properties.Apply(routeLine);
                    // Perpendicular snap and an X lock are applied on every frame to guide the
                    // leader end relative to the picked line.
                    Settings.SnapMode = SnapMode.Perpendicular;
                    AccuDraw.SetContext(AccuDrawFlags.Lock_X);
                    redrawElems.DoRedraw(routeLine);
                }

            }
            else
            {             
                // RwcirA and RwcirP previews get the same perpendicular snap and X lock as the
                // leader; an RwcirB preview moves freely.
                if (BubbleNoteinfo.BubbleCellname != Properties.Resources.RwcirB_Cellname)
                {
                    Settings.SnapMode = SnapMode.Perpendicular;
                    AccuDraw.SetContext(AccuDrawFlags.Lock_X);
                }
                PlacecellDynamics(ev.Point);
            }


        }
        /// <summary>
        /// Shift switches RwcirA to line-string mode and polar AccuDraw. Dynamics are stopped first
        /// so the next frame redraws in the new mode; other keys and cells pass straight to the
        /// base handler.
        /// </summary>
        protected override bool OnModifierKeyTransition(bool wentDown, int key)
        {
            if (key == (int)System.Windows.Forms.Keys.ShiftKey)
            {
                if (wentDown)
                {
                    EndDynamics();
                    if (BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirA_Cellname)
                    {
                        AccuDraw.SetContext(AccuDrawFlags.SetModePolar);
                        isLineString = true;
                        // Dynamics draw the leader from the picked line, so they wait for the pick.
                        if (isLine)
                            BeginDynamics();

                    }
                }

            }
            return base.OnModifierKeyTransition(wentDown, key);
        }
        /// <summary>
        /// After leaving the tool, the default command is started, so MicroStation returns to its
        /// default command.
        /// </summary>
        protected override void ExitTool()
        {
            base.ExitTool();
            AppAddin.ComApp.CommandState.StartDefaultCommand();

        }
        /// <summary>
        /// Stores the leader. In straight mode it is a two-point line; in line-string mode it
        /// depends on the route count. Two points store the first segment, and three points rebuild
        /// the full bent line. Each finished leader is put into a graphic group that the RwcirA
        /// cell then joins.
        /// </summary>
        public void Placeline()
        {
            if (!isLineString)
            {
                DSegment3d segment = new DSegment3d(points[0], points[1]);
                LineElement routeLine = new LineElement(GlobalSettings.GetActiveDgnModel(), null, segment);
                ElementPropertiesSetter properties = new ElementPropertiesSetter();
                properties.SetColor(5);
                properties.Apply(routeLine);
                routeLine.AddToModel();
                // The current graphic group is saved in TempGG1 before the number is updated.
                // Placecell gives the RwcirA cell this same TempGG1, which ties line and cell
                // together.
                BlockIncrement.TempGG1 = AppAddin.ComApp.CurrentGraphicGroup;
                AppAddin.ComApp.UpdateGraphicGroupNumber();
                MicroStationDGN.ModelReference modelReference = AppAddin.ComApp.ActiveModelReference;
                // The element is looked up again through the COM model reference by its ID, so its
                // graphic group can be set and rewritten.
                var elementID = (long)routeLine.ElementId;
                MicroStationDGN.Element element = modelReference.GetElementByID(ref elementID);
                element.GraphicGroup = BlockIncrement.TempGG1;
                element.Rewrite();
                // The line is used up, so the next instance may seed a new route start.
                BlockIncrement.LineEleFound = 0;

            }
            else
            {
                // Second click of a bent leader: the previewed routeLine is added and then
                // replaced by the two-point lstrEle. The bend is removed so the caller can append
                // secondPt again afterwards.
                if (jRoutePoints.Count == 2)
                {
                    lstrEle = new LineStringElement(GlobalSettings.GetActiveDgnModel(), null, jRoutePoints.ToArray());
                    ElementPropertiesSetter properties = new ElementPropertiesSetter();
                    properties.SetColor(5);
                    properties.Apply(lstrEle);
                    routeLine.AddToModel();
                    lstrEle.ReplaceInModel(routeLine);
                    routeLine = lstrEle;
                    jRoutePoints.RemoveAt(1);
                }
                else if (jRoutePoints.Count == 3)
                {
                    // Third click: the two-point line string from the second click is deleted
                    // before the three-point version is written.
                    lstrEle.DeleteFromModel();
                    lstrEle = new LineStringElement(GlobalSettings.GetActiveDgnModel(), null, jRoutePoints.ToArray());
                    ElementPropertiesSetter properties = new ElementPropertiesSetter();
                    properties.SetColor(5);
                    properties.Apply(lstrEle);
                    routeLine.AddToModel();
                    lstrEle.ReplaceInModel(routeLine);
                    routeLine = lstrEle;
                    BlockIncrement.TempGG1 = AppAddin.ComApp.CurrentGraphicGroup;
                    AppAddin.ComApp.UpdateGraphicGroupNumber();
                    MicroStationDGN.ModelReference modelReference = AppAddin.ComApp.ActiveModelReference;
                    var elementID = (long)lstrEle.ElementId;
                    MicroStationDGN.Element element = modelReference.GetElementByID(ref elementID);
                    element.GraphicGroup = BlockIncrement.TempGG1;
                    element.Rewrite();
                    BlockIncrement.LineEleFound = 0;

                }

            }
        }
        /// <summary>
        /// Closes the undo group opened in OnPostInstall and marks the shared step as unknown.
        /// </summary>
        protected override void OnCleanup()
        {
            Session.Instance.EndUndoGroup();
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;
            // A line picked but not yet used must not keep the next instance from seeding its route.
            BlockIncrement.LineEleFound = 0;
            base.OnCleanup();
        }
        /// <summary>
        /// AccuSnap, dynamics and an accept point are always requested, so snapping and previews
        /// work on every step.
        /// </summary>
        protected override bool WantAccuSnap()
        {
            return true;
        }
        protected override bool WantDynamics()
        {
            return true;
        }
        protected override bool NeedAcceptPoint()
        {
            return true;
        }
        /// <summary>
        /// Fence, selection set and drag select are all refused; elements come only from the locate
        /// in the data handler.
        /// </summary>
        protected override DgnElementSetTool.UsesFence AllowFence()
        {
            return DgnElementSetTool.UsesFence.None;
        }
        protected override DgnElementSetTool.UsesSelection AllowSelection()
        {
            return DgnElementSetTool.UsesSelection.None;
        }
        protected override DgnElementSetTool.UsesDragSelect AllowDragSelect()
        {
            return DgnElementSetTool.UsesDragSelect.None;

        }
        /// <summary>
        /// Locating continues after a hit, so each first-point click in the data handler can locate
        /// again.
        /// </summary>
        protected override bool WantAdditionalLocate(DgnButtonEvent ev)
        {
            return true;
        }
        /// <summary>
        /// Entry point called on an existing instance. It builds the new tool, seeds the matching
        /// counter from Code1, attaches the cell library and only then installs the tool.
        /// </summary>
        public void InstallNewInstance(BubbleNoteInfo bubblenoteInfo, string cellibrary)
        {
            Rwcir tool = new Rwcir { cellib = cellibrary, BubbleNoteinfo = bubblenoteInfo };
            if(bubblenoteInfo.BubbleCellname == Properties.Resources.RwcirB_Cellname)
            {
                // Convert.ToInt32 throws on a non-numeric Code1 and returns 0 for a null one. With
                // Code1 "12" the counter is 12, and the first click raises it to 13 for the
                // following note.
                BlockIncrement.BlockNum = Convert.ToInt32(bubblenoteInfo.Code1);
            }
            else if(bubblenoteInfo.BubbleCellname == Properties.Resources.RwcirP_Cellname)
            {
                ParcelIncrement.ParcelNum = Convert.ToInt32(bubblenoteInfo.Code1);
            }
            try
            {
                // If attaching fails, the error is shown and this instance exits, so the new tool
                // is never installed.
                AppAddin.ComApp.AttachCellLibrary(cellibrary);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(@"Error Attaching Cell Library " + cellibrary + " : \n" + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                ExitTool();
                GlobalSettings.CloseAllBubbleToolWindows();
                return;
            }
            

            tool.InstallTool();
        }

        /// <summary>
        /// Shows the prompt for the current step. RwcirB shares the third-step prompt on its first
        /// point, because it places directly without locating.
        /// </summary>
        protected override void SetupAndPromptForNextAction()
        {
            switch (GlobalSettings.toolstatus)
            {
                case GlobalSettings.Toolstatus.point_1:
                    if (BubbleNoteinfo.BubbleCellname != Properties.Resources.RwcirB_Cellname)
                    {
                        AppAddin.ComApp.ShowPrompt(Properties.Resources.Rwcir_Prompt1);
                    }
                    else
                    {
                        AppAddin.ComApp.ShowPrompt(Properties.Resources.Rwcir_Prompt3);
                    }
                    break;
                case GlobalSettings.Toolstatus.point_2:
                    AppAddin.ComApp.ShowPrompt(Properties.Resources.Rwcir_Prompt2);
                    break;
                case GlobalSettings.Toolstatus.bmd_define_3:

                    AppAddin.ComApp.ShowPrompt(Properties.Resources.Rwcir_Prompt3);
                    break;

            }

        }

        /// <summary>
        /// No located element is modified; all placement happens in the data-button handler, so
        /// this callback only reports an error status.
        /// </summary>
        public override StatusInt OnElementModify(Element element)
        {
            return StatusInt.Error;
        }

        /// <summary>
        /// A restart ends the tool rather than resetting its state.
        /// </summary>
        protected override void OnRestartTool()
        {
            ExitTool();
        }

        /// <summary>
        /// Writes the note cell to the active model at inPoint. It reattaches the cell library,
        /// takes the rotation from the active angle or the picked line, converts the point to
        /// master units, fills the texts for RwcirP or RwcirB, and marks the cell as an annotation.
        /// It returns false when the library cannot be attached.
        /// </summary>
        public bool Placecell(DPoint3d inPoint)
        {
            try
            {
                AppAddin.ComApp.AttachCellLibrary(cellib);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(@"Error Attaching Cell Library " + cellib + " : \n" + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                ExitTool();
                GlobalSettings.CloseAllBubbleToolWindows();
                return false;
            }
            //One more check to confirm removing Temporary Message and prompting Error.
            if (AppAddin.ComApp.IsCellLibraryAttached)
            {
                {
                    //Scale values of the cell column,row in 'Point3D' variable
                    string cellName = BubbleNoteinfo.BubbleCellname;
                    MicroStationDGN.Point3d Scale;
                    Scale.X = 1.0;
                    Scale.Y = 1.0;
                    Scale.Z = 1.0;

                    DPoint3d dpoint3D = default(DPoint3d);
                    dpoint3D.X = 1.0;
                    dpoint3D.Y = 1.0;
                    dpoint3D.Z = 1.0;

                    // Scale is fixed at 1 here; the dynamics preview instead scales by the model
                    // annotation scale factor.
                    double scale1 = 1.0;
                    dpoint3D.ScaleInPlace(scale1);

                    Scale.X = dpoint3D.X;
                    Scale.Y = dpoint3D.Y;
                    Scale.Z = dpoint3D.Z;

                    //Rotating angle of the cell element
                    double cellAngle = AppAddin.ComApp.ActiveSettings.Angle;
                    int axis = 2;
                    // Starts from a rotation by the active angle about axis 2. For RwcirP and
                    // RwcirA the in-plane entries are then overwritten from the line direction.
                    MicroStationDGN.Matrix3d rotMatrix = AppAddin.ComApp.Matrix3dFromAxisAndRotationAngle(axis, cellAngle);
                    // The line types tested here were confirmed when the first click located the
                    // element. RwcirB skips this, since its element field is null.
                    if (BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirP_Cellname || BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirA_Cellname)
                    {
                        if (element.ElementType == MSElementType.Line)
                        {
                            DMatrix3d orientation;
                            selectedLine.GetOrientation(out orientation);
                            DVector3d vect = orientation.RowX;
                            // When both RowX.X and RowY.Y are negative, the four entries are
                            // negated. A half-turn orientation [[-1,0],[0,-1]] becomes the
                            // identity, while any other case is copied as is.
                            if (vect.X < 0 && orientation.RowY.Y < 0)
                            {

                                rotMatrix.RowX.X = -orientation.RowX.X;
                                rotMatrix.RowX.Y = -orientation.RowX.Y;
                                rotMatrix.RowY.X = -orientation.RowY.X;
                                rotMatrix.RowY.Y = -orientation.RowY.Y;
                            }
                            else
                            {
                                rotMatrix.RowX.X = orientation.RowX.X;
                                rotMatrix.RowX.Y = orientation.RowX.Y;
                                rotMatrix.RowY.X = orientation.RowY.X;
                                rotMatrix.RowY.Y = orientation.RowY.Y;
                            }
                        }
                        else if (element.ElementType == MSElementType.LineString)
                        {
                            DMatrix3d orientation;
                            segmentFrmLinestrng.GetOrientation(out orientation);
                            DVector3d vect = orientation.RowX;
                            if (vect.X < 0 && orientation.RowY.Y < 0)
                            {

                                rotMatrix.RowX.X = -orientation.RowX.X;
                                rotMatrix.RowX.Y = -orientation.RowX.Y;
                                rotMatrix.RowY.X = -orientation.RowY.X;
                                rotMatrix.RowY.Y = -orientation.RowY.Y;
                            }
                            else
                            {
                                rotMatrix.RowX.X = orientation.RowX.X;
                                rotMatrix.RowX.Y = orientation.RowX.Y;
                                rotMatrix.RowY.X = orientation.RowY.X;
                                rotMatrix.RowY.Y = orientation.RowY.Y;
                            }
                        }
                    }
                    // The COM call wants master units, so UORs are divided by UorPerMaster; with
                    // 10000 UORs per master unit, X = 250000 becomes 25.
                    var p1 = inPoint;
                    p1.ScaleInPlace(1.0 / Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster);

                    MicroStationDGN.Point3d origin = new MicroStationDGN.Point3d();
                    origin.X = p1.X;
                    origin.Y = p1.Y;
                    origin.Z = p1.Z;

                    //Create cell element at the given point
                    bool createCellElementWithhotspot = true;
                    // The cell is created with its hotspot at the origin, using the given scale
                    // and rotation.
                    MicroStationDGN.CellElement cellElement = AppAddin.ComApp.CreateCellElement2(cellName, ref origin, ref Scale, createCellElementWithhotspot, ref rotMatrix);

                    if (BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirP_Cellname)
                    {
                        cellElement = EditParcelCell(cellElement);
                    }
                    else if(BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirB_Cellname)
                    {
                        cellElement = EditBlockCell(cellElement);
                    }
                    else if (BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirA_Cellname)

                    {

                        // The RwcirA cell joins the graphic group that Placeline saved for its
                        // leader.
                        cellElement.GraphicGroup = BlockIncrement.TempGG1;

                    }

                    // The annotation flag is set after the cell has been added to the model, so the
                    // cell is rewritten to store it.
                    AppAddin.ComApp.ActiveModelReference.AddElement(cellElement);
                    cellElement.Redraw(MicroStationDGN.MsdDrawingMode.msdDrawingModeNormal);
                    MicroStationDGN.PropertyHandler newPropertyHandler = AppAddin.ComApp.CreatePropertyHandler(cellElement);
                    newPropertyHandler.SelectByAccessString("IsAnnotation");
                    object valueAnno = true;
                    newPropertyHandler.SetValue(ref valueAnno);

                    newPropertyHandler.SelectByAccessString("AnnotationPurpose");
                    // The cell is rewritten after its annotation flag is set through the property
                    // handler.
                    cellElement.Rewrite();

                    return true;

                }
            }
            else
            {
                AppAddin.ComApp.ShowError(Properties.Resources.cellib_error);
                return false;
            }
        }

        /// <summary>
        /// Draws a temporary preview of the note cell at the cursor. It uses the same library
        /// check, rotation and text filling as Placecell but does not add the cell to the model.
        /// </summary>
        public bool PlacecellDynamics(DPoint3d inPoint)
        {
            try
            {
                AppAddin.ComApp.AttachCellLibrary(cellib);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(@"Error Attaching Cell Library " + cellib + " : \n" + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                ExitTool();
                GlobalSettings.CloseAllBubbleToolWindows();
                return false;
            }
            //One more check to confirm removing Temporary Message and prompting Error.
            if (AppAddin.ComApp.IsCellLibraryAttached)
            {


                //Scale values of the cell column,row in 'Point3D' variable
                string cellName = BubbleNoteinfo.BubbleCellname;

                MicroStationDGN.Point3d Scale;
                Scale.X = 1;
                Scale.Y = 1;
                Scale.Z = 1;
                DPoint3d dpoint3D = default(DPoint3d);
                dpoint3D.X = 1.0;
                dpoint3D.Y = 1.0;
                dpoint3D.Z = 1.0;
                // The preview is scaled by the model annotation scale factor; a factor of 50 gives
                // a scale of (50, 50, 50).
                double annotationScaleFacor = Session.Instance.GetActiveDgnModelRef().GetModelInfo().AnnotationScaleFactor;
                dpoint3D.ScaleInPlace(annotationScaleFacor);
                Scale.X = dpoint3D.X;
                Scale.Y = dpoint3D.Y;
                Scale.Z = dpoint3D.Z;


                //Rotating angle of the cell element
                double cellAngle = AppAddin.ComApp.ActiveSettings.Angle;
                int axis = 2;
                //Create new rotation matrix from the previously defined axis and angle.
                MicroStationDGN.Matrix3d rotMatrix = AppAddin.ComApp.Matrix3dFromAxisAndRotationAngle(axis, cellAngle);
                if (BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirP_Cellname || BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirA_Cellname)
                {
                    if (element.ElementType == MSElementType.Line)
                    {
                        DMatrix3d orientation;
                        selectedLine.GetOrientation(out orientation);
                        DVector3d vect = orientation.RowX;
                        if (vect.X < 0 && orientation.RowY.Y < 0)
                        {

                            rotMatrix.RowX.X = -orientation.RowX.X;
                            rotMatrix.RowX.Y = -orientation.RowX.Y;
                            rotMatrix.RowY.X = -orientation.RowY.X;
                            rotMatrix.RowY.Y = -orientation.RowY.Y;
                        }
                        else
                        {
                            rotMatrix.RowX.X = orientation.RowX.X;
                            rotMatrix.RowX.Y = orientation.RowX.Y;
                            rotMatrix.RowY.X = orientation.RowY.X;
                            rotMatrix.RowY.Y = orientation.RowY.Y;
                        }
                    }
                    else if (element.ElementType == MSElementType.LineString)
                    {
                        DMatrix3d orientation;
                        segmentFrmLinestrng.GetOrientation(out orientation);
                        DVector3d vect = orientation.RowX;
                        if (vect.X < 0 && orientation.RowY.Y < 0)
                        {

                            rotMatrix.RowX.X = -orientation.RowX.X;
                            rotMatrix.RowX.Y = -orientation.RowX.Y;
                            rotMatrix.RowY.X = -orientation.RowY.X;
                            rotMatrix.RowY.Y = -orientation.RowY.Y;
                        }
                        else
                        {
                            rotMatrix.RowX.X = orientation.RowX.X;
                            rotMatrix.RowX.Y = orientation.RowX.Y;
                            rotMatrix.RowY.X = orientation.RowY.X;
                            rotMatrix.RowY.Y = orientation.RowY.Y;
                        }
                    }
                }


                var p1 = inPoint;
                p1.ScaleInPlace(1.0 / Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster);

                MicroStationDGN.Point3d origin = new MicroStationDGN.Point3d();
                origin.X = p1.X;
                origin.Y = p1.Y;
                origin.Z = p1.Z;

                //Create cell element at the given point
                bool createCellElementWithhotspot = true;
                MicroStationDGN.CellElement cellElement = AppAddin.ComApp.CreateCellElement2(cellName, ref origin, ref Scale, createCellElementWithhotspot, ref rotMatrix);
                if (BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirP_Cellname)
                {
                    cellElement = EditParcelCell(cellElement);
                }
                else if(BubbleNoteinfo.BubbleCellname == Properties.Resources.RwcirB_Cellname)
                {
                    cellElement = EditBlockCell(cellElement);
                }
                // Temporary drawing mode means the preview is not written and disappears on the
                // next redraw.
                cellElement.Redraw(MicroStationDGN.MsdDrawingMode.msdDrawingModeTemporary);
                return true;
            }
            else
            {
                AppAddin.ComApp.ShowError(Properties.Resources.cellib_error);
                return false;
            }
        }

        /// <summary>
        /// Fills the parcel cell texts. Text elements are taken in the order the cell walk visits
        /// them: the first gets Code1 and the second Code2.
        /// </summary>
        private MicroStationDGN.CellElement EditParcelCell(MicroStationDGN.CellElement HexCell)
        {
            int counter = 0;
           

            string[] textArray = new string[2];
            textArray[0] = BubbleNoteinfo.Code1;
            textArray[1] = BubbleNoteinfo.Code2;

           
            // The cell must hold no more than two text elements, since counter indexes this
            // two-slot array.
            while (HexCell.MoveToNextElement(true))
            {
                var elem = HexCell.CopyCurrentElement();
                if (elem.IsTextElement())
                {
                    var textElem = elem.AsTextElement();


                    // Each text element is edited as a copy and then written back with
                    // ReplaceCurrentElement.
                    textElem.Text = textArray[counter];

                    HexCell.ReplaceCurrentElement(textElem);

                    counter++;
                }
               

            }
            return HexCell;
        }


        /// <summary>
        /// Fills the block cell texts the same way: Code1 goes to the first text element and Code2
        /// to the second, within the same two-slot limit.
        /// </summary>
        private MicroStationDGN.CellElement EditBlockCell(MicroStationDGN.CellElement HexCell)
        {

            int counter = 0;


            string[] textArray = new string[2];
            textArray[0] = BubbleNoteinfo.Code1;
            textArray[1] = BubbleNoteinfo.Code2;


            while (HexCell.MoveToNextElement(true))
            {
                var elem = HexCell.CopyCurrentElement();
                if (elem.IsTextElement())
                {
                    var textElem = elem.AsTextElement();


                    textElem.Text = textArray[counter];

                    HexCell.ReplaceCurrentElement(textElem);

                    counter++;
                }


            }
            return HexCell;
        }


    }
}
