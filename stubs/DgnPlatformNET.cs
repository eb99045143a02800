// Stand-in for MicroStation's SDK (Bentley.DgnPlatformNET), used in place of the real assembly
// where MicroStation is not installed. Only the types and members that PlaceBubbleNote calls are
// here; drawing and dynamics do nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace Bentley.DgnPlatformNET
{
    public enum StatusInt { Success = 0, Error = 32768 }

    public enum MSElementType { Line = 3, LineString = 4 }

    public enum DgnDrawMode { TempDraw = 2 }

    public enum DrawPurpose { Dynamics = 3 }

    public enum DgnLibSelector { DgnFileLibraryType = 1024 }

    public enum TextStyleProperty { LineSpacing }

    /// <summary>Configuration variables, read from the process environment.</summary>
    public static class ConfigurationManager
    {
        public static bool IsVariableDefined(string name)
        {
            return Environment.GetEnvironmentVariable(name) != null;
        }

        public static string GetVariable(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? string.Empty;
        }
    }

    public class ModelInfo
    {
        public double UorPerMaster { get; internal set; } = 10000;
        public double AnnotationScaleFactor { get; internal set; } = 1;
    }

    public class DgnModelRef
    {
        private readonly ModelInfo modelInfo = new ModelInfo();

        public ModelInfo GetModelInfo()
        {
            return modelInfo;
        }
    }

    /// <summary>A model keeps the elements added to it, numbered in the order they came.</summary>
    public class DgnModel : DgnModelRef
    {
        private long lastElementId;
        internal readonly List<Element> Elements = new List<Element>();

        internal long NextElementId()
        {
            return ++lastElementId;
        }

        public IEnumerable<Element> GetGraphicElements()
        {
            return Elements.ToList();
        }

        /// <summary>The range, in UORs, of every element in the model.</summary>
        public StatusInt GetRange(out DRange3d range)
        {
            range = DRange3d.FromPoints(Elements.SelectMany(e => e.Points));
            return Elements.Count > 0 ? StatusInt.Success : StatusInt.Error;
        }
    }

    /// <summary>A design file or DGN library: here only its text styles.</summary>
    public class DgnFile
    {
        internal readonly List<DgnTextStyle> TextStyles = new List<DgnTextStyle>();

        public DgnTextStyleCollection GetTextStyles()
        {
            return new DgnTextStyleCollection(TextStyles);
        }
    }

    public class DgnTextStyleCollection : IEnumerable<DgnTextStyle>
    {
        private readonly List<DgnTextStyle> styles;

        internal DgnTextStyleCollection(IEnumerable<DgnTextStyle> styles)
        {
            this.styles = styles.ToList();
        }

        public IEnumerator<DgnTextStyle> GetEnumerator()
        {
            return styles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DgnTextStyle
    {
        public string Name { get; internal set; }

        /// <summary>Copies the style into the file, replacing one of the same name.</summary>
        public StatusInt Add(DgnFile file)
        {
            file.TextStyles.RemoveAll(s => s.Name == Name);
            file.TextStyles.Add(this);
            return StatusInt.Success;
        }

        /// <summary>Style properties only show in drawn text, which the stand-in host does not draw.</summary>
        public StatusInt SetProperty(TextStyleProperty property, double value)
        {
            return StatusInt.Success;
        }
    }

    /// <summary>
    /// Walks the DGN libraries that the configuration names. The stand-in has no DGN library
    /// files, so the walk finds none.
    /// </summary>
    public class DgnLibIterator : IEnumerable<DgnFile>
    {
        public DgnLibIterator(DgnLibSelector selector)
        {
        }

        public IEnumerator<DgnFile> GetEnumerator()
        {
            return Enumerable.Empty<DgnFile>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A view window. The stand-in draws nothing, so it carries no state.</summary>
    public class Viewport
    {
    }

    /// <summary>The auxiliary coordinate system of a view; the stand-in's is the identity.</summary>
    public class AuxCoordSys
    {
        public void GetRotation(out DMatrix3d rotation)
        {
            rotation = DMatrix3d.Identity;
        }
    }

    public static class ACSManager
    {
        public static AuxCoordSys GetActive(Viewport viewport)
        {
            return new AuxCoordSys();
        }
    }

    /// <summary>A data point or reset that the host hands to the active tool.</summary>
    public class DgnButtonEvent
    {
        public DPoint3d Point { get; internal set; }
        public Viewport Viewport { get; internal set; }
    }

    public class HitPath
    {
        private readonly Element head;

        internal HitPath(Element head)
        {
            this.head = head;
        }

        public Element GetHeadElement()
        {
            return head;
        }
    }

    /// <summary>Draws elements in views; the stand-in has no views, so nothing is drawn.</summary>
    public class RedrawElems
    {
        public DgnDrawMode DrawMode { get; set; }
        public DrawPurpose DrawPurpose { get; set; }
        public bool SearchDgnAttachments { get; set; }

        public void SetDynamicsViewsFromActiveViewSet(Viewport viewport)
        {
        }

        public void DoRedraw(Element element)
        {
        }
    }

    /// <summary>
    /// Sets an element's symbology. Symbology only shows in drawing, which the stand-in host does
    /// not do, so it is accepted and not kept.
    /// </summary>
    public class ElementPropertiesSetter
    {
        public void SetColor(uint color) { }
        public void SetLinestyle(int styleId, object styleParams) { }
        public void SetWeight(uint weight) { }
        public void SetDisplayPriority(int priority) { }

        public bool Apply(Element element)
        {
            return true;
        }
    }

    /// <summary>
    /// A tool that takes data points. InstallTool makes it the one active tool, cleaning up the
    /// tool it replaces; ExitTool cleans it up and leaves no tool active.
    /// </summary>
    public abstract class DgnElementSetTool
    {
        public enum UsesFence { None, Check, Required }

        public enum UsesSelection { None, Check, Required }

        public enum UsesDragSelect { None, Box, Line }

        private static DgnElementSetTool activeTool;

        public void InstallTool()
        {
            EndActiveTool();
            activeTool = this;
            OnPostInstall();
        }

        /// <summary>Ends the active tool, as starting the host's default command does.</summary>
        internal static void EndActiveTool()
        {
            DgnElementSetTool tool = activeTool;
            activeTool = null;
            tool?.OnCleanup();
        }

        protected virtual void ExitTool()
        {
            if (activeTool == this)
                EndActiveTool();
        }

        protected void BeginDynamics()
        {
        }

        protected void EndDynamics()
        {
        }

        /// <summary>Finds the first element of the active model whose range holds the point.</summary>
        protected HitPath DoLocate(DgnButtonEvent ev, bool newSearch, int complexComponent)
        {
            Element hit = MstnPlatformNET.Session.Instance.GetActiveDgnModel().Elements
                .FirstOrDefault(e => DRange3d.FromPoints(e.Points).Contains(ev.Point));
            return hit == null ? null : new HitPath(hit);
        }

        protected virtual void OnPostInstall() { }
        protected virtual void OnCleanup() { }
        protected virtual void OnRestartTool() { }
        protected virtual void SetupAndPromptForNextAction() { }
        protected virtual bool OnDataButton(DgnButtonEvent ev) { return false; }
        protected virtual bool OnResetButton(DgnButtonEvent ev) { return false; }
        protected virtual void OnDynamicFrame(DgnButtonEvent ev) { }
        protected virtual bool OnModifierKeyTransition(bool wentDown, int key) { return false; }
        protected virtual bool WantAccuSnap() { return false; }
        protected virtual bool WantDynamics() { return false; }
        protected virtual bool NeedAcceptPoint() { return false; }
        protected virtual bool WantAdditionalLocate(DgnButtonEvent ev) { return false; }
        protected virtual UsesFence AllowFence() { return UsesFence.None; }
        protected virtual UsesSelection AllowSelection() { return UsesSelection.None; }
        protected virtual UsesDragSelect AllowDragSelect() { return UsesDragSelect.None; }
        public abstract StatusInt OnElementModify(Element element);
    }
}
