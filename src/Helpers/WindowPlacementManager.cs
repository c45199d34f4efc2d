/*
 * Saves and restores a window's Win32 placement (show state, normal bounds, minimized and
 * maximized positions) as XML text in an application setting named by the caller. The placement
 * comes from GetWindowPlacement and is serialized with XmlSerializer. On restore it is
 * deserialized, patched and passed to SetWindowPlacement. SetupWindowPlacement wires the pair to
 * the window's events. Loaded restores the placement or, when that returns false, docks the window
 * at the top-right of the work area. Closing saves it. Failures in either method show a message
 * box instead of throwing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace SwatLauncher.Helpers
{
    public static class WindowPlacementManager
    {
        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// Sequential layout keeps field order identical to the native struct; XmlSerializer writes
        /// the public fields.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        public static void SaveWindowPlacement(Window window, string settingName)
        {
            try
            {
                WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                // Needs a valid handle, so this must run before the window is destroyed, as it
                // does from Closing.
                GetWindowPlacement(hwnd, out placement);

                // Convert placement info to string and save
                XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));
                using (StringWriter writer = new StringWriter())
                {
                    serializer.Serialize(writer, placement);
                    // The setting name must already be defined in the application's settings.
                    Properties.Settings.Default[settingName] = writer.ToString();
                }
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to save window placement: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static bool RestoreWindowPlacement(Window window, string settingName)
        {
            try
            {
                // A missing or non-string value yields null; empty then returns false so the
                // caller can choose its own position.
                string placementXml = Properties.Settings.Default[settingName] as string;
                if (string.IsNullOrEmpty(placementXml))
                    return false;

                XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));
                WINDOWPLACEMENT placement;
                using (StringReader reader = new StringReader(placementXml))
                {
                    placement = (WINDOWPLACEMENT)serializer.Deserialize(reader);
                }

                // Length is set to the marshalled struct size for the API call, and flags are
                // cleared rather than taken from storage.
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                placement.flags = 0;
                // showCmd 2 is SW_SHOWMINIMIZED and is turned into 1 (SW_SHOWNORMAL), so a window
                // saved while minimized reopens normally; other states such as maximized are kept.
                placement.showCmd = (placement.showCmd == 2) ? 1 : placement.showCmd; // Don't start minimized

                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                // A false result from the API also triggers the top-right fallback in
                // SetupWindowPlacement.
                return SetWindowPlacement(hwnd, ref placement);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to restore window placement: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        public static void SetupWindowPlacement(Window window, string settingName)
        {
            window.Loaded += (sender, e) =>
            {
                if (!RestoreWindowPlacement(window, settingName))
                {
                    // If no saved placement, position in top right
                    var workArea = SystemParameters.WorkArea;
                    // Aligns the window's right edge with the work area's right edge, using its
                    // declared Width.
                    window.Left = workArea.Right - window.Width;
                    window.Top = workArea.Top;
                }
            };

            window.Closing += (sender, e) =>
            {
                SaveWindowPlacement(window, settingName);
            };
        }
    }
}
