/*
 * Start of the settings program (written for the build; nothing started it): the first argument picks the
 * launcher (export, import, migrate, reset), the switch /skipacadcheck skips the check that the CAD program
 * is not running (export, import, migrate), and the launcher's result is the exit code. Under a display,
 * the lines of standard input answer the dialogs and the migration window (the host stand-in's dialog driver).
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ImportExportSettings;
using Autodesk.AutoCAD.Migration;
using Autodesk.AutoCAD.ResetSettings;

namespace Autodesk.AutoCAD.ValraTro
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            bool skip = args.Skip(1).Any(a => a.Equals("/skipacadcheck", StringComparison.OrdinalIgnoreCase));
            FeatureLauncher launcher;
            switch (args.Length > 0 ? args[0].ToLowerInvariant() : "")
            {
                case "export": launcher = new ExportSettingsLauncher(skip); break;
                case "import": launcher = new ImportSettingsLauncher(skip); break;
                case "migrate": launcher = new ReleaseToReleaseMigrationLauncher(skip); break;
                case "reset": launcher = new ResetSettingsLauncher(); break;
                default:
                    Console.Error.WriteLine("usage: ValraTro export|import|migrate|reset [/skipacadcheck]");
                    return 1;
            }
            Hosting.DialogDriver.AddFileNameSetter();
            Hosting.DialogDriver.Ensure();
            Hosting.DialogDriver.DriveWindows(form => form is MainForm);
            return launcher.Launch();
        }
    }
}
