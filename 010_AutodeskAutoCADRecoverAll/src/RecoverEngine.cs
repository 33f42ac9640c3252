/*
 * Recovers a host drawing and its xrefs and records one message per drawing. The constructor saves
 * SDI, AUDITCTL and ISAVEBAK, sets them to 0, 1 and 1, turns on recover-all mode and creates the
 * progress dialog; Dispose restores those values. The required order of calls is OpenAndRecover on
 * the host, then FindXrefPaths on the open host document, then RecoverAllXrefs. xrefPaths_ maps
 * each drawing path to its error text. A null value means the drawing has not been tried and no
 * problem is known, and only those entries are opened by RecoverAllXrefs. The caller reads
 * XrefFullPaths and XrefHostError afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;

#pragma warning disable 0618  // disable "x is obsolete" warnings
namespace Autodesk.AutoCAD.RecoverAll
{
	/// <summary>
	/// Recovers a host drawing and its xrefs.
	/// </summary>
	/// 
	internal class RecoverEngine:IDisposable
	{
		// Xref paths and their errors
		private Dictionary<string, string> xrefPaths_ = null;

		/// <summary>
		/// Values read before they are changed; Dispose restores only those that differed from the
		/// value forced here.
		/// </summary>
		private short sdiMode_;
		private short auditCtl_;
		private short iSaveBak_;

		// The host drawing and its error.
		private string xrefHostPath_;
		private string xrefHostError_;

		//Progress dialog added
		private ProgressDialog progressDialog_ = null;

		/// <summary>
		/// RecoverAllXrefs attaches ProgressDialog.UpdateProgress to this event before it loops.
		/// </summary>
		public event ResponseDelegate progressEvent;

		public string XrefHostPath { get { return xrefHostPath_; ; } set { xrefHostPath_ = value; } }
		public string XrefHostError { get { return xrefHostError_; } set { xrefHostError_ = value; } }
		public Dictionary<string, string> XrefFullPaths { get { return xrefPaths_; } }

		/// <summary>
		/// Static, so it is shared by every engine. It is set by the progress dialog's Cancel
		/// button and reset at the start of RecoverAllXrefs.
		/// </summary>
		public static bool isCancel = false;
		public ProgressDialog ProgressDialog { get { return progressDialog_; } }

		/// <summary>
		/// Construct an instance of the RecoverEngine.
		/// </summary>

		public RecoverEngine()
		{
			// Initialize the xref table.
			xrefPaths_ = new Dictionary<string, string>();

			//We need to set SDI mode to '0'
			//Because we can't suspend the recover command at the same time open a few Non-TILEMODE=1 drawings at the same time
			sdiMode_ = (short)Application.GetSystemVariable("SDI");
			// Each variable is written only when it differs, which lets Dispose use the same test
			// to know what to undo.
			if (sdiMode_ != 0)
				Application.SetSystemVariable("SDI", 0);

			//We need to turn AUDITCTL clean to '1'.
			auditCtl_ = (short)Application.GetSystemVariable("AUDITCTL");
			if (auditCtl_ != 1)
				Application.SetSystemVariable("AUDITCTL", 1);

			// it needs to turn on the ISVAEBAK to '1'.
			iSaveBak_ = (short)Application.GetSystemVariable("ISAVEBAK");
			if (iSaveBak_ != 1)
				Application.SetSystemVariable("ISAVEBAK", 1);

			Utils.SetRecoverAllMode(true);

			//Initialize the RecoverAll progress dialog.
			progressDialog_ = new ProgressDialog();
		}


		#region IDisposable

		/// <summary>
		/// Must run after recovery, which the using block in Commands ensures.
		/// </summary>
		public void Dispose()
		{
			// Reset all system variables to our recorded values.
			// Need to guard against SetSysVar throwing an exception
			// since we will be disposed in the middle of entity recovery
			// due to RUBOUT or TOOMANYERRORS
			try
			{
				if (sdiMode_ != 0)
					Application.SetSystemVariable("SDI", sdiMode_);
			}
			catch (Autodesk.AutoCAD.Runtime.Exception ex)
			{
				// Only InvalidInput from restoring SDI is ignored; any other AutoCAD error is
				// rethrown, and the remaining variables are then not restored.
				if (ex.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput)
					throw (ex);
			}
			if (auditCtl_ != 1)
				Application.SetSystemVariable("AUDITCTL", auditCtl_);

			if (iSaveBak_ != 1)
				Application.SetSystemVariable("ISAVEBAK", iSaveBak_);

			Utils.SetRecoverAllMode(false);

			// The form may already be disposed, because closing a shown form disposes it, for
			// example after Cancel or after Commands closed it.
			if (!progressDialog_.IsDisposed)
				progressDialog_.Close();
		}
		#endregion


		/// <summary>
		/// Opens a drawing and runs recover on it.
		/// </summary>
		/// <param name="Filename">File to be opened and recovered</param>
		/// <param name="recoveredDocument">Recovered document pointer returned to caller</param>
		/// <param name="error">Out parameter; recovered error string to be returned to caller</param>
		/// <returns>false if the recovered document is read-only, otherwise true</returns>
		public bool OpenAndRecover(
			string Filename,
			out Document recoveredDocument,
			out string error)
		{
			// Starts true and becomes false only when a document opens read-only; a failed open
			// still returns true, with a null document and an error.
			bool readOnly = true;
			recoveredDocument = null;
			error = null;

			try
			{
				// Recover-requested mode is on only during Open; the finally block turns it off
				// even when Open throws.
				Utils.SetRecoverRequestedMode(true);

				recoveredDocument = Application.DocumentManager.Open(Filename, false);

				if (recoveredDocument == null)
				{
					error = LocalResources.DrawingNotRecoverableError;
				}
				else if (recoveredDocument.IsReadOnly)
				{
					error = LocalResources.DrawingReadOnlyError;
					readOnly = false;
				}
			}
			catch (Autodesk.AutoCAD.Runtime.Exception ex)
			{
				// Only DwgNotRecoverable becomes an error message; other AutoCAD exceptions reach
				// the caller.
				if (ex.ErrorStatus == Autodesk.AutoCAD.Runtime.ErrorStatus.DwgNotRecoverable) 
					error = LocalResources.DrawingNotRecoverableError;
				else
					throw (ex);
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				error = LocalResources.DrawingNotRecoverableError ;
			}
			finally
			{
				Utils.SetRecoverRequestedMode(false);
			}

			return readOnly;
		}
		
		#region Xref recovery

		public void RecoverAllXrefs()
		{
			// Counts every entry, including skipped ones, so the progress reaches Count. For
			// example, 5 entries report 1 of 5 up to 5 of 5.
			int i = 0;

			isCancel = false;
			progressEvent += new ResponseDelegate(progressDialog_.UpdateProgress);
			// Failures are collected here and merged after the loop, because writing to xrefPaths_
			// while enumerating its keys would throw.
			Dictionary<string, string> failedRecover = new Dictionary<string, string>();

			// Iterate through the xrefs.
			foreach (string fqName in xrefPaths_.Keys)
			{
				Document recoveredDoc = null;
				string xrefError = null;

				bool readOnly = false;
				if (!isCancel)
				{
					progressEvent(++i, xrefPaths_.Count, fqName);

					// Skip any xrefs that we've already tried to recover.
					if (xrefPaths_[fqName] != null)
					{
						// Skips entries that FindXrefPaths already flagged, and the host entry
						// when Commands stored a message for it.
						continue;
					}

					// Initiate a recover on the attached drawing.
					readOnly = OpenAndRecover(fqName, out recoveredDoc, out xrefError);
					if (xrefError != null)
					{
						failedRecover[fqName] = xrefError;
					}
				}


				// Check to see if there was an error opening the document.  If so; 
				//   it is unrecoverable; or we want it saved out the same way.
				if (isCancel)
				{
					// Once cancel is set, every remaining entry, including ones with an earlier
					// message, is marked canceled. So is an entry that was being recovered while
					// cancel was pressed.
					failedRecover[fqName] = LocalResources.CommandCanceledError;
				}
				else if (recoveredDoc == null)
				{
					// This replaces the message from OpenAndRecover with the generic
					// not-recoverable text.
					failedRecover[fqName] = LocalResources.DrawingNotRecoverableError;
				}
				else if (readOnly)
				{
					// Save out the xrefs at the same time. Otherwise we end up saving
					// all the Host drawings with bad references.
					if (SaveDocument(recoveredDoc, recoveredDoc.Database.Filename))
					{
						// Only drawings that were saved are closed; read-only or unsaved drawings
						// stay open.
						recoveredDoc.CloseAndDiscard();
					}
					else
					{
						failedRecover[fqName] = LocalResources.DrawingSaveError;
					}
				}
			}

			//Now take any recovery failures and add them to the error string.
			foreach (string f in failedRecover.Keys)
			{
				// Example: an entry holding "Not found" and then canceled ends as "Not found", a
				// newline, and the canceled message.
				if ((xrefPaths_[f] != null) && (xrefPaths_[f].Length > 0))
				{
					xrefPaths_[f] += "\n" + failedRecover[f];
				}
				else
				{
					xrefPaths_[f] = failedRecover[f];
				}
			}
		}

		#endregion

		internal bool SaveDocument(Document doc, string filename)
		{
            // A null database or an empty file name returns false without trying to save.
            if (doc.Database == null || filename.Length == 0 )
			{
				DebugUtil.Assert(false, "Null database or empty filename");
				return false;
			}

			try
			{
				using (doc.LockDocument())
				{
					// Saves over the given file in the current DWG format, with the backup-and-rename
					// flag set.
					doc.Database.SaveAs(filename, true, DwgVersion.Current, null);
				}
			}
			catch (Autodesk.AutoCAD.Runtime.Exception exception)
			{
				Autodesk.AutoCAD.Internal.DebugUtil.Assert(false, exception.Message);
				return false;
			}
			catch (System.Runtime.InteropServices.COMException comEx)
			{
				Autodesk.AutoCAD.Internal.DebugUtil.Assert(false, comEx.Message);
				return false;
			}

			return true;
		}


		/// <summary>
		/// Walks the host's xref graph without ghost nodes, adds one entry per xref with a message
		/// chosen from its status, and returns the table's size. The size includes any entry
		/// Commands added for the host.
		/// </summary>
		public int FindXrefPaths(Document doc)
		{
			XrefGraph graph = doc.Database.GetHostDwgXrefGraph(false);

			for (int i = 0; i < graph.NumNodes; i ++)
			{
				XrefGraphNode graphNode = graph.GetXrefNode(i);

				// Get the xref block ID 
				ObjectId btrId = graphNode.BlockTableRecordId;
				// Nodes with no block table record ID are skipped.
				if (!btrId.IsNull)
				{
					Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = doc.Database.TransactionManager;

					// One read-only transaction per node; it is committed in finally whether or
					// not the read succeeded.
					using (Transaction t = tm.StartTransaction())
					{
						try
						{
							// Get the full path name of this xref btr.
							BlockTableRecord btr = (BlockTableRecord)t.GetObject(btrId,
								OpenMode.ForRead, false);

							// We don't know why this would ever return null, but
							// for some reason this seems to happen sometimes with
							// certain files.
							DebugUtil.Assert((btr != null) && (btr.PathName != null) && (btr.PathName.Length > 0));
							if ((btr != null) && (btr.PathName != null) && (btr.PathName.Length > 0))
							{
								string xrefError = null;
								string xrefFqName = btr.PathName;

								// Resolved xrefs are keyed by their loaded database's full file
								// name. All other statuses are keyed by the stored PathName.
								switch ((XrefStatus)btr.XrefStatus)
								{
									case XrefStatus.Unresolved:
										{
											xrefError = LocalResources.UnexpectedError;
											break;
										}
									case XrefStatus.FileNotFound:
										{
											xrefError = LocalResources.DrawingNotFoundError;
											break;
										}
									case XrefStatus.Resolved:
										{
											Database xDb = btr.GetXrefDatabase(false);

											DebugUtil.Assert((xDb != null) && (xDb.Filename != null) && (xDb.Filename.Length > 0));

											if ((xDb != null) && (xDb.Filename != null) && (xDb.Filename.Length > 0))
											{
												xrefFqName = xDb.Filename;

												FileInfo xFi = new FileInfo(xDb.Filename);
												if (xFi.IsReadOnly)
													xrefError = LocalResources.DrawingReadOnlyError;
											}
											else
											{
												xrefError = LocalResources.UnexpectedError;
											}

											break;
										}
									// For unloaded and unreferenced xrefs the file on disk decides
									// the message: missing gives not found, read-only gives read
									// only, and any other file gives unexpected error.
									case XrefStatus.Unloaded:
									case XrefStatus.Unreferenced:
										{
											FileInfo xFi = new FileInfo(btr.PathName);

											if (xFi.Exists)
											{
												if (xFi.IsReadOnly)
													xrefError = LocalResources.DrawingReadOnlyError;
												else
													xrefError = LocalResources.UnexpectedError;
											}
											else
												xrefError = LocalResources.DrawingNotFoundError;

											break;
										}
									default:
										{
											//should never get here. otherwise there's an AutoCAD Bug
											DebugUtil.Assert(false, btr.XrefStatus.ToString());
											xrefError = LocalResources.UnexpectedError;
											break;
										}
								}

								// The first entry for a path wins, so duplicates and a host entry
								// already stored keep their message.
								if (!xrefPaths_.ContainsKey(xrefFqName))
									xrefPaths_.Add(xrefFqName, xrefError);
							}
						}
						catch (Autodesk.AutoCAD.Runtime.Exception ex)
						{
							//An erased block table record is skipped; everything
							//else will be recovered, so just keep going through
							//the loop.
							if (ex.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.WasErased)
							{
								// Only erased block table records are skipped; any other AutoCAD
								// error ends the walk and reaches the caller.
								throw (ex);
							}
						}
						finally
						{
							//This is read-only... no harm in committing the
							//transaction we did NOT dirty
							t.Commit();
						}
					}
				}
			}

			// A positive count is what makes Commands call RecoverAllXrefs.
			return (xrefPaths_.Count);
		}
	}
}
