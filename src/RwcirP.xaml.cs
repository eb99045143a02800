/*
 * A single-instance WPF dialog inside MicroStation that takes an integer and, on each OK press,
 * places a parcel bubble cell through an Rwcir instance with that number as its text. OpenWindow
 * creates the only window. Closewindow, Cancel and the title bar all lead to OnClosed, which
 * detaches and disposes the interop helper and sets s_window back to null so a later OpenWindow
 * starts over. Placing does not close the window, so the user can go on entering numbers.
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
    /// Interaction logic for RwcirP.xaml
    /// </summary>
    public partial class RwcirP : Window
    {
        /// <summary>
        /// Holds the open dialog, or null when none is open; OpenWindow only builds a window while
        /// this is null.
        /// </summary>
        private static RwcirP s_window;

        Rwcir PlaceParcelNumber = new Rwcir();
        private BubbleNoteInfo bubbleNoteInfoParcel = new BubbleNoteInfo();
        // This use MicroStation's WPF InteropHelper class to help WPF window/MicroStation MdiForm
        // co-operation. You must Attach your WPF window to MicroStation (see below)
        // in order to use MicroStation's WPF InteropHelper.
        private WPFInteropHelper m_wndHelper;

        /// <summary>
        /// Raised by Closewindow so that OnClosed does not also call StartDefaultCommand. OnClosed
        /// lowers it afterwards, so closing through the title bar still starts the default command.
        /// </summary>
        public static bool _disableClose;
        public RwcirP()
        {
            InitializeComponent();

            // attach the WPF form to MicroStation
            m_wndHelper = new WPFInteropHelper(this);
            m_wndHelper.Attach(AppAddin.MyAddin, true, "Place Parcel Number");
        }

        /// <summary>
        /// Shared end of all close paths: the tool status is reset first, the helper is released,
        /// and the singleton reference goes last.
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
            // If the dialog already exists this call returns without showing or refocusing it.
            if (null == s_window)
            {
                s_window = new RwcirP();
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
            textBox.Focus();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Assigned on each press ahead of the parse, so the reused info object carries the
            // parcel cell name whatever happened before.
            bubbleNoteInfoParcel.BubbleCellname = PlaceBubbleNote.Properties.Resources.RwcirP_Cellname;
            if (textBox.Text != null)
            {
                int intValue;
                // Any value in Int32 range passes, zero and negatives too, and spaces around it
                // are allowed; "12a" or "1e3" fail.
                bool result = Int32.TryParse(textBox.Text, out intValue);

                if (!result)
                {
                    // The failure path empties the box and brings the window back to the front for
                    // a new entry.
                    NotificationManager.OpenMessageBox
                        (NotificationManager.MessageBoxType.Ok, "Valid Entries Are Integers", NotificationManager.MessageBoxIconType.Information);
                    AppAddin.ComApp.CommandState.StartDefaultCommand();
                    textBox.Text = null;
                    textBox.Focus();
                    s_window.Activate();
                    return;
                }
                else
                {
                    // The typed text itself goes into Code1, not the parsed number, so formatting
                    // such as leading zeros survives onto the cell.
                    bubbleNoteInfoParcel.Code1 = textBox.Text;
                    PlaceParcelNumber.InstallNewInstance(bubbleNoteInfoParcel, PlaceBubbleNote.Properties.Resources.cellib_SurveyMacros);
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
        public void ChangeTextboxText()
        {

            // Sets the text on the static window from ParcelIncrement.ParcelNum. With no dialog
            // open s_window is null and this throws.
            s_window.textBox.Text = ParcelIncrement.ParcelNum.ToString();
        }

        public void GetFocus()
        {
            textBox.Focus();
        }

    }
}
