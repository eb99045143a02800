/*
 * A single-instance WPF dialog, hosted in MicroStation, that accepts a number from 1 to 36,
 * derives three more numbers from it with CorNum, and places a seccor cell holding all four
 * through a PlaceCell instance. Building the window first calls
 * GlobalSettings.CloseAllBubbleToolWindows. OpenWindow creates the single window, and each close
 * path ends in OnClosed, which releases the host helper and clears the static reference. The
 * window stays open after each placement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PlaceBubbleNote;
using Bentley.MstnPlatformNET.WPF;
using PlaceBubbleNote.Properties;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace PlaceBubbleNote
{
    /// <summary>
    /// Interaction logic for Seccor.xaml
    /// </summary>
    public partial class Seccor : Window
    {
        /// <summary>
        /// The open dialog, or null when none is open; OpenWindow creates a window only while this
        /// is null.
        /// </summary>
        private static Seccor s_window;

        PlaceCell PlaceCellSeccor = new PlaceCell();
        private BubbleNoteInfo bubbleNoteInfoSecc = new BubbleNoteInfo();
        // This use MicroStation's WPF InteropHelper class to help WPF window/MicroStation MdiForm
        // co-operation. You must Attach your WPF window to MicroStation (see below)
        // in order to use MicroStation's WPF InteropHelper.
        private WPFInteropHelper m_wndHelper;

        /// <summary>
        /// Closewindow sets this so OnClosed skips StartDefaultCommand, which Closewindow then runs
        /// itself. OnClosed resets it, so a close from the title bar restarts the default command
        /// exactly once.
        /// </summary>
        public static bool _disableClose;
        public Seccor()
        {
            GlobalSettings.CloseAllBubbleToolWindows();
            InitializeComponent();

            // attach the WPF form to MicroStation
            m_wndHelper = new WPFInteropHelper(this);
            m_wndHelper.Attach(AppAddin.MyAddin, true, "Place Note Seccor");
        }

        /// <summary>
        /// Every close path ends here. It resets the tool status, detaches and disposes the helper,
        /// then clears s_window so OpenWindow can build a new window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;
            if (!_disableClose)
                AppAddin.ComApp.CommandState.StartDefaultCommand();
            _disableClose = false;
            base.OnClosed(e);
            m_wndHelper.Detach();
            m_wndHelper.Dispose();
            s_window = null;
        }

        /// <summary>
        /// Open a singleton instance of this dialog.
        /// </summary>
        /// <param name="unparsed"></param>
        public static void OpenWindow(String unparsed)
        {
            // Calling this while the dialog is open does nothing, not even a refocus.
            if (null == s_window)
            {
                s_window = new Seccor();
                s_window.Show();
                AppAddin.ComApp.CommandState.StartDefaultCommand();
                s_window.GetFocus();
                
            }
        }

        /// <summary>
        /// Close the singleton instance of this dialog.
        /// </summary>
        public static void Closewindow()
        {
            if (null != s_window && !_disableClose)
            {
                _disableClose = true;
                s_window.Close();
                GlobalSettings.toolstatus = GlobalSettings.Toolstatus.bmd_unkown;
                AppAddin.ComApp.CommandState.StartDefaultCommand();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            bubbleNoteInfoSecc.BubbleCellname = "seccor";
            if (textBox.Text != null)
            {
                int intValue;
                // Two checks share one message. The parse rejects non-integers, and the range
                // check below rejects integers outside 1 to 36, so CorNum only receives a value
                // that one of its cases handles.
                bool result = Int32.TryParse(textBox.Text, out intValue);

                if (!result)
                {
                    NotificationManager.OpenMessageBox(NotificationManager.MessageBoxType.Ok, "Valid Entries Are Numbers 1 to 36", NotificationManager.MessageBoxIconType.Information);
                    AppAddin.ComApp.CommandState.StartDefaultCommand();
                    textBox.Text = null;
                    textBox.Focus();
                    s_window.Activate();                 
                    return;
                }
                else if (Convert.ToInt32(textBox.Text) < 1 || Convert.ToInt32(textBox.Text) > 36)
                {
                    NotificationManager.OpenMessageBox(NotificationManager.MessageBoxType.Ok, "Valid Entries Are Numbers 1 to 36", NotificationManager.MessageBoxIconType.Information);
                    AppAddin.ComApp.CommandState.StartDefaultCommand();
                    textBox.Text = null;
                    textBox.Focus();
                    s_window.Activate();
                    return;
                }
                else
                {
                    // SNum[0] receives the raw text. CorNum must run before placement, because it
                    // fills SNum[1] to SNum[3] from SNum[0].
                    bubbleNoteInfoSecc.SNum[0] = textBox.Text;
                    CorNum();
                    PlaceCellSeccor.InstallNewInstance(bubbleNoteInfoSecc, PlaceBubbleNote.Properties.Resources.cellib_SurveyMacros);

                }
            }
        }

        private void CANCEL_Click(object sender, RoutedEventArgs e)
        {
            Closewindow();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {

        }
        /// <summary>
        /// Treats 1 to 36 as a 6-by-6 grid filled back and forth by rows. 1 to 6 form the first
        /// row; 7 to 12 form the second, running the other way so that 7 sits under 6 and 12 under
        /// 1; the pattern repeats down to 31 to 36. Each switch takes one step from the previous
        /// number, so SNum[0] to SNum[3] form a 2-by-2 block of the grid. Example: 14 gives 15,
        /// then 22, then 23.
        /// </summary>
        public void CorNum()
        {
            // Step one moves one column toward the 6/7 edge, wrapping to the other end of the same
            // row, so 6 becomes 1 and 7 becomes 12. A value outside 1 to 36 matches no case and
            // leaves SNum[1] unchanged.
            switch (Convert.ToInt32(bubbleNoteInfoSecc.SNum[0]))
            {
                case 7:
                case 19:
                case 31:
                    bubbleNoteInfoSecc.SNum[1] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[0]) + 5);
                    break;
                case 6:
                case 18:
                case 30:
                    bubbleNoteInfoSecc.SNum[1] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[0]) - 5);
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case int n when (n >= 13 && n <= 17):
                case int o when (o >= 25 && o <= 29):
                    bubbleNoteInfoSecc.SNum[1] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[0]) + 1);
                    break;
                case int p when (p >= 8 && p <= 12):
                case int q when (q >= 20 && q <= 24):
                case int qr when (qr >= 32 && qr <= 36):
                    bubbleNoteInfoSecc.SNum[1] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[0]) - 1);
                    break;
            }
            // Step two moves to the same column one row down. Each case adds the gap between those
            // two numbers, for example 2 + 9 = 11 and 15 + 7 = 22. The bottom row wraps to the
            // top: 7 - (n - 30) maps 31 to 6 and 36 to 1.
            switch (Convert.ToInt32(bubbleNoteInfoSecc.SNum[1]))
            {
                case 1:
                case 7:
                case 13:
                case 19:
                case 25:
                    bubbleNoteInfoSecc.SNum[2] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[1]) + 11);
                    break;
                case 2:
                case 8:
                case 14:
                case 20:
                case 26:
                    bubbleNoteInfoSecc.SNum[2] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[1]) + 9);
                    break;
                case 3:
                case 9:
                case 15:
                case 21:
                case 27:
                    bubbleNoteInfoSecc.SNum[2] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[1]) + 7);
                    break;
                case 4:
                case 10:
                case 16:
                case 22:
                case 28:
                    bubbleNoteInfoSecc.SNum[2] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[1]) + 5);
                    break;
                case 5:
                case 11:
                case 17:
                case 23:
                case 29:
                    bubbleNoteInfoSecc.SNum[2] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[1]) + 3);
                    break;
                case 6:
                case 12:
                case 18:
                case 24:
                case 30:
                    bubbleNoteInfoSecc.SNum[2] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[1]) + 1);
                    break;
                case int n when (n >= 31 && n <= 36):
                    bubbleNoteInfoSecc.SNum[2] = Convert.ToString(7 - (Convert.ToInt32(bubbleNoteInfoSecc.SNum[1]) - 30));
                    break;

            }
            // Step three moves one column back toward the 1/12 edge, wrapping at the row end, so 1
            // becomes 6 and 12 becomes 7. A full wrapped trace starting from 6 runs 6, 1, 12, 7.
            switch (Convert.ToInt32(bubbleNoteInfoSecc.SNum[2]))
            {
                case int n when (n >= 2 && n <= 6):
                case int o when (o >= 14 && o <= 18):
                case int p when (p >= 26 && p <= 30):
                    bubbleNoteInfoSecc.SNum[3] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[2]) - 1);
                    break;
                case int q when (q >= 7 && q <= 11):
                case int qr when (qr >= 19 && qr <= 23):
                case int r when (r >= 31 && r <= 35):
                    bubbleNoteInfoSecc.SNum[3] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[2]) + 1);
                    break;
                case int n when (n == 1 || n == 13 || n == 25):
                    bubbleNoteInfoSecc.SNum[3] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[2]) + 5);
                    break;
                case int n when (n == 12 || n == 24 || n == 36):
                    bubbleNoteInfoSecc.SNum[3] = Convert.ToString(Convert.ToInt32(bubbleNoteInfoSecc.SNum[2]) - 5);
                    break;
                default:
                    break;
            }
        }

        public void GetFocus()
        {
            textBox.Focus();
        }

    }
}
