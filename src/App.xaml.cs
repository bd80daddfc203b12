/*
 * Lets only one copy of the program run. When the constructor finds another process with the same
 * name, it brings that process's main window to the front and reports through
 * ValroBexUtils.SendMessageToSelf whether a restore was needed. The new instance then asks to shut
 * down, and in every case the Process objects are disposed afterwards.
 */
using System.Diagnostics;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace VelbeMex
{
    public partial class App : Application
    {
        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool IsIconic(IntPtr windowHandle);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool ShowWindowAsync(IntPtr windowHandle, int cmdShow);

        [DllImport("User32.dll", SetLastError = true)]
        private static extern bool SetForegroundWindow(IntPtr windowHandle);

        /// <summary>
        /// Win32 ShowWindow command that restores a minimized window; the two message codes below
        /// go to SendMessageToSelf as given.
        /// </summary>
        private const int SW_RESTORE = 9;
        private const int WM_UIALREADYSHOW = 31;
        private const int WM_UISHOW = 32;

        private App()
        {
            Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            // The count includes this process, so two running copies give a length of 2 and enter
            // this branch; a single copy gives 1 and skips it.
            if (processes.Length > 1)
            {
                // The list also contains this process, whose main window does not exist yet at
                // this point; it is skipped.
                foreach (Process process in processes)
                {
                    if (process.Id == Process.GetCurrentProcess().Id)
                        continue;
                    IntPtr windowHandle = process.MainWindowHandle;
                    // Restores and focuses when the window is minimized or the process name
                    // contains "ObdeVo", and sends WM_UISHOW.
                    if (IsIconic(windowHandle) || process.ProcessName.Contains("ObdeVo"))
                    {
                        ShowWindowAsync(windowHandle, SW_RESTORE);
                        SetForegroundWindow(windowHandle);
                        ValroBexUtils.SendMessageToSelf(WM_UISHOW);
                    }
                    else
                    {
                        // The window is already showing, so it only gets focus and
                        // WM_UIALREADYSHOW is sent.
                        SetForegroundWindow(windowHandle);
                        ValroBexUtils.SendMessageToSelf(WM_UIALREADYSHOW);
                    }
                }
                //:: Exit application.
                Application.Current.Shutdown();
            }
            // Shutdown returns normally, so execution reaches this loop whether or not another
            // instance was found.
            foreach (Process process in processes)
                process.Dispose();
        }
    }
}
