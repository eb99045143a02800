// Stand-in for MicroStation's SDK (Bentley.MstnPlatformNET.WPF), used in place of the real
// assembly where MicroStation is not installed. The stand-in host has no main window, so a WPF
// window stays a plain top-level window.
using System;
using System.Windows;

namespace Bentley.MstnPlatformNET.WPF
{
    public class WPFInteropHelper : IDisposable
    {
        public WPFInteropHelper(Window window)
        {
        }

        public void Attach(AddIn addIn, bool singleton, string title)
        {
        }

        public void Detach()
        {
        }

        public void Dispose()
        {
        }
    }
}
