/*
 * Runs the RECOVERALL command: it confirms with the user, asks for a drawing, recovers and saves
 * that host drawing through RecoverEngine, then recovers every xref the engine found and shows the
 * result in a report dialog. The engine is created before the file prompt, so the system-variable
 * changes it makes are in effect for the whole command and are undone when the using block ends.
 * The host's outcome is kept in XrefHostError and also under the host's path in XrefFullPaths. The
 * xrefs' outcomes are stored under their own paths, and the report dialog reads both.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Graphics = System.Drawing;
using WinSysColors = System.Drawing.SystemColors;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

#pragma warning disable 0618  // disable "x is obsolete" warnings
namespace Autodesk.AutoCAD.RecoverAll
{
	/// <summary>
	/// The Commands class.
	/// </summary>
	/// 
	public class Commands
	{
		/// <summary>
		/// Task dialog callback: when the verification checkbox is toggled (notification 8), button
		/// 1002 is enabled only while the box is unchecked. Returning false leaves the notification
		/// to the dialog's normal handling.
		/// </summary>
		private bool RecoverAllTaskDialogCallback(ActiveTaskDialog taskDialog, TaskDialogCallbackArgs args, object mpCallbackData)
		{
			if (args.Notification == TaskDialogNotification.VerificationClicked)
				taskDialog.EnableButton(1002, !args.VerificationFlagChecked);
			return (false);
		}


		/// <summary>
		/// Registered with CommandFlags.Session, so the command runs in the application context
		/// rather than inside one document.
		/// </summary>
		[CommandMethod("AcRecoverAll", "RECOVERALL", "RECOVERALL", CommandFlags.Session, "RECOVERALL")]

		public void RecoverAll()
		{
			// The confirmation dialog appears only when the editor is not limited to the command
			// line; otherwise the command goes straight to the file prompt.
			if (!Application.DocumentManager.MdiActiveDocument.Editor.UseCommandLineInterface)
			{
				int b = 0;
				

				TaskDialog td = TaskDialog.CreateFromFile(
					AcadTaskDialogs.Source(),
					AcadTaskDialogs.RecoverAllWarning,
					null);
				td.Callback = new TaskDialogCallback(RecoverAllTaskDialogCallback);


				// With no current host application services the dialog has no owner window;
				// otherwise it is owned by the main window.
				if (HostApplicationServices.Current == null)
				{
					b = td.Show(null); 
				}
				else
				{
					b = td.Show(Application.MainWindow.Handle); 
				}

				// Only a result of 1001 lets the command continue; any other button ends it here.
				if (b != 1001) // Cancel button
					return;
			}

			// RecoverEngine is created in 'using' statement, so it will be disposed by the end of procedure
			using (RecoverEngine theEngine = new RecoverEngine())
			{
				Document recoveredDoc = null;
				bool recoveredReadOnly = false;
				Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

				PromptOpenFileOptions pof = new PromptOpenFileOptions(LocalResources.SelectFile);
				pof.DialogCaption = LocalResources.SelectFile;
				pof.Filter = LocalResources.dwgFilter;
				pof.FilterIndex = 0;

				// userCancel becomes true only once an existing file is chosen, and that ends the
				// loop. Esc returns at once. A path that does not exist shows a message and
				// prompts again, and any other status prompts again silently.
				bool userCancel = false;
				do
				{
					PromptFileNameResult pr = ed.GetFileNameForOpen(pof);

					// handle esc case
					if (pr.Status == PromptStatus.Cancel)
						return;

					// Don't leave this do..while loop unless we get 
					// an existing file selected or an escape

					if (pr.Status == PromptStatus.OK)
					{
						// Only need to check if the file exists.  If the file existed
						// we must have proper permissions or GetFileNameForOpen would have failed.
						FileInfo fi = new FileInfo(pr.StringResult);

						if (fi.Exists) // file existed
						{
							theEngine.XrefHostPath = pr.StringResult;
							userCancel = true;
							// A read-only host is flagged before it is opened; the check at the
							// next step decides whether this flag survives.
							if (fi.IsReadOnly)
								theEngine.XrefHostError = LocalResources.HostReadOnlyError;
						}
						else
							MessageBox.Show(
								String.Format(LocalResources.FileNotFound, pr.StringResult),
								LocalResources.SelectFile,
								MessageBoxButtons.OK,
								MessageBoxIcon.Exclamation);
					}
				} while (!userCancel);


				if (theEngine.XrefHostPath.Length > 0)
				{
					string hostError;
					// OpenAndRecover returns false only when the opened document is read-only, so
					// recoveredReadOnly is true for a writable host.
					recoveredReadOnly = theEngine.OpenAndRecover(
						theEngine.XrefHostPath,
						out recoveredDoc,
						out hostError);

					// If opening raised no error but the file was flagged read-only at selection,
					// that message is stored under the host path. Because the entry is non-null,
					// FindXrefPaths will not replace it and RecoverAllXrefs will skip it.
					// Otherwise the open error, which may be null, replaces the earlier flag.
					if ((hostError == null) && (theEngine.XrefHostError != null))
					{
						theEngine.XrefFullPaths[theEngine.XrefHostPath] =
							LocalResources.HostReadOnlyError;
					}
					else
					{
						theEngine.XrefHostError = hostError;
					}

					if (recoveredDoc != null)
					{
						// Must run while the host is still open, because it reads the host's xref
						// graph.
						int totalXrefCount = theEngine.FindXrefPaths(recoveredDoc);

						if (recoveredReadOnly)
						{
							// The host drawing was recovered and is not read only.
							// Save it now, so that a save failure is recorded as the
							// host error before its xrefs are recovered.
							if (!theEngine.SaveDocument(recoveredDoc,
								theEngine.XrefHostPath))
							{
								// A save failure is appended to an existing host message on a new
								// line, or becomes the message itself. It is then copied into
								// XrefHostError for the report.
								if ((hostError != null) && (hostError.Length > 0))
									theEngine.XrefFullPaths[theEngine.XrefHostPath] =
										theEngine.XrefFullPaths[theEngine.XrefHostPath]
										+ "\n" + LocalResources.DrawingSaveError;
								else
									theEngine.XrefFullPaths[theEngine.XrefHostPath] =
										LocalResources.DrawingSaveError;
								theEngine.XrefHostError = theEngine.XrefFullPaths[theEngine.XrefHostPath];
							}
						}

						// The host is closed without keeping changes only when it has no error; a
						// failed host stays open for the user.
						if (theEngine.XrefHostError == null)
							recoveredDoc.CloseAndDiscard();

						if (totalXrefCount > 0)
							theEngine.RecoverAllXrefs();

						// destroy now, CloseAndDiscard() closes the document, but the progressDialog will remain
						// until 'theEngine.*Dispose*()' method is called .
						theEngine.ProgressDialog.Close();
					}

					// The report dialog reads the engine's host error and xref table after all
					// recovery has finished.
					ReportLogDialog rpt = new ReportLogDialog();
					if (rpt != null)
					{
						rpt.RecoverInformation = theEngine;
						Application.ShowModalDialog(rpt);
					}
				}
			}
		}


		/// <summary>
		/// LISP entry point; it ignores its arguments and runs the same command body.
		/// </summary>
		[LispFunction("RECOVERALL", "RECOVERALL")]
		public void RecoverAllFunc(ResultBuffer args)
		{
			// No args.
			RecoverAll();
		}
	}
}
