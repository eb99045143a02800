// Stand-in for MicroStation's SDK (Bentley.Interop.MicroStationDGN, the COM object model), used in
// place of the real interop assembly where MicroStation is not installed. Only the types and
// members that PlaceBubbleNote calls are here; prompts, messages and redraws do nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bentley.MstnPlatformNET;

namespace Bentley.Interop.MicroStationDGN
{
    public enum MsdConversionMode { msdConversionModeAlways = 1 }

    public enum MsdStatusBarArea { msdStatusBarAreaLeft = 0 }

    public enum MsdDrawingMode { msdDrawingModeNormal = 0, msdDrawingModeTemporary = 2 }

    public enum MsdTextJustification { msdTextJustificationLeftTop = 0, msdTextJustificationLeftCenter = 1 }

    public enum MsdTextNodeLineSpacingType { msdTextNodeLineSpacingTypeExact = 0 }

    public struct Point3d
    {
        public double X, Y, Z;
    }

    public struct Matrix3d
    {
        public Point3d RowX, RowY, RowZ;
    }

    /// <summary>
    /// The host application. Cell libraries are the ones the host puts in CellLibraries, keyed by
    /// file name; attaching any other name fails as a missing file does.
    /// </summary>
    public class Application
    {
        public static readonly Dictionary<string, CellElement[]> CellLibraries = new Dictionary<string, CellElement[]>(StringComparer.OrdinalIgnoreCase);

        private CellElement[] attachedLibrary;

        public CommandState CommandState { get; } = new CommandState();
        public Settings ActiveSettings { get; } = new Settings();
        public DesignFile ActiveDesignFile { get; } = new DesignFile();
        public ModelReference ActiveModelReference { get; } = new ModelReference();
        public bool IsCellLibraryAttached => attachedLibrary != null;
        public int CurrentGraphicGroup { get; private set; } = 1;

        public void ShowCommand(string command) { }
        public void ShowPrompt(string prompt) { }
        public void ShowError(string message) { }
        public void ShowTempMessage(MsdStatusBarArea area, string message, string detailedMessage = null) { }

        public void AttachCellLibrary(string libraryName, MsdConversionMode convertFromV7 = default(MsdConversionMode))
        {
            CellElement[] cells;
            if (!CellLibraries.TryGetValue(libraryName, out cells))
                throw new FileNotFoundException("Cell library not found", libraryName);
            attachedLibrary = cells;
        }

        public void DetachCellLibrary()
        {
            attachedLibrary = null;
        }

        public CellInformationEnumerator GetCellInformationEnumerator(bool includeSharedCells, bool includeLibraryCells)
        {
            return new CellInformationEnumerator((attachedLibrary ?? new CellElement[0]).Select(c => c.Name));
        }

        public int UpdateGraphicGroupNumber()
        {
            return ++CurrentGraphicGroup;
        }

        /// <summary>Rotation by the angle in radians about axis 0 (X), 1 (Y) or 2 (Z).</summary>
        public Matrix3d Matrix3dFromAxisAndRotationAngle(int axis, double radians)
        {
            var m = new double[3, 3];
            int b = (axis + 1) % 3, c = (axis + 2) % 3;
            m[axis, axis] = 1;
            m[b, b] = m[c, c] = Math.Cos(radians);
            m[b, c] = -Math.Sin(radians);
            m[c, b] = Math.Sin(radians);
            Func<int, Point3d> row = i => new Point3d { X = m[i, 0], Y = m[i, 1], Z = m[i, 2] };
            return new Matrix3d { RowX = row(0), RowY = row(1), RowZ = row(2) };
        }

        /// <summary>A copy of the named cell of the attached library.</summary>
        public CellElement CreateCellElement2(string cellName, ref Point3d origin, ref Point3d scale, bool trueScale, ref Matrix3d rotation)
        {
            CellElement cell = (attachedLibrary ?? new CellElement[0]).FirstOrDefault(c => string.Equals(c.Name, cellName, StringComparison.OrdinalIgnoreCase));
            if (cell == null)
                throw new ArgumentException("Cell not found in the attached cell library: " + cellName);
            return (CellElement)cell.Copy();
        }

        public TextElement CreateTextElement1(Element template, string text, ref Point3d origin, ref Matrix3d rotation)
        {
            return new TextElement(text);
        }

        public PropertyHandler CreatePropertyHandler(Element element)
        {
            return new PropertyHandler(element);
        }
    }

    public class CommandState
    {
        /// <summary>Ends the active tool, which leaves the host's default command running.</summary>
        public void StartDefaultCommand()
        {
            Bentley.DgnPlatformNET.DgnElementSetTool.EndActiveTool();
        }
    }

    public class Settings
    {
        public bool AnnotationScaleEnabled { get; set; }
        public double Angle { get; set; }
        public TextStyle TextStyle { get; set; } = new TextStyle();
    }

