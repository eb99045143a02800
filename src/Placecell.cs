/*
 * Runs an interactive MicroStation tool that places a note cell from the configured cell library,
 * optionally with legend text beside it and a leader line to a second point. The static
 * GlobalSettings.toolstatus drives the clicks: the first data point calls Placecell, and when
 * BubbleNoteinfo.Leader is set the tool moves to point_2, where OnDynamicFrame rubber-bands a line
 * and the second click calls Placeline. Before that click, OnDynamicFrame previews the cell and
 * text through PlacecellDynamics, which follows the same steps as Placecell but only draws
 * temporarily. After each finished note a fresh PlaceCell instance is installed with the same
 * settings and library, and the static Increment.CodeValue steps when auto-increment is on.
 * Increment.TempGG carries one graphic group number from the cell to its text and leader.
 */
namespace PlaceBubbleNote
{
    using System;
    using Bentley.DgnPlatformNET;
    using Bentley.GeometryNET;
    using Bentley.Interop.MicroStationDGN;
    using Bentley.MstnPlatformNET;
    using System.Windows.Forms;
    /// <summary>
    /// Each instance handles one note; its fields hold the settings and clicked points for that
    /// note, while the click state, the code counter and the graphic group live in static
    /// GlobalSettings and Increment members shared across instances.
    /// </summary>
    internal class PlaceCell : DgnElementSetTool
    {
        #region Local variables

        /// <summary>
        /// points[0] is the cell origin and, after any margin offset is added, the start of the
        /// leader; points[1] is the leader's end. Both are in UORs, as delivered by the button
        /// event.
        /// </summary>
        DPoint3d[] points = new DPoint3d[2];

        /// <summary>
        /// Legend string as last built by Placecell or PlacecellDynamics; with NotePrepend "Y" it
        /// is LegendText, a space, then Note_text.
        /// </summary>
        public string noteWithLegend = string.Empty;

        /// <summary>
        /// Set after the first point when a leader is wanted; from then on OnDynamicFrame draws the
        /// rubber-band line instead of the cell preview.
        /// </summary>
        private bool isLine = false;

        /// <summary>
        /// Compared with the SymbolLibCV and Hydraulic resources to decide whether the library is
        /// attached during placement and how a reset behaves.
        /// </summary>
        string cellib = string.Empty;
        private BubbleNoteInfo BubbleNoteinfo = new BubbleNoteInfo();

        /// <summary>
        /// Horizontal margin offset in UORs (MarginOffsetH times UorPerMaster), before annotation
        /// scale is applied; the V field below is the vertical counterpart.
        /// </summary>
        double marginoffsetFactorH = 0;

        double marginoffsetFactorV = 0;

        #endregion

        #region Member Functions
        // This member function is used to initialize the PlaceCell tool such that MicroStation can receive events from it.
        protected override void OnPostInstall()
        {
                    // Opens the undo group that OnCleanup closes, so everything placed while this
                    // instance is active undoes as one step.
                    Session.Instance.StartUndoGroup();
                    AccuSnap.SnapEnabled = true;

                    DMatrix3d v;
                    // Aligns AccuDraw with the active ACS, using the X and Z columns of its
                    // rotation for the compass orientation.
                    ACSManager.GetActive(Session.GetActiveViewport()).GetRotation(out v);
                    AccuDraw.SetRotationFromXZVectors(v.ColumnX, v.ColumnZ);
                    AppAddin.ComApp.ShowCommand(Properties.Resources.cmd_name);

                    AppAddin.ComApp.ActiveSettings.AnnotationScaleEnabled = true;

                    // A new instance has isLine false, so the first dynamic frames preview the
                    // cell rather than a leader.
                    BeginDynamics();

                    // Each newly installed instance starts at point_1, which is how the chained
                    // instances created in OnDataButton return to the first click.
                    GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_1;

                    AccuDraw.ActiveCompassMode = AccuDraw.CompassMode.Rectangular; //DDAPP-12600

                    SetupAndPromptForNextAction();  
        }

