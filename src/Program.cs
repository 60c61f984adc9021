/*
 * Keeps a single instance running through a named global mutex: a second launch restores and
 * fronts another same-named process's window, then exits. The first runs the Main form only if
 * App.Start returns true, calling App.Stop once the message loop ends.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace TelroLor;

internal static class Program {
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindowAsync(nint hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(nint hWnd);

    [STAThread]
    private static void Main() {
        var mutexId = "Global\\f064f9d4-eb9f-4d02-87b2-c67e8facd3aa";

        using var mutex = new Mutex(false, mutexId);
        // A zero timeout makes WaitOne return at once; false means another process already owns
        // the mutex.
        if (!mutex.WaitOne(0, false)) {
            var current = Process.GetCurrentProcess();
            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            var processes = Process.GetProcessesByName(assemblyName!);

            foreach (var process in processes) {
                // The current process matches the same name, so it is skipped; only the first
                // other match is activated.
                if (current.Id == process.Id) continue;

                var handle = process.MainWindowHandle;

                if (IsIconic(handle))
                    _ = ShowWindowAsync(handle, 9); // SW_RESTORE

                _ = SetForegroundWindow(handle);
                return;
            }

            return;
        }

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        if (App.Start()) {
            Application.Run(new Main());
            App.Stop();
        }
    }
}