    public class TextStyle
    {
        public MsdTextJustification Justification { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public MsdTextNodeLineSpacingType NodeLineSpacingType { get; set; }
        public double NodeLineSpacing { get; set; }
    }

    public class DesignFile
    {
        public TextStyles TextStyles { get; } = new TextStyles();
    }

    /// <summary>The text styles of the active design file.</summary>
    public class TextStyles
    {
        /// <summary>The named style, or null when the active file has none of that name.</summary>
        public TextStyle Find(string name, object defaultStyle)
        {
            bool found = Session.Instance.GetActiveDgnFile().GetTextStyles().Any(s => s.Name == name);
            return found ? new TextStyle() : null;
        }
    }

    /// <summary>
    /// The active model as the COM object model sees it. Elements added here are kept here; an ID
    /// of an element that the .NET API added finds a handle to that element.
    /// </summary>
    public class ModelReference
    {
        private readonly List<Element> elements = new List<Element>();

        public void AddElement(Element element)
        {
            element.ID = Session.Instance.GetActiveDgnModel().NextElementId();
            elements.Add(element);
        }

        public Element GetElementByID(ref long id)
        {
            long wanted = id;
            Element found = elements.FirstOrDefault(e => e.ID == wanted);
            if (found == null && Session.Instance.GetActiveDgnModel().GetGraphicElements().Any(e => e.ElementId == wanted))
                found = new Element { ID = wanted };
            if (found == null)
                throw new ArgumentException("No element with ID " + wanted);
            return found;
        }
    }

    public class Element
    {
        internal long ID;

        public int GraphicGroup { get; set; }
        public short Color { get; set; }

        /// <summary>Writes the element back to its model; the model holds this object already.</summary>
        public void Rewrite() { }

        public void Redraw(MsdDrawingMode drawMode) { }

        public bool IsTextElement() => this is TextElement;
        public TextElement AsTextElement() => (TextElement)this;
        public bool IsTextNodeElement() => this is TextNodeElement;
        public TextNodeElement AsTextNodeElement() => (TextNodeElement)this;

        internal virtual Element Copy()
        {
            var copy = (Element)MemberwiseClone();
            copy.ID = 0;
            return copy;
        }
    }

    public class TextElement : Element
    {
        public TextElement(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
        public TextStyle TextStyle { get; set; }
    }

    /// <summary>A text node: lines of text, numbered from 1.</summary>
    public class TextNodeElement : Element
    {
        private List<string> lines;

        public TextNodeElement(params string[] lines)
        {
            this.lines = lines.ToList();
        }

        public string get_TextLine(int lineNumber) => lines[lineNumber - 1];

        public void set_TextLine(int lineNumber, string text)
        {
            lines[lineNumber - 1] = text;
        }

        internal override Element Copy()
        {
            var copy = (TextNodeElement)base.Copy();
            copy.lines = lines.ToList();
            return copy;
        }
    }

    /// <summary>
    /// A named cell holding its component elements, walked with MoveToNextElement. A walk that
    /// has passed the last component starts again from the first.
    /// </summary>
    public class CellElement : Element
    {
        private List<Element> components;
        private int current = -1;

        public CellElement(string name, params Element[] components)
        {
            Name = name;
            this.components = components.ToList();
        }

        public string Name { get; }

        public bool MoveToNextElement(bool enterComplexElements)
        {
            current++;
            if (current < components.Count)
                return true;
            current = -1;
            return false;
        }

        public bool MoveToNextElement(bool enterComplexElements, ref int newDepth)
        {
            newDepth = 0;
            return MoveToNextElement(enterComplexElements);
        }

        public Element CopyCurrentElement() => components[current].Copy();

        public void ReplaceCurrentElement(Element element)
        {
            components[current] = element;
        }

        public void DeleteCurrentElement()
        {
            components.RemoveAt(current--);
        }

        internal override Element Copy()
        {
            var copy = (CellElement)base.Copy();
            copy.components = components.Select(c => c.Copy()).ToList();
            copy.current = -1;
            return copy;
        }
    }

    /// <summary>
    /// Sets an element's annotation properties. The stand-in host does no annotation scaling, so
    /// it accepts them and keeps none.
    /// </summary>
    public class PropertyHandler
    {
        internal PropertyHandler(Element element)
        {
        }

        public bool SelectByAccessString(string accessString)
        {
            return true;
        }

        public bool SetValue(ref object value)
        {
            return true;
        }
    }

    public class CellInformation
    {
        internal CellInformation(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class CellInformationEnumerator
    {
        private readonly IEnumerator<string> names;

        internal CellInformationEnumerator(IEnumerable<string> names)
        {
            this.names = names.ToList().GetEnumerator();
        }

        public CellInformation Current => new CellInformation(names.Current);

        public bool MoveNext() => names.MoveNext();
    }
}