        // This member functions runs when the data button is pressed.
        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            switch (GlobalSettings.toolstatus)
            {
                case GlobalSettings.Toolstatus.point_1:
                    {
                            // The event point is in UORs; Placecell converts it to master units
                            // itself.
                            points[0] = ev.Point;
                            AccuDraw.Origin = points[0];
                            // A cell that could not be placed ends this click; Placecell has
                            // already told the user, and exited the tool if the library failed.
                            if (!Placecell(points[0]))
                                return true;

                        if (BubbleNoteinfo.Leader)
                        {
                            isLine = true;

                            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_2;
                            SetupAndPromptForNextAction();                            

                            // Example: MarginOffsetH "2" with UorPerMaster 1000 gives 2000 UORs;
                            // at annotation scale 50 the leader start moves 100000 UORs, matching
                            // the 2 × 50 = 100 master units Placecell added to the cell origin.
                            marginoffsetFactorH = (System.Convert.ToDouble(BubbleNoteinfo.MarginOffsetH) * Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster);
                            marginoffsetFactorV = (System.Convert.ToDouble(BubbleNoteinfo.MarginOffsetV) * Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster);

                            if (BubbleNoteinfo.MarginOffset)
                            {
                                double scale = Session.Instance.GetActiveDgnModelRef().GetModelInfo().AnnotationScaleFactor; //DDAPP-11107

                                // The shift happens after Placecell, which applied its own offset
                                // in master units, so the leader starts where the cell was
                                // actually put.
                                points[0].X += (marginoffsetFactorH*scale);
                                points[0].Y += (marginoffsetFactorV*scale);

                                AccuDraw.Origin = points[0];
                            }

                            // Restarts dynamics so the frames now draw the leader from the shifted
                            // points[0].
                            BeginDynamics();
                        }

                            else if (BubbleNoteinfo.AutoIncrement)
                        {

                            // Auto-increment without a leader: the next code is prepared and a new
                            // instance installed at once, so the user keeps placing numbered
                            // notes.
                            BubbleNoteInfo tempInfo = BubbleNoteinfo;
                            string tempcellib = cellib;
                            // Example: after a cell coded "7" is placed, CodeValue becomes 8 and
                            // the next instance labels its cell "8".
                            Increment.CodeValue++;
                            tempInfo.Code1 = Increment.CodeValue.ToString();

                            PlaceCell newInst = new PlaceCell();
                            newInst.BubbleNoteinfo = tempInfo;
                            newInst.cellib = tempcellib;

                            FDPlans.SetTextBoxValue();

                            // Installing the new instance replaces this one as the active tool;
                            // its OnPostInstall resets toolstatus to point_1.
                            newInst.InstallTool();

                        }
                        else
                        {
                            // No leader and no auto-increment: the same code and settings carry
                            // over unchanged to the new instance.
                            BubbleNoteInfo tempInfo = BubbleNoteinfo;
                            string tempcellib = cellib;
                            PlaceCell newInst = new PlaceCell() { BubbleNoteinfo = tempInfo, cellib = tempcellib};
                            newInst.InstallTool();
                        }                       
                        return true;
                    }
                case GlobalSettings.Toolstatus.point_2:
                    {
                        points[1] = ev.Point;

                        AccuDraw.Origin = points[1];

                        // State stays point_2 here; the instance installed below sets it back to
                        // point_1 in OnPostInstall.
                        GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_2; //point_creatline                      
                        
                        if (BubbleNoteinfo.Leader)
                        {
                            // The association lock is on only while the leader is created, so the
                            // line can associate with a snapped element. The user's setting is put
                            // back straight after, and later placements are not affected.
                            bool associationLock = Locks.AssociationLockEnabled;
                            Locks.AssociationLockEnabled = true;
                            try
                            {
                                Placeline();
                            }
                            finally
                            {
                                Locks.AssociationLockEnabled = associationLock;
                            }
                        }

                        AppAddin.ComApp.ShowTempMessage(MsdStatusBarArea.msdStatusBarAreaLeft, " Note Cell Placed ", null);

                        // As in the first-click branch, the counter steps once per finished note,
                        // here after the leader is in place.
                        if (BubbleNoteinfo.AutoIncrement)
                        {
                            BubbleNoteInfo tempInfo = BubbleNoteinfo;
                            string tempcellib = cellib;

                            Increment.CodeValue++;
                            tempInfo.Code1 = Increment.CodeValue.ToString();

                            PlaceCell newInst = new PlaceCell() { BubbleNoteinfo = tempInfo, cellib = tempcellib };
                            newInst.InstallTool();
                            
                        }
                        else
                        {
                            BubbleNoteInfo tempInfo = BubbleNoteinfo;
                            string tempcellib = cellib;

                            PlaceCell newInst = new PlaceCell() { BubbleNoteinfo = tempInfo, cellib = tempcellib };
                            newInst.InstallTool();
                        }                                          

                        return true;
                    }

                default:
                    {
                        return false;
                    }
            }

        }

