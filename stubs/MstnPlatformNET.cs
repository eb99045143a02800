// Stand-in for MicroStation's SDK (Bentley.MstnPlatformNET), used in place of the real assembly
// where MicroStation is not installed. Only the types and members that PlaceBubbleNote calls are
// here; the undo, key-in, message and AccuDraw calls of a host with no views or user do nothing.
using System;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;

namespace Bentley.MstnPlatformNET
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    public enum UnloadReasons { MdlUnloadDisallowed = 1 }

    public class UnloadedEventArgs : EventArgs
    {
        public UnloadedEventArgs(UnloadReasons unloadKind)
        {
            UnloadKind = unloadKind;
        }

        public UnloadReasons UnloadKind { get; set; }
    }

    public class ModelChangedEventArgs : EventArgs
    {
    }

    public class NewDesignFileEventArgs : EventArgs
    {
    }

    public delegate void ModelChangedEventHandler(AddIn sender, ModelChangedEventArgs eventArgs);

    public delegate void NewDesignFileEventHandler(AddIn sender, NewDesignFileEventArgs eventArgs);

    /// <summary>
    /// The base of an add-in. The host constructs the add-in with its descriptor and calls Run
    /// with the command line; the stand-in host raises no model or file events.
    /// </summary>
    public abstract class AddIn
    {
        protected AddIn(IntPtr mdlDescriptor)
        {
        }

#pragma warning disable 67
        public event ModelChangedEventHandler ModelChangedEvent;
        public event NewDesignFileEventHandler NewDesignFileEvent;
#pragma warning restore 67

        protected abstract int Run(string[] commandLine);

        protected virtual void OnUnloaded(UnloadedEventArgs eventArgs)
        {
        }
    }

    /// <summary>The session: one design file with one active model.</summary>
    public sealed class Session
    {
        private readonly DgnFile activeFile = new DgnFile();
        private readonly DgnModel activeModel = new DgnModel();

        public static Session Instance { get; } = new Session();

        public static Viewport GetActiveViewport()
        {
            return new Viewport();
        }

        public DgnFile GetActiveDgnFile()
        {
            return activeFile;
        }

        public DgnModel GetActiveDgnModel()
        {
            return activeModel;
        }

        public DgnModelRef GetActiveDgnModelRef()
        {
            return activeModel;
        }

        public void StartUndoGroup()
        {
        }

        public void EndUndoGroup()
        {
        }

        /// <summary>Runs a host key-in; the stand-in host has none of its own, so nothing runs.</summary>
        public void Keyin(string keyin)
        {
        }
    }

    public static class AccuSnap
    {
        public static bool SnapEnabled { get; set; }
    }

    [Flags]
    public enum AccuDrawFlags { SetModePolar = 0x0001, Lock_X = 0x0080 }

    public static class AccuDraw
    {
        public enum CompassMode { Polar, Rectangular }

        public static bool Active { get; set; }
        public static CompassMode ActiveCompassMode { get; set; }
        public static DPoint3d Origin { get; set; }

        /// <summary>Locks and modes of the compass, which the stand-in host does not draw.</summary>
        public static void SetContext(AccuDrawFlags flags)
        {
        }

        public static void SetRotationFromXZVectors(DVector3d xVector, DVector3d zVector)
        {
        }
    }

    public enum SnapMode { Nearest = 1, Perpendicular = 5 }

    public static class Settings
    {
        public static SnapMode SnapMode { get; set; }
    }

    public static class Locks
    {
        public static bool AssociationLockEnabled { get; set; }
    }

    /// <summary>Messages to the user; the stand-in host has no user interface to show them.</summary>
    public static class NotificationManager
    {
        public enum MessageBoxType { Ok }

        public enum MessageBoxIconType { Information }

        public static void OpenMessageBox(MessageBoxType type, string message, MessageBoxIconType icon)
        {
        }
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        public static Bentley.Interop.MicroStationDGN.Application ComApp { get; } = new Bentley.Interop.MicroStationDGN.Application();
    }
}