        // This member functions runs when the reset button is pressed.

        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            switch (GlobalSettings.toolstatus)
            {
                case GlobalSettings.Toolstatus.point_1:
                    {
                        // A reset at the first point ends the numbering run; the next
                        // InstallNewInstance seeds the counter again from Code1.
                        Increment.CodeValue = 0;

                        // With the Hydraulic library the tool stays active and only
                        // Hydraulic.SetcmbNoteNextValue runs; any other library exits the tool.
                        if (cellib == Properties.Resources.cellib_Hydraulic)
                        {
                            Hydraulic.SetcmbNoteNextValue();
                        }
                        else
                        {
                            ExitTool();
                        }                        
                       
                        break;
                    }
                case GlobalSettings.Toolstatus.point_2:
                    {
                        // A reset during the leader step keeps the cell and text already added by
                        // Placecell, places no leader, and exits.
                        Increment.CodeValue = 0;
                        ExitTool();
                        // Leaves the shared state at point_1 for whichever instance runs next.
                        GlobalSettings.toolstatus = GlobalSettings.Toolstatus.point_1;
                        break;
                    }
            }

            // Reset is reported as handled in every state.
            return true;
        }



        // This member function is used to redraw the element when dynamics are requested.
        protected override void OnDynamicFrame(DgnButtonEvent ev)
        {
            // Drawing is temporary and for dynamics, in the views of the event's view set, and
            // searches reference attachments too.
            RedrawElems redrawElements = new RedrawElems();

            redrawElements.SetDynamicsViewsFromActiveViewSet(ev.Viewport);
            redrawElements.DrawMode = DgnDrawMode.TempDraw;
            redrawElements.DrawPurpose = DrawPurpose.Dynamics;
            redrawElements.SearchDgnAttachments = true;

            // Until the first click of a leader note, the cell and legend are previewed at the
            // cursor.
            if (!isLine)
            {
                PlacecellDynamics(ev.Point);
            }           


            if(isLine)
            {                
                // The rubber-band line runs from the possibly offset cell point to the cursor with
                // the leader color, style and weight, so it matches what Placeline creates.
                DPoint3d point1 = points[0];
                DPoint3d point2 = ev.Point;
                DSegment3d line = new DSegment3d(point1, point2);

                Bentley.DgnPlatformNET.Elements.LineElement dynamicline = new Bentley.DgnPlatformNET.Elements.LineElement(GlobalSettings.GetActiveDgnModel(), null, line);

                ElementPropertiesSetter dynprops = new ElementPropertiesSetter();
                dynprops.SetColor(System.Convert.ToUInt16(BubbleNoteinfo.LeaderColor));
                dynprops.SetLinestyle(System.Convert.ToInt16(BubbleNoteinfo.LeaderStyle), null);
                dynprops.SetWeight(System.Convert.ToUInt16(BubbleNoteinfo.LeaderWeight));
                dynprops.Apply(dynamicline);

                redrawElements.DoRedraw(dynamicline);
            }



        }

        /// <summary>
        /// After the base exit, MicroStation's default command is started.
        /// </summary>
        protected override void ExitTool()
        {
            base.ExitTool();

            AppAddin.ComApp.CommandState.StartDefaultCommand();
        }

        /// <summary>
        /// Creates the leader from points[0] to points[1] in the active model with the leader
        /// symbology, then moves it into the cell's graphic group through the COM API.
        /// </summary>
        public void Placeline()
        {
            DSegment3d line = new DSegment3d(points[0], points[1]);
            Bentley.DgnPlatformNET.Elements.LineElement newline = new Bentley.DgnPlatformNET.Elements.LineElement(GlobalSettings.GetActiveDgnModel(), null, line);

            ElementPropertiesSetter setter = new ElementPropertiesSetter();

            // A priority of -100 draws the leader behind elements of higher display priority in 2D
            // views.
            setter.SetDisplayPriority(-100);

            setter.SetColor(System.Convert.ToUInt16(BubbleNoteinfo.LeaderColor));
            setter.SetLinestyle(System.Convert.ToInt16(BubbleNoteinfo.LeaderStyle), null);
            setter.SetWeight(System.Convert.ToUInt16(BubbleNoteinfo.LeaderWeight));

            setter.Apply(newline);
            newline.AddToModel();
             //DDAPP-24591 //16/09/20
            Bentley.Interop.MicroStationDGN.ModelReference mr = AppAddin.ComApp.ActiveModelReference;
            // The new element's ID is used to fetch the same element through the COM model
            // reference, where its GraphicGroup is set to the number Placecell stored in
            // Increment.TempGG.
            long lid = long.Parse(newline.ElementId.ToString());
            Bentley.Interop.MicroStationDGN.Element newe = mr.GetElementByID(ref lid);
            newe.GraphicGroup = Increment.TempGG;
            // Rewrite stores the group change on the element already in the model.
            newe.Rewrite();
            
            
        }

        // This member functions ends the PlaceCell tool.
        protected override void OnCleanup()
        {
            // Closes the undo group opened in OnPostInstall and marks the click state unknown
            // until another instance installs.
            Session.Instance.EndUndoGroup();
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;
            base.OnCleanup();
        }

        // This member function tells MicroStation that the PlaceCell tool is interested in snapping.
        protected override bool WantAccuSnap()
        {
            return true;
        }
        // This member function tells MicroStation that the PlaceCell tool is interested in dynamics events.
        protected override bool WantDynamics()
        {
            return true;
        }
        // This member functions tells MicroStation that the PlaceCell tool is interested in accepting the locate point.
        protected override bool NeedAcceptPoint()
        {
            return true;
        }
        // This member function tells MicroStation that the PlaceCell tool is interested in elements located in a fence.
        protected override UsesFence AllowFence()
        {
            return UsesFence.Required;
        }
        // This member function tells MicroStation that the PlaceCell tool is interested in elements in the selection set.
        protected override UsesSelection AllowSelection()
        {
            return UsesSelection.Required;
        }
        // This member functions tells MicroStation that the PlaceCell tool is interested in drag-selecting elements.
        protected override UsesDragSelect AllowDragSelect()
        {
            return UsesDragSelect.Line;
        }
        // This member function tells MicroStation that the PlaceCell tool is interested in selecting additional elements automatically.
        protected override bool WantAdditionalLocate(DgnButtonEvent ev)
        {
            return true;
        }
        // This member function allows an instance of this tool to be installed and started
        // knowing that it is the only active instance of this tool (anywhere in MicroStation).
        // Whenever any particular tool is already installed, MicroStation won't allow it to be installed twice.
        public void InstallNewInstance(BubbleNoteInfo bubblenoteInfo, string cellibrary)
        {
            // Builds a fresh tool from the given settings rather than reusing this instance.
            PlaceCell tool = new PlaceCell();

            tool.BubbleNoteinfo = bubblenoteInfo;
            tool.cellib = cellibrary;

            if (bubblenoteInfo.AutoIncrement)
            {
                // Seeds the shared counter from Code1; Convert.ToInt32 throws for a non-numeric
                // code and gives 0 for a null one.
                Increment.CodeValue = System.Convert.ToInt32(bubblenoteInfo.Code1);
            }
            tool.InstallTool();
        }

        // This member function displays a different prompt to the user whenever the PlaceCell state changes.
        protected override void SetupAndPromptForNextAction()
        {
            // States other than point_1 and point_2 leave the prompt as it is.
            switch (GlobalSettings.toolstatus)
            {
                case GlobalSettings.Toolstatus.point_1:
                    AppAddin.ComApp.ShowPrompt(Properties.Resources.Prompt_1);
                    break;
                case GlobalSettings.Toolstatus.point_2:
                    AppAddin.ComApp.ShowPrompt(Properties.Resources.Prompt_2);
                    break;

            }
        }

        public override StatusInt OnElementModify(Bentley.DgnPlatformNET.Elements.Element element)
        {
            // Returning Error modifies no located element; all placement happens in OnDataButton.
            return StatusInt.Error;
        }

        protected override void OnRestartTool()
        {           
            // A restart request exits the tool instead of reinstalling it.
            this.ExitTool();
        }

        #endregion

        /// <summary>
        /// Adds the cell at inPoint and, when enabled, its legend text to the active model; returns
        /// false when the library cannot be attached or none is attached, and true once the cell
        /// has been handled.
        /// </summary>
        public bool Placecell(DPoint3d inPoint)
        {
            // The SymbolLibCV and Hydraulic libraries are not attached here; any other library is
            // attached on every call.
            if(cellib!=Properties.Resources.SymbolLibCV && cellib != Properties.Resources.cellib_Hydraulic)
            {
                try
                {
                    AppAddin.ComApp.AttachCellLibrary(cellib, default(MsdConversionMode));
                }
                catch (Exception ex)
                {                    
                    System.Windows.Forms.MessageBox.Show("Error Attaching Cell Library " + cellib + " : \n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // On an attach failure the tool exits and all note tool windows close.
                    this.ExitTool();
                    GlobalSettings.CloseAllBubbleToolWindows();                    
                    return false;
                }
            }          

            // If no library is attached after this point, an error is shown and false is returned.
            if (AppAddin.ComApp.IsCellLibraryAttached)
             {

                String cellname = BubbleNoteinfo.BubbleCellname;

                Point3d cellscale;
                cellscale.X = 1.0;
                cellscale.Y = 1.0;
                cellscale.Z = 1.0;
                DPoint3d scaledPoint = new DPoint3d();
                scaledPoint.X = 1.0;
                scaledPoint.Y = 1.0;
                scaledPoint.Z = 1.0;

                // Scaling by 1 leaves 1,1,1, so the committed cell is created at unit scale;
                // PlacecellDynamics scales its preview by the annotation scale factor instead.
                scaledPoint.ScaleInPlace(1);

                cellscale.X = scaledPoint.X;
                cellscale.Y = scaledPoint.Y;
                cellscale.Z = scaledPoint.Z;

                double angle = AppAddin.ComApp.ActiveSettings.Angle;

                // Rotation about the Z axis (axis index 2) by the active angle, shared by the cell
                // and its legend.
                Matrix3d viewRotation = AppAddin.ComApp.Matrix3dFromAxisAndRotationAngle(2, angle);

                
                Point3d newpoint;
                DPoint3d tempInpoint = inPoint;

                // Converts UORs to master units for the COM calls; with UorPerMaster 1000, an X of
                // 250000 becomes 250.
                tempInpoint.ScaleInPlace(1/Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster);

                newpoint.X = tempInpoint.X;
                newpoint.Y = tempInpoint.Y;
                newpoint.Z = tempInpoint.Z;

                if (BubbleNoteinfo.MarginOffset)
                {
                    // Here the offsets are master units scaled by annotation scale: MarginOffsetH
                    // "2" at scale 50 moves the cell 100 to the right.
                    double scale = Session.Instance.GetActiveDgnModelRef().GetModelInfo().AnnotationScaleFactor; //DDAPP-11107

                    newpoint.X += System.Convert.ToDouble(BubbleNoteinfo.MarginOffsetH) * scale;
                    newpoint.Y += System.Convert.ToDouble(BubbleNoteinfo.MarginOffsetV) * scale;
                }

                CellElement newcell = AppAddin.ComApp.CreateCellElement2(cellname, ref newpoint, ref cellscale, true, ref viewRotation);

                // The SeccorCellname cell is filled from SNum; every other cell has its @
                // placeholders replaced.
                if(BubbleNoteinfo.BubbleCellname == Properties.Resources.SeccorCellname)
                {
                    newcell = EditSeccorCell(newcell);                    
                }
                else
                {
                    newcell = EditCellText(newcell);                    
                }

                // Records the current graphic group for the cell, legend and leader, then calls
                // UpdateGraphicGroupNumber so the next note gets a different group.
                Increment.TempGG = AppAddin.ComApp.CurrentGraphicGroup;
                AppAddin.ComApp.UpdateGraphicGroupNumber();

                newcell.GraphicGroup = Increment.TempGG; //DDAPP-24591

                // A cell named "txt" is never added to the model, so only its legend text, placed
                // at the cell point without LegendDistance, ends up in the drawing.
                if (BubbleNoteinfo.BubbleCellname!= "txt")
                {
                    AppAddin.ComApp.ActiveModelReference.AddElement(newcell);
                    newcell.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                    // Flags the added cell as an annotation through its IsAnnotation property.
                    PropertyHandler propHandler = AppAddin.ComApp.CreatePropertyHandler(newcell);
                    propHandler.SelectByAccessString("IsAnnotation");
                    Object newvalue;
                    newvalue = true;
                    propHandler.SetValue(ref newvalue);
                    propHandler.SelectByAccessString("AnnotationPurpose"); //the purpose should be left blank
                    // The cell is already in the model, so the flag is stored by rewriting it.
                    newcell.Rewrite();
                }
                             
                           


                // The "hdg" cell carries Note_text in its own text node (see EditCellText), so it
                // gets no separate legend; this also clears the flag in the shared settings.
                if (cellname == "hdg") BubbleNoteinfo.WithLegendText = false; //Hard Coded.

                if (BubbleNoteinfo.WithLegendText)
                {
                    double scale = Session.Instance.GetActiveDgnModelRef().GetModelInfo().AnnotationScaleFactor; //DDAPP-11107

                    // Legend text starts at the cell origin, including any margin offset, and
                    // moves right by LegendDistance times annotation scale, e.g. 3 × 50 = 150
                    // master units.
                    Point3d textpoint = newpoint;

                    if (BubbleNoteinfo.BubbleCellname != "txt")
                    {
                        textpoint.X += System.Convert.ToDouble(BubbleNoteinfo.LegendDistance) * scale;
                    }                  

                    
                    if(BubbleNoteinfo.NotePrepend == "Y")
                    {
                        noteWithLegend = BubbleNoteinfo.LegendText + " " + BubbleNoteinfo.Note_text;
                    }
                    else
                    {
                        noteWithLegend = BubbleNoteinfo.Note_text;
                    }                   
                    

                    TextElement newText = AppAddin.ComApp.CreateTextElement1(null, noteWithLegend, ref textpoint, ref viewRotation);

                    // The style named by LegendFont is looked up in the active design file;
                    // PlacecellDynamics imports it from the DgnLibs before its own lookup.
                    Bentley.Interop.MicroStationDGN.TextStyle actualTextStyle = AppAddin.ComApp.ActiveDesignFile.TextStyles.Find(BubbleNoteinfo.LegendFont, null);

                     AppAddin.ComApp.ActiveSettings.TextStyle = actualTextStyle;

                    newText.TextStyle = actualTextStyle;

                    Bentley.Interop.MicroStationDGN.TextStyle textstyle = newText.TextStyle;



                    // Only "LT" and "LC" change the justification; any other value keeps the
                    // style's own.
                    if (BubbleNoteinfo.Note_Just == "LT")
                    {
                        textstyle.Justification = MsdTextJustification.msdTextJustificationLeftTop;
                    }

                    else if (BubbleNoteinfo.Note_Just == "LC")
                    {
                        textstyle.Justification = MsdTextJustification.msdTextJustificationLeftCenter;
                    }

                    // Height, width and exact line spacing come from the note settings, and the
                    // edited style is also made the active text style.
                    textstyle.Height = System.Convert.ToDouble(BubbleNoteinfo.LegendTextHeight);
                    textstyle.Width = System.Convert.ToDouble(BubbleNoteinfo.LegendTextWidth);

                    textstyle.NodeLineSpacingType = MsdTextNodeLineSpacingType.msdTextNodeLineSpacingTypeExact;
                    textstyle.NodeLineSpacing = System.Convert.ToDouble(BubbleNoteinfo.LineSpacing);                  

                    AppAddin.ComApp.ActiveSettings.TextStyle = textstyle; //DDAPP-11073

                    newText.TextStyle = textstyle;
                    newText.Color = System.Convert.ToInt16(BubbleNoteinfo.LegendColor);

                    // Joins the text to the cell's graphic group before it is added.
                    newText.GraphicGroup = Increment.TempGG; //DDAPP-24591
                    AppAddin.ComApp.ActiveModelReference.AddElement(newText);

                    PropertyHandler propHandler1 = AppAddin.ComApp.CreatePropertyHandler(newText); //Designers asked to add this on 9/8/20
                    propHandler1.SelectByAccessString("IsAnnotation");
                    // IsAnnotation is written false and then true, so the text ends up flagged as
                    // an annotation before the rewrite stores it.
                    Object newvalue;
                    newvalue = false;
                    propHandler1.SetValue(ref newvalue);
                    newvalue = true;
                    propHandler1.SetValue(ref newvalue);
                    newText.Rewrite();
                }
                                  

                return true;
            }

            AppAddin.ComApp.ShowError(Properties.Resources.cellib_error);            
            return false;
        }

        /// <summary>
        /// Builds the same cell and legend as Placecell at the cursor but only draws them
        /// temporarily and adds nothing to the model. It runs on every dynamic frame, so the
        /// library attach and style import below also run once per frame.
        /// </summary>
        public bool PlacecellDynamics(DPoint3d inPoint)
        {
            if (cellib != Properties.Resources.SymbolLibCV && cellib != Properties.Resources.cellib_Hydraulic)
            {
                try
                {
                    AppAddin.ComApp.AttachCellLibrary(cellib, default(MsdConversionMode));
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error Attaching Cell Library " + cellib + " : \n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.ExitTool();
                    GlobalSettings.CloseAllBubbleToolWindows();
                    return false;
                }
            } 

            if (AppAddin.ComApp.IsCellLibraryAttached)
            {

                String cellname = BubbleNoteinfo.BubbleCellname;

                Point3d cellscale;
                cellscale.X = 1.0;
                cellscale.Y = 1.0;
                cellscale.Z = 1.0;
                DPoint3d scaledPoint = new DPoint3d();
                scaledPoint.X = 1.0;
                scaledPoint.Y = 1.0;
                scaledPoint.Z = 1.0;


                // Unlike Placecell, the preview cell is scaled by the annotation scale factor; at
                // scale 50 the cell scale is 50,50,50.
                double scale = Session.Instance.GetActiveDgnModelRef().GetModelInfo().AnnotationScaleFactor;

                scaledPoint.ScaleInPlace(scale); //DDAPP-11107

                cellscale.X = scaledPoint.X;
                cellscale.Y = scaledPoint.Y;
                cellscale.Z = scaledPoint.Z;

                double angle = AppAddin.ComApp.ActiveSettings.Angle;

                Matrix3d viewRotation = AppAddin.ComApp.Matrix3dFromAxisAndRotationAngle(2, angle);

                


                Point3d tempPoint;

                DPoint3d tempInpoint = inPoint;

                tempInpoint.ScaleInPlace(1 / Session.Instance.GetActiveDgnModel().GetModelInfo().UorPerMaster);


                tempPoint.X = tempInpoint.X;
                tempPoint.Y = tempInpoint.Y;
                tempPoint.Z = tempInpoint.Z;

                // Offsets match Placecell, so the preview sits where the click will place the
                // cell.
                if (BubbleNoteinfo.MarginOffset)
                {
                    tempPoint.X += System.Convert.ToDouble(BubbleNoteinfo.MarginOffsetH) * scale;
                    tempPoint.Y += System.Convert.ToDouble(BubbleNoteinfo.MarginOffsetV) * scale;
                }

                CellElement newcell = AppAddin.ComApp.CreateCellElement2(cellname, ref tempPoint, ref cellscale, true, ref viewRotation);

                if (BubbleNoteinfo.BubbleCellname == Properties.Resources.SeccorCellname)
                {
                    newcell = EditSeccorCell(newcell);
                }
                else
                {
                    newcell = EditCellText(newcell);
                }

                // A "txt" cell is not previewed, just as Placecell does not add it.
                if (BubbleNoteinfo.BubbleCellname != "txt") //DDAPP-13422
                {
                    newcell.Redraw(MsdDrawingMode.msdDrawingModeTemporary);
                }
                
                
               

                // Same rule as Placecell, so the preview shows no legend for "hdg".
                if (cellname == "hdg") BubbleNoteinfo.WithLegendText = false; //Hard Coded.

                if (BubbleNoteinfo.WithLegendText)
                {


                    Point3d textpoint = tempPoint;

                    if (BubbleNoteinfo.BubbleCellname != "txt")
                    {
                        textpoint.X += System.Convert.ToDouble(BubbleNoteinfo.LegendDistance) * scale;
                    }

                    if (BubbleNoteinfo.NotePrepend == "Y")
                    {
                        noteWithLegend = BubbleNoteinfo.LegendText + " " + BubbleNoteinfo.Note_text;
                    }
                    else
                    {
                        noteWithLegend = BubbleNoteinfo.Note_text;
                    }
                    // Copies the LegendFont style from the DgnLibs into the active file before it
                    // is looked up by name below.
                    GetTextStylesInDgnLibs(BubbleNoteinfo.LegendFont);
                    TextElement newText = AppAddin.ComApp.CreateTextElement1(null, noteWithLegend, ref textpoint, ref viewRotation);

                    Bentley.Interop.MicroStationDGN.TextStyle actualTextStyle = AppAddin.ComApp.ActiveDesignFile.TextStyles.Find(BubbleNoteinfo.LegendFont, null);

                    AppAddin.ComApp.ActiveSettings.TextStyle = actualTextStyle; //DDAPP-11073

                    newText.TextStyle = actualTextStyle;

                    Bentley.Interop.MicroStationDGN.TextStyle textstyle = newText.TextStyle;

                    if (BubbleNoteinfo.Note_Just == "LT")
                    {
                        textstyle.Justification = MsdTextJustification.msdTextJustificationLeftTop;
                    }

                    else if (BubbleNoteinfo.Note_Just == "LC")
                    {
                        textstyle.Justification = MsdTextJustification.msdTextJustificationLeftCenter;
                    }

                    textstyle.Height = System.Convert.ToDouble(BubbleNoteinfo.LegendTextHeight);
                    textstyle.Width = System.Convert.ToDouble(BubbleNoteinfo.LegendTextWidth);

                    textstyle.NodeLineSpacingType = MsdTextNodeLineSpacingType.msdTextNodeLineSpacingTypeExact;
                    textstyle.NodeLineSpacing = System.Convert.ToDouble(BubbleNoteinfo.LineSpacing);

                    AppAddin.ComApp.ActiveSettings.TextStyle = textstyle; //DDAPP-11073

                    newText.TextStyle = textstyle;
                    newText.Color = System.Convert.ToInt16(BubbleNoteinfo.LegendColor);
                    // Drawn in temporary mode, so it is replaced on the next frame.
                    newText.Redraw(MsdDrawingMode.msdDrawingModeTemporary);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks every element of the cell, descending into nested elements, and replaces
        /// placeholder text with values from the note settings; the same cell object is returned.
        /// </summary>
        public CellElement EditCellText(CellElement HexCell)
        {
            int depth = 0;


            while (HexCell.MoveToNextElement(true, ref depth))

            {

                // The copy is taken first, so the type checks below still see the original element
                // after the current one is replaced or deleted.
                Element nextelement = HexCell.CopyCurrentElement();

                if (nextelement.IsTextNodeElement())
                {                    
                        // For "hdg", the first line of each text node becomes Note_text in the
                        // legend color.
                        if(BubbleNoteinfo.BubbleCellname == "hdg") //Hard Coded
                        {
                            TextNodeElement tne1 = HexCell.CopyCurrentElement().AsTextNodeElement();
                            tne1.set_TextLine(1, BubbleNoteinfo.Note_text);
                            tne1.Color = System.Convert.ToInt16(BubbleNoteinfo.LegendColor);
                            HexCell.ReplaceCurrentElement(tne1);
                        }

                        else
                        {
                            TextNodeElement tne = HexCell.CopyCurrentElement().AsTextNodeElement();

                            // The @T and @B placeholders take the top and bottom callouts; an
                            // empty callout removes that text node from the cell.
                            if (tne.get_TextLine(1) == "@T")
                            {
                                if (BubbleNoteinfo.TopCallout != "")
                                {
                                    tne.set_TextLine(1, BubbleNoteinfo.TopCallout);
                                    HexCell.ReplaceCurrentElement(tne);

                                }

                                else
                                {
                                    HexCell.DeleteCurrentElement();
                                }
                            }

                            else if (tne.get_TextLine(1) == "@B")
                            {
                                if (BubbleNoteinfo.BottomCallout != "")
                                {
                                    tne.set_TextLine(1, BubbleNoteinfo.BottomCallout);
                                    HexCell.ReplaceCurrentElement(tne);

                                }

                                else
                                {
                                    HexCell.DeleteCurrentElement();
                                }
                            }
                        }

                }

                // For text elements, @1 becomes Code1 and @2 becomes Code2; every text element is
                // written back, even when unchanged.
                if (nextelement.IsTextElement())
                {
                    TextElement te = nextelement.AsTextElement();

                    if(te.Text == "@1")
                    {
                        te.Text = BubbleNoteinfo.Code1;
                        
                    }

                    else if(te.Text == "@2")
                    {
                        if(!BubbleNoteinfo.Code2.Contains("^"))
                        {
                            te.Text = BubbleNoteinfo.Code2;
                        }

                        else
                        {
                            // Only the part before the first '^' is shown, e.g. "12^A" shows "12".
                            // Code2 in the settings is overwritten with that part, so later calls,
                            // including each dynamic frame, see no '^'.
                            string[] codearr = BubbleNoteinfo.Code2.Split('^');

                            BubbleNoteinfo.Code2 = codearr[0];

                            te.Text = BubbleNoteinfo.Code2;
                           
                        }


                    }

                    HexCell.ReplaceCurrentElement(te);

                }

                

            }

            return (HexCell);


        }

        /// <summary>
        /// Fills the text elements of the SeccorCellname cell, in traversal order, with the SNum
        /// values and returns the edited cell.
        /// </summary>
        private CellElement EditSeccorCell(CellElement HexCell) //Cell Edit Target range median transition
        {
            int depth = 0;
            int counter = 0;

            // SNum is used in swapped pairs: with SNum 10, 20, 30, 40 the first four texts get 20,
            // 10, 40, 30.
            string[] numarr = new string[4];

            numarr[0] = BubbleNoteinfo.SNum[1];
            numarr[1] = BubbleNoteinfo.SNum[0];
            numarr[2] = BubbleNoteinfo.SNum[3];
            numarr[3] = BubbleNoteinfo.SNum[2];


            while (HexCell.MoveToNextElement(true, ref depth))

            {

                Element nextelement = HexCell.CopyCurrentElement();
                

                if (nextelement.IsTextElement())
                {
                    TextElement te = nextelement.AsTextElement();                                       

                    // counter indexes the four-entry array, so the cell must hold no more than
                    // four text elements; with fewer, the later entries are unused.
                    te.Text = numarr[counter];

                    HexCell.ReplaceCurrentElement(te);

                    counter++;
                }

            }

            return (HexCell);
        }

        /// <summary>
        /// Searches every DgnLib of file library type for text styles named legendTextstyle, adds
        /// each match to the active design file and sets its line spacing from LineSpacing; a name
        /// found nowhere leaves the active file unchanged.
        /// </summary>
        private void GetTextStylesInDgnLibs(string legendTextstyle)
        {
            DgnLibIterator dgnLibIt = new DgnLibIterator(DgnLibSelector.DgnFileLibraryType); //1024
            foreach (DgnFile file in dgnLibIt)
            {
                DgnTextStyleCollection stylesColl = file.GetTextStyles();

                foreach (DgnTextStyle style in stylesColl)
                {
                    if (style.Name == legendTextstyle)
                    {
                        style.Add(Session.Instance.GetActiveDgnFile());
                        style.SetProperty(TextStyleProperty.LineSpacing, System.Convert.ToDouble(BubbleNoteinfo.LineSpacing));//DDAPP-22437 //09/10.20 modified cast to convert in case of 0.032 DDAPP-22470
                    }
                }
            }
        }


    }
}
