/*
 * Keeps data extraction tables in open and published drawings current by reacting to document,
 * command and publish events. One lazily created instance hooks document creation and destruction,
 * and for drawings that hold extraction tables it also hooks command start and end. At Save,
 * QSave, SaveAs and Plot it reads the drawing's DxEval bits and updates outdated tables, either at
 * once or after asking the user; after a save it moves the stored timestamps in each touched
 * settings file forward so those tables stop looking outdated. Publishing first builds a skip list
 * of drawing and settings-file pairs, which background jobs carry through the DSD private section,
 * and then consults that list as each sheet is processed. The handlers share m_updateTableIds,
 * m_updateAll, m_bIsPublishActive and the skip table, so their order matters: command start fills
 * the state and command end or the end of the publish job drains it.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using PlotServ = Autodesk.AutoCAD.PlottingServices;
using System.IO;
using Autodesk.AutoCAD.Publishing;
using System.Collections;
using Autodesk.Windows;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.DataExtraction
{
    /// <summary>
    /// Only GetNotificationManager creates an instance, because the constructor is protected, and
    /// that instance owns every subscription.
    /// </summary>
    public class DxNotificationManager
    {
        #region private enums
        /// <summary>
        /// Bit flags read from Database.DxEval. Each event has a notify bit, which asks the user,
        /// and most have an auto-update bit, which updates silently. Open has no auto bit. For
        /// example, a value of 0x22 sets both Save and SaveAutoUpdate, and the save path tests the
        /// auto bit first, so it updates without asking.
        /// </summary>
        private enum DxEval
        {
            NoNotification = 0,
            Open = (1<<0),
            Save = (1<<1),
            Plot = (1<<2),
            Publish = (1<<3),
            Etransmit = (1<<4),
            SaveAutoUpdate = (1<<5),
            PlotAutoUpdate= (1<<6),
            PublishAutoUpdate= (1<<7),
            EtransmitAutoUpdate= (1<<8)
        }
        #endregion
        #region private members
        /// <summary>
        /// Holds the single instance once GetNotificationManager has built it.
        /// </summary>
        private static DxNotificationManager m_instance;
        /// <summary>
        /// Holds the documents whose CommandWillStart and CommandEnded handlers are attached.
        /// Checking for a key here stops the handlers being attached twice and lets
        /// DocumentToBeDestroyed detach them only when they were attached.
        /// </summary>
        private Dictionary<Document, string> m_doclist = new Dictionary<Document, string>();
        /// <summary>
        /// Holds the tables updated by UpdateTable during the current command, or the tables
        /// collected by SaveButNothingChanged. The save branch of CommandEnded walks this list to
        /// refresh timestamps. Every Save, Plot or Etransmit start clears it.
        /// </summary>
        private List<ObjectId> m_updateTableIds = new List<ObjectId>();
        /// <summary>
        /// Set at the start of a save and cleared by the matching CommandEnded, so the end handler
        /// acts only for saves that the start handler prepared.
        /// </summary>
        private bool m_dxesave;
        /// <summary>
        /// True only while BeginPublishingSheet runs CheckAndUpdate. It makes IsUpdateNeeded count
        /// any open referenced drawing as outdated without switching the working database.
        /// </summary>
        private bool m_bIsPublishingSheet;
        /// <summary>
        /// Guards InitializePublishReactors and TerminatePublishReactors, so the publisher handlers
        /// are added at most once and removed only if they were added.
        /// </summary>
        private bool m_bPublishEventsRegistered;
        /// <summary>
        /// True between the start and the end of a publish job. While it is set,
        /// GetUpdateTableHandles checks the skip list instead of showing dialogs, and sheet
        /// handling runs at all.
        /// </summary>
        private bool m_bIsPublishActive;
        /// <summary>
        /// Set when the user answers Update All, so later outdated tables in the same pass are
        /// updated without another dialog. ResetNotificationSettings clears it before and after
        /// each command.
        /// </summary>
        private bool m_updateAll;
        /// <summary>
        /// Consumed once by CommandEnded, which clears it and then stamps the tables that
        /// SaveButNothingChanged collected.
        /// </summary>
        private bool m_saveButNothingChanged; //set to true if user did a save, but nothing changed in drawing
        /// <summary>
        /// Maps a lowercase drawing path to a '*'-joined list of settings-file paths whose outdated
        /// tables should be left alone during publishing. For example, "c:\p\a.dwg" could map to
        /// "c:\e\x.dxe*c:\e\y.dxe".
        /// </summary>
        private Hashtable m_htPublishSkipDxUpdate = new Hashtable();
        //Transmit support
        Dictionary<string, List<Handle>> m_fileTableHds = new Dictionary<string, List<Handle>>();

        #endregion
        #region constructor
        /// <summary>
        /// Drawings are normally picked up through DocumentCreated. A background publish has no
        /// document to wait for, so in that mode the publish handlers are attached here instead.
        /// </summary>
        protected DxNotificationManager()
        {
            // These two subscriptions are never removed by this class, so they last as long as the
            // instance.
            Application.DocumentManager.DocumentCreated += new DocumentCollectionEventHandler(DocumentManager_DocumentCreated);
            Application.DocumentManager.DocumentToBeDestroyed += new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDestroyed);

            // Read once and cached. Publish_AboutToBeginPublishing uses it to decide whether to
            // read the skip list from the DSD file or build it.
            m_bIsInBackgroundMode = Application.IsInBackgroundMode;
            //Attach for publish notifications in background mode as there
            //is no document, thus we can't wait for document create
            if (m_bIsInBackgroundMode)
            {
                InitializePublishReactors();
            }
        }
        #endregion
        #region singleton stuff
        /// <summary>
        /// Lazy creation with no locking. The first caller constructs the instance, and
        /// construction subscribes to the document events, so calling this method is what turns
        /// notifications on.
        /// </summary>
        public static DxNotificationManager GetNotificationManager()
        {
            if (m_instance == null)
            {
                m_instance = new DxNotificationManager();
            }
            return m_instance;
        }
        #endregion
        #region event handler for document create
        /// <summary>
        /// Publish handlers are registered for every new document, and the guard flag makes
        /// repeated calls harmless. Command handlers, the open check and tracking apply only to
        /// drawings that already contain extraction tables.
        /// </summary>
        void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            InitializePublishReactors();
            // Drawings without tables are never added to m_doclist, so their saves and plots are
            // ignored unless AddDocument is called for them later.
            if (IsHavingDxRecord(e.Document.Database))
            {
                // These handlers look at every command but act only on Save, QSave, SaveAs, Plot
                // and Etransmit.
                e.Document.CommandWillStart += new CommandEventHandler(Document_CommandWillStart);
                e.Document.CommandEnded += new CommandEventHandler(Document_CommandEnded);


                //now check for notifications on drawing open
                OnDocumentOpen(e.Document);

                //add the document to the list, this has to be done 
                //after on document open as other wise this documnet will not be in
                //in memory collection and all update will throw MString exception.
                m_doclist.Add(e.Document, e.Document.Name);
            }
        }
        /// <summary>
        /// When the last document is closing, the publish handlers are removed. The test is Count
        /// &lt;= 1 because the closing document is still counted at this point.
        /// </summary>
        void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            if (Application.DocumentManager.Count <= 1)
                TerminatePublishReactors();
            if (m_doclist.ContainsKey(e.Document))
            {
                // Removal with a new delegate works because .NET delegates compare equal when they
                // share the same target and method.
                e.Document.CommandWillStart -= new CommandEventHandler(Document_CommandWillStart);
                e.Document.CommandEnded -= new CommandEventHandler(Document_CommandEnded);
                m_doclist.Remove(e.Document);
            }
        }

        #endregion
        #region event handlers for commands
        /// <summary>
        /// Runs only for save commands that CommandWillStart prepared. It first finishes the
        /// no-change case, then for each table updated during the save it reloads the settings
        /// file, moves each referenced drawing's stored write time up to the file's current write
        /// time, and saves the settings. Later IsUpdateNeeded checks then see those drawings as
        /// current.
        /// </summary>
        void Document_CommandEnded(object sender, CommandEventArgs e)
        {
            try
            {
                // The third argument true makes the command-name comparison case-insensitive.
                if ((string.Compare(e.GlobalCommandName, "Save", true) == 0) ||
                    (string.Compare(e.GlobalCommandName, "Qsave", true) == 0) ||
                    (string.Compare(e.GlobalCommandName, "SaveAs", true) == 0)
                    )
                {
                    if (m_dxesave)
                    {
                        // Cleared before any work, so a failure below cannot make a later,
                        // unrelated CommandEnded repeat this pass.
                        m_dxesave = false;

                        if (m_saveButNothingChanged)
                        {
                            m_saveButNothingChanged = false;
                            UpdateAtSaveButNothingChanged();
                        }

                        // The list holds ids that UpdateTable recorded during this save, or the
                        // tables collected when nothing had changed.
                        foreach (ObjectId dxeid in m_updateTableIds)
                        {
                            IDxExtractionSettings es = GetDxeFileFromObjectId(dxeid);
                            if (DebugUtil.Verify(es != null))
                            {
                                foreach (IDxFolder folder in es.DrawingDataExtractor.Settings.DrawingList.Folders)
                                {
                                    foreach (IDxFileReference file in folder.SelectedFiles)
                                    {
                                        // Reference paths are resolved against the folder of the
                                        // settings file.
                                        string filename = file.Resolve(Path.GetDirectoryName(es.Filename));
                                        if ((filename != null) && (filename.Length != 0))
                                        {
                                            FileInfo fileinfo = new FileInfo(filename);
                                            // The stored time only moves forward. If the stored
                                            // time is 10:00 and the file is at 10:05, it becomes
                                            // 10:05; if the file is at 09:00, nothing changes.
                                            if (fileinfo.Exists && (fileinfo.LastWriteTimeUtc > file.LastWriteTime))
                                            {
                                                file.LastWriteTime = fileinfo.LastWriteTimeUtc;
                                            }
                                        }
                                    }
                                }
                                foreach (IDxFileReference file in es.DrawingDataExtractor.Settings.DrawingList.Files)
                                {
                                    string filename = file.Resolve(Path.GetDirectoryName(es.Filename));
                                    if ((filename != null) && (filename.Length != 0))
                                    {
                                        FileInfo fileinfo = new FileInfo(filename);
                                        if (fileinfo.Exists && (fileinfo.LastWriteTimeUtc > file.LastWriteTime))
                                        {
                                            file.LastWriteTime = fileinfo.LastWriteTimeUtc;
                                        }
                                    }
                                }
                                // SaveDxe writes the changed timestamps while keeping the settings
                                // file's own write time as it was.
                                SaveDxe(es);
                            }
                        }
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime exceptions are caught here; any other exception propagates
                // to the caller of the event.
                DebugUtil.Assert(false, ex.Message);
            }
        }

        /// <summary>
        /// Starts the work for save, plot and e-transmit commands. For saves and plots it clears
        /// the per-command state, reads the DxEval bits of the command's drawing and calls
        /// CheckAndUpdate with auto set from the matching auto-update bit. When DBMOD is zero on a
        /// save, it does not update and instead collects the tables for CommandEnded.
        /// </summary>
        void Document_CommandWillStart(object sender, CommandEventArgs e)
        {
            try
            {
                if ((string.Compare(e.GlobalCommandName, "Save", true) == 0) ||
                    (string.Compare(e.GlobalCommandName, "Qsave", true) == 0) ||
                    (string.Compare(e.GlobalCommandName, "SaveAs", true) == 0)
                    )
                {
                    Document doc = sender as Document;
                    Database db = doc.Database;
                    // The raw integer from the database is cast to the flag enum, so individual
                    // bits can be tested.
                    DxEval dxeval = (DxEval)db.DxEval;
                    // Cleared so that only tables touched by this command are stamped at
                    // CommandEnded.
                    m_updateTableIds.Clear();
                    // Clears any Update All answer left from an earlier command.
                    ResetNotificationSettings();
                    m_dxesave = true;
                    // A DBMOD of 0 means the drawing has no changes since it was last saved.
                    short dbmod = (short)Application.GetSystemVariable("DBMOD");
                    if (dbmod == 0)
                    {
                        //Nothing changed in drawing since last save, so collect update tables
                        //and update their location
                        SaveButNothingChanged(db);

                        //Set flag so the collected tables are handled when the command ends
                        m_saveButNothingChanged = true;
                        // Returning here skips CheckAndUpdate altogether, so m_updateTableIds
                        // keeps only what SaveButNothingChanged collected.
                        return;
                    }

                    // The auto-update bit is tested first, so when both bits are set the tables
                    // are updated without a dialog.
                    if ((dxeval & DxEval.SaveAutoUpdate) == DxEval.SaveAutoUpdate)
                    {
                        CheckAndUpdate(db, true);
                    }
                    else
                    {
                        if ((dxeval & DxEval.Save) == DxEval.Save)
                        {
                            CheckAndUpdate(db, false);
                        }
                    }
                    // Reset again so an Update All answer given during this save does not carry
                    // into the next command.
                    ResetNotificationSettings();
                }
                else if (string.Compare(e.GlobalCommandName, "Plot", true) == 0)
                {
                    // Same flow as a save, using the Plot bits. There is no m_dxesave and no DBMOD
                    // shortcut, and CommandEnded takes no action for plot.
                    Document doc = sender as Document;
                    Database db = doc.Database;
                    DxEval dxeval = (DxEval)db.DxEval;
                    m_updateTableIds.Clear();
                    ResetNotificationSettings();

                    if ((dxeval & DxEval.PlotAutoUpdate) == DxEval.PlotAutoUpdate)
                    {
                        CheckAndUpdate(db, true);
                    }
                    else
                    {
                        if ((dxeval & DxEval.Plot) == DxEval.Plot)
                        {
                            CheckAndUpdate(db, false);
                        }
                    }
                    ResetNotificationSettings();
                }
                //Save ET support settings
                else if (string.Compare(e.GlobalCommandName, "Etransmit", true) == 0)
                {
                    // E-transmit only clears state here. The tables of transmitted files are
                    // collected by SetEtransmitFiles and updated by UpdateTransmittedDwgDxTables.
                    Document doc = sender as Document;
                    Database db = doc.Database;
                    DxEval dxeval = (DxEval)db.DxEval;
                    m_updateTableIds.Clear();
                    ResetNotificationSettings();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Errors are reported through the assert and the command continues.
                DebugUtil.Assert(false, ex.Message);
            }
        }
        #endregion
        #region Publishing notification event handlers
        //
        // Summary:
        //     Called whenever there will be a background publish or e-transmit.
        //     Checks the drawings of the DSD data for out of date tables and stores
        //     the skipped drawing/dxe combinations in the private section of the DSD file.
        // Parameters:
        //   e:
        //     Publish event arguments (DSD data of the current publish job)

        private void Publish_AboutToBeginBackgroundPublishing(object sender, AboutToBeginBackgroundPublishingEventArgs e)
        {

            //this function will need the dsd file as input
            OnBeginPublish(e.DsdData);

            // The DSD private section is written only when at least one pair was skipped.
            if (m_htPublishSkipDxUpdate.Count > 0)
            {
                // Each entry becomes a numbered key so that it can be read back by enumeration in
                // the background process.
                Hashtable htPrivateSectionData = new Hashtable(m_htPublishSkipDxUpdate.Count);
                IDictionaryEnumerator htEnumerator = m_htPublishSkipDxUpdate.GetEnumerator();
                int nIndex = 0;
                while (htEnumerator.MoveNext())
                {
                    // Keys run Skip0, Skip1 and so on. For example, "c:\p\a.dwg" mapped to
                    // "x.dxe*y.dxe" becomes Skip0 = "c:\p\a.dwg|x.dxe*y.dxe", which
                    // Publish_AboutToBeginPublishing splits back apart at '|'.
                    htPrivateSectionData.Add(string.Format("Skip{0}", nIndex++), (string)htEnumerator.Key + "|" + (string)htEnumerator.Value);
                }

                // Save skip dx table info to dsd file private section
                e.WritePrivateSection("Data Extraction", htPrivateSectionData.GetEnumerator());
            }
        }

        //
        // Summary:
        //     Called when we are ready to begin the publish.
        //     In background mode the skip list is read back from the private section
        //     of the DSD file, otherwise OnBeginPublish is called.
        // Parameters:
        //   e:
        //     Publish event arguments (DSD data of the current publish job)

        private void Publish_AboutToBeginPublishing(object sender, AboutToBeginPublishingEventArgs e)
        {
            // A background publisher cannot show dialogs, so the skip list built in the foreground
            // is restored from the DSD file instead of being rebuilt.
            if (m_bIsInBackgroundMode)
            {
                m_htPublishSkipDxUpdate.Clear();
                // Section and value layout match what Publish_AboutToBeginBackgroundPublishing
                // wrote.
                IDictionaryEnumerator htEnumerator = e.ReadPrivateSection("Data Extraction");
                while (htEnumerator.MoveNext())
                {
                    String strValue = (String)htEnumerator.Value;
                    string[] strTokens = strValue.Split('|');
                    DebugUtil.Assert(strTokens.Length == 2);
                    // Values that do not split into exactly a drawing and a settings list are
                    // dropped; only the assert reports them.
                    if (strTokens.Length == 2)
                    {
                        // Keys were unique in the foreground table, so Add gets no duplicates from
                        // a section written by that handler.
                        m_htPublishSkipDxUpdate.Add(strTokens[0], strTokens[1]);
                    }
                }
                // Sets the flag without the foreground scan, so per-sheet handling is switched on.
                m_bIsPublishActive = true;

            }
            else
            {
                // In the foreground, the scan and the dialogs run now, before any sheet.
                OnBeginPublish(e.DsdData);
            }
        }

        //
        // Summary:
        //     Called when a sheet is about to be published by the Publisher.
        // Parameters:
        //   e:
        //     Begin publish sheet event arguments (information spcific to current sheet
        //     being published).
        private void Publish_BeginPublishingSheet(object sender, BeginPublishingSheetEventArgs e)
        {
            // Per sheet, the handler opens the sheet's drawing, leaves it alone unless a Publish
            // bit is set, then locks its document and runs CheckAndUpdate with auto taken from
            // PublishAutoUpdate. Under the manual bit the skip list decides which outdated tables
            // get updated.
            if (!m_bIsPublishActive)
                return;
            FileInfo fileinfo;
            string filename = e.DsdEntry.DwgName;
            fileinfo = new FileInfo(filename);
            if (!fileinfo.Exists)
                return;
            DatabaseWrapper db = null;
            try
            {
                db = new DatabaseWrapper(filename);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                return;
            }
            catch (System.Exception ex)
            {
                DebugUtil.Assert(false, "Failed to open file", ex.Message);
                return;
            }
            try
            {
                DxEval dxevalStatus = (DxEval)db.db.DxEval;
                if (((dxevalStatus & DxEval.PublishAutoUpdate) != DxEval.PublishAutoUpdate) &&
                    ((dxevalStatus & DxEval.Publish) != DxEval.Publish))
                {
                    return;
                }
                // Updating needs the document that owns the database so that it can be locked.
                Document doc = DxUtil.GetDatabaseDoc(db.db);
                if (doc == null)
                {
                    DebugUtil.Assert(false, "Document not found for " + filename);
                    return;
                }
                using (doc.LockDocument())
                {
                    bool autoupdate = ((dxevalStatus & DxEval.PublishAutoUpdate) == DxEval.PublishAutoUpdate);
                    // PushDbmod and PopDbmod save and restore DBMOD around the update, so
                    // refreshing tables during publish does not leave the drawing marked as
                    // changed.
                    doc.PushDbmod();
                    m_bIsPublishingSheet = true;
                    try
                    {
                        // With m_bIsPublishingSheet set, IsUpdateNeeded treats any open referenced
                        // drawing as outdated.
                        CheckAndUpdate(db.db, autoupdate);
                    }
                    finally
                    {
                        m_bIsPublishingSheet = false;
                        doc.PopDbmod();
                    }
                }
            }
            finally
            {
                // The wrapper opened above is released whatever the outcome.
                db.Dispose();
            }
        }
        //
        // Summary:
        //     Called when the publish job is about to end.
        // Parameters:
        //   e:
        //     Autodesk.AutoCAD.Publishing.PublishEventArgs
        private void Publish_AboutToEndPublishing(object sender, PublishEventArgs e)
        {
            // AboutToEndPublishing, EndPublish and CancelledOrFailedPublishing all lead to
            // OnEndPublish. Running it more than once only clears state that is already cleared.
            OnEndPublish();
        }

        //
        // Summary:
        //     Summary Called after all sheets specified in the publish job have been processed
        //     and published by the Publisher. Note that this event is called both after
        //     a successful, cancelled, or failed publish.
        // Parameters:
        //   e:
        //     Autodesk.AutoCAD.Publishing.PublishEventArgs
        //
        private void Publish_EndPublish(object sender, PublishEventArgs e)
        {
            // Ends the job state after a successful, cancelled or failed publish.
            OnEndPublish();
        }
        //
        // Summary:
        //     Called when a publish operations is cancelled or fails.
        // Parameters:
        //   e:
        //     Autodesk.AutoCAD.Publishing.PublishEventArgs
        private void Publish_CancelledOrFailedPublishing(object sender, PublishEventArgs e)
        {
            // A cancelled or failed job also ends the active state and empties the skip list.
            OnEndPublish();
        }
        /// <summary>
        /// Turns off publish-mode handling in GetUpdateTableHandles and drops the skip list, so the
        /// next job starts clean.
        /// </summary>
        private void OnEndPublish()
        {
            m_bIsPublishActive = false;
            m_htPublishSkipDxUpdate.Clear();
        }
        // Summary:
        //     Initiates publishing. Checks every drawing of the DSD data for out of date
        //     tables and asks the user whether to update or skip them. Skipped
        //     drawing/dxe combinations are kept in the skip list.
        // Parameters:
        //   dd:
        //     the wrapper for the current dsd file
        private void OnBeginPublish(PlotServ.DsdData dd)
        {
            // Once the user chooses Skip All Updates, every later outdated pair is recorded as
            // skipped without another dialog.
            bool bSkipAll = false;
            // Set before the scan, so GetUpdateTableHandles uses publish mode from here on, even
            // if the scan returns early.
            m_bIsPublishActive = true;

            PlotServ.DsdEntryCollection collection = dd.GetDsdEntryCollection();
            // Collects the drawings already checked, so a drawing used by several sheets is opened
            // once. A path is added only after its database reads without error.
            Hashtable htDwgNames = new Hashtable();
            foreach (PlotServ.DsdEntry dsdEntry in collection)
            {
                // The drawing is opened from OriginalSheetPath, while skip entries are keyed by
                // the lowercase DwgName of the same entry.
                String strDwgName = dsdEntry.OriginalSheetPath;
                if (htDwgNames.Contains(strDwgName))
                    continue;
                FileInfo fileinfo = new FileInfo(strDwgName);
                if (!fileinfo.Exists)
                    continue;
                DatabaseWrapper db = null;
                try
                {
                    db = new DatabaseWrapper(strDwgName);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                    continue;
                }
                catch (System.Exception ex)
                {
                    DebugUtil.Assert(false, "Failed to open file", ex.Message);
                    continue;
                }
                try
                {
                // A wrapper with a bad status is skipped. The finally block below still disposes
                // it when continue leaves the try.
                if (db.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.OK)
                {
                    DebugUtil.Assert(false, "Failed to read drawing: " + db.ErrorStatus.ToString());
                    continue;
                }
                htDwgNames.Add(strDwgName, true);
                DxEval dxevalStatus = (DxEval)db.db.DxEval;
                // Only drawings that have the manual Publish bit and not the auto bit are asked
                // about. Auto-update drawings are updated during the sheet pass without any skip
                // list.
                if (((dxevalStatus & DxEval.PublishAutoUpdate) != DxEval.PublishAutoUpdate) &&
                    ((dxevalStatus & DxEval.Publish) == DxEval.Publish))
                {
                    // Ensures that several tables sharing one settings file in this drawing raise
                    // a single prompt.
                    Hashtable htDxeNames = new Hashtable();
                    ObjectIdCollection tableids = GetDxTableIds(db.db);
                    foreach (ObjectId tableid in tableids)
                    {
                        DxTableWrapper2 table = new DxTableWrapper2(tableid);
                        string dxefilename = table.GetExtractionFilename();
                        // A settings file is considered only if it is named, exists and has not
                        // been seen for this drawing.
                        if (dxefilename != null && dxefilename.Length != 0 && File.Exists(dxefilename) && !htDxeNames.Contains(dxefilename))
                        {
                            IDxExtractionSettings es;
                            try
                            {
                                es = DxExtractionSettings.FromFile(dxefilename);
                            }
                            catch (System.Exception ex)
                            {
                                DebugUtil.Assert(false, ex.Message);
                                continue;
                            }
                            htDxeNames.Add(dxefilename, true);
                            if (IsUpdateNeeded(es))
                            {
                                if (bSkipAll)
                                {
                                    // Appends to the existing '*'-separated list for this drawing,
                                    // or starts a new entry.
                                    if (m_htPublishSkipDxUpdate.Contains(dsdEntry.DwgName.ToLower()))
                                    {
                                        string htValue = (string)m_htPublishSkipDxUpdate[dsdEntry.DwgName.ToLower()];
                                        m_htPublishSkipDxUpdate[dsdEntry.DwgName.ToLower()] = htValue + '*' + dxefilename;
                                    }
                                    else
                                    {
                                        m_htPublishSkipDxUpdate.Add(dsdEntry.DwgName.ToLower(), dxefilename);
                                    }
                                }
                                else
                                {
                                    Dictionary<string, string> msgArgs = new Dictionary<string, string>();
                                    msgArgs.Add("FullPathAndNameOfDXEFile", dxefilename);
                                    // Takes the text after the last backslash as the short name.
                                    // For example, "c:\d\x.dxe" gives "x.dxe".
                                    string[] splitted = dxefilename.Split(new char[] { (char)'\\' });
                                    msgArgs.Add("DXEFileNameWithExtension", splitted[splitted.Length - 1]);

                                    // The dialog shows the full path and the short name through
                                    // the msgArgs placeholders.
                                    TaskDialog dlg = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcDxOutdatedTable, msgArgs);

                                    // If the dialog cannot be created, the whole scan stops and
                                    // the skip list keeps what it held so far.
                                    if (dlg == null) //error, return
                                        return;


                                    int result = dlg.Show(Application.MainWindow.Handle);

                                    // Records this pair and then switches to silent skipping for
                                    // the rest of the scan.
                                    if (result == AcadTaskDialogs.AcDxOutdatedTable_SkipAllUpdatesButon)
                                    {
                                        bSkipAll = true;
                                        if (m_htPublishSkipDxUpdate.Contains(dsdEntry.DwgName.ToLower()))
                                        {
                                            string htValue = (string)m_htPublishSkipDxUpdate[dsdEntry.DwgName.ToLower()];
                                            m_htPublishSkipDxUpdate[dsdEntry.DwgName.ToLower()] = htValue + '*' + dxefilename;
                                        }
                                        else
                                        {
                                            m_htPublishSkipDxUpdate.Add(dsdEntry.DwgName.ToLower(), dxefilename);
                                        }

                                    }
                                    // Records only this pair; later outdated tables are still
                                    // prompted.
                                    if (result == AcadTaskDialogs.AcDxOutdatedTable_SkipUpdateButon)
                                    {
                                        if (m_htPublishSkipDxUpdate.Contains(dsdEntry.DwgName.ToLower()))
                                        {
                                            string htValue = (string)m_htPublishSkipDxUpdate[dsdEntry.DwgName.ToLower()];
                                            m_htPublishSkipDxUpdate[dsdEntry.DwgName.ToLower()] = htValue + '*' + dxefilename;
                                        }
                                        else
                                        {
                                            m_htPublishSkipDxUpdate.Add(dsdEntry.DwgName.ToLower(), dxefilename);
                                        }
                                    }
                                    // Update All clears every skip recorded so far and ends the
                                    // scan, so every outdated table in manual-bit drawings is
                                    // updated sheet by sheet. Any answer not handled here records
                                    // nothing, which leaves that table to be updated during the
                                    // sheet.
                                    if (result == AcadTaskDialogs.AcDxOutdatedTable_UpdateAllButon)
                                    {
                                        m_htPublishSkipDxUpdate.Clear();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                }
                finally
                {
                    // Disposes each opened drawing, including on continue and on the early returns
                    // inside this try.
                    db.Dispose();
                }
            }
        }

        #endregion
        #region opening a document
        /// <summary>
        /// Public entry for documents that never raised DocumentCreated. Unlike that handler, it
        /// attaches the command handlers without checking for extraction tables and does not run
        /// the open check.
        /// </summary>
        public void AddDocument(Document doc)
        {
            //while opening a document via in place activation of OLE object, document
            //create will not be called, so need to add the document for events.
            if (!m_doclist.ContainsKey(doc))
            {
                InitializePublishReactors();
                doc.CommandWillStart += new CommandEventHandler(Document_CommandWillStart);
                doc.CommandEnded += new CommandEventHandler(Document_CommandEnded);

                m_doclist.Add(doc, doc.Name);
            }
        }
        /// <summary>
        /// Runs the open check only when the Open bit is set, and always with auto false, because
        /// the enum has no auto-update bit for Open. Any exception is asserted and swallowed, so
        /// opening continues.
        /// </summary>
        private void OnDocumentOpen(Document doc)
        {
            try
            {
                DxEval dxeval = (DxEval)doc.Database.DxEval;
                if ((dxeval & DxEval.Open) == DxEval.Open)
                {
                    CheckAndUpdate(doc.Database, false);
                }
            }
            catch (System.Exception ex)
            {
                DebugUtil.Assert(false, ex.Message);
            }
        }
        #endregion
        #region update data link function
        /// <summary>
        /// Opens the table for write, scans cells in row-major order for the first cell linked to a
        /// DataLink whose adapter id is the data extraction adapter, and pulls fresh data into that
        /// cell's link from its source. The table id is then recorded in m_updateTableIds for
        /// timestamp stamping at CommandEnded.
        /// </summary>
        private void UpdateTable(Database db, ObjectId idTable)
        {
            try
            {
                // A null database is reported as NotInDatabase, the same way GetUpdateTableHandles
                // reports it.
                if (db == null)
                {
                    throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NotInDatabase);
                }
                Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = db.TransactionManager;
                using (Transaction myT = tm.StartTransaction())
                {
                    using (Table tbl = (Table)myT.GetObject(idTable, OpenMode.ForWrite, false))
                    {
                        // A value of -1 means no matching cell was found. In that case nothing is
                        // updated, but the transaction still commits and the id is still recorded.
                        int rowIdx = -1;
                        int colIdx = -1;
                        for (int i = 0; i < tbl.Rows.Count; i++)
                        {
                            for (int j = 0; j < tbl.Columns.Count; j++)
                            {
                                Cell cell = tbl.Cells[i, j];
                                if (cell.IsLinked.Value)
                                {
                                    ObjectId id = cell.DataLink;
                                    object o = myT.GetObject(id, OpenMode.ForRead, false);
                                    DataLink dataLink = o as DataLink;
                                    if (dataLink != null &&
                                        dataLink.DataAdapterId == "Autodesk.AutoCAD.DataExtraction.DxDataLinkAdapter")
                                    {
                                        rowIdx = i;
                                        colIdx = j;
                                        // Setting both loop counters to their limits leaves the
                                        // inner and the outer loop together.
                                        j = tbl.Columns.Count;
                                        i = tbl.Rows.Count;
                                    }
                                }
                            }
                        }
                        if (rowIdx != -1)
                        {
                            // Regeneration is held off during the link update and switched back on
                            // afterwards.
                            tbl.SuppressRegenerateTable(true);
                            tbl.Cells[rowIdx, colIdx].UpdateDataLink(UpdateDirection.SourceToData, UpdateOption.None);
                            tbl.SuppressRegenerateTable(false);
                        }
                    }
                    myT.Commit();
                    // Recorded only after the commit succeeds. The Contains check keeps each table
                    // listed once.
                    if (!m_updateTableIds.Contains(idTable))
                        m_updateTableIds.Add(idTable);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // InvalidInput is swallowed, so such a table is skipped quietly. Other runtime
                // errors propagate, which stops UpdateTables.
                if (ex.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput)
                {
                    throw ex;
                }
            }
            catch (System.Exception ex)
            {
                // Non-AutoCAD exceptions are asserted and rethrown.
                DebugUtil.Assert(false, "Update table failed");
                throw ex;
            }
        }
        #endregion
        #region function to check and update
        /// <summary>
        /// Works in two phases: first it decides which tables to update, which may show dialogs,
        /// then it updates them. Handles are passed between the phases, and UpdateTables turns them
        /// back into ObjectIds in the same database.
        /// </summary>
        public void CheckAndUpdate(Database db, bool auto)
        {
            List<Handle> tblHds = GetUpdateTableHandles(db, auto);
            UpdateTables(db, tblHds);
        }
        #endregion
        #region read dxe file
        /// <summary>
        /// Returns null when the table names no settings file, the file does not exist, or loading
        /// it fails. Callers treat null as a table to skip.
        /// </summary>
        private IDxExtractionSettings GetDxeFileFromObjectId(ObjectId refId)
        {
            DxTableWrapper2 table = new DxTableWrapper2(refId);
            string dxefilename = table.GetExtractionFilename();
            if (dxefilename == null || dxefilename == "" || !File.Exists(dxefilename))
            {
                return null;
            }
            IDxExtractionSettings es;
            try
            {
                es = DxExtractionSettings.FromFile(dxefilename);
            }
            catch (System.Exception ex)
            {
                DebugUtil.Assert(false, ex.Message);
                return null;
            }
            return es;
        }

        #endregion
        #region IsUpdateNeeded function
        /// <summary>
        /// A table is outdated when any existing drawing it references, from the main list or the
        /// xrefs, has a write time later than the one stored in the settings file. Otherwise it is
        /// outdated when one of those drawings is open in memory: during sheet publishing any open
        /// one counts, and otherwise only one whose DBMOD is nonzero. For example, a stored time of
        /// 09:00 against a file written at 09:30 returns true at once.
        /// </summary>
        private bool IsUpdateNeeded(IDxExtractionSettings es)
        {
            // A null settings object is an argument error, not a false result.
            if (es == null)
                throw new ArgumentNullException("IExtractionSettings is null");
            // References are resolved relative to the settings file's folder, the same base used
            // for each Resolve call below.
            List<IDxFileReference> refnames = es.DrawingDataExtractor.Settings.DrawingList.GetAllFiles(Path.GetDirectoryName(es.Filename));
            List<string> filenames = new List<string>();
            foreach (IDxFileReference file in refnames)
            {
                String strFolder = "";
                strFolder = Path.GetDirectoryName(es.Filename);
                string filename = file.Resolve(strFolder);
                if ((filename != null) && (filename.Length != 0))
                {
                    FileInfo fileinfo = new FileInfo(filename);
                    if (fileinfo.Exists)
                    {
                        filenames.Add(filename);
                        if (fileinfo.LastWriteTimeUtc > file.LastWriteTime)
                        {
                            return true;
                        }
                    }
                }
            }
            foreach (IDxFileReference file in es.DrawingDataExtractor.Settings.DrawingList.XrefFiles)
            {
                String strFolder = "";
                strFolder = Path.GetDirectoryName(es.Filename);
                string filename = file.Resolve(strFolder);
                if ((filename != null) && (filename.Length != 0))
                {
                    FileInfo fileinfo = new FileInfo(filename);
                    if (fileinfo.Exists)
                    {
                        filenames.Add(filename);
                        if (fileinfo.LastWriteTimeUtc > file.LastWriteTime)
                        {
                            return true;
                        }
                    }
                }
            }

            // Only files that exist and are not newer on disk reach this open-document check.
            bool bIsInMemory = false;
            // The current working database is saved here so it can be restored after the DBMOD
            // probes below.
            Database db = HostApplicationServices.WorkingDatabase;
            foreach (string filename in filenames)
            {
                Database database = DatabaseWrapper.GetInMemoryDatabase(filename);
                if (database != null)
                {
                    if(m_bIsPublishingSheet)
                    {
                        bIsInMemory = true;
                        break;
                    }
                    else
                    {
                        // The working database is switched before DBMOD is read, so the value
                        // comes from the referenced drawing.
                        HostApplicationServices.WorkingDatabase = database;
                        short dbmod = (short)Application.GetSystemVariable("DBMOD");
                        if (dbmod != 0)
                        {
                            bIsInMemory = true;
                            break;
                        }
                    }
                }
            }
            // The original working database is restored whether or not a match was found.
            if (HostApplicationServices.WorkingDatabase != db)
            {
                HostApplicationServices.WorkingDatabase = db;
            }
            return (bIsInMemory);
        }

        /// <summary>
        /// Asks the wrapper for table ids with getAll set to false, and treats any returned id as
        /// proof that the drawing holds extraction tables.
        /// </summary>
        private bool IsHavingDxRecord(Database db)
        {
            ObjectIdCollection ids = GetDxTableIds(db, false);
            if (ids.Count != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Wraps the database in a DatabaseWrapper and returns what its GetDxTableIds gives for the
        /// getAll argument.
        /// </summary>
        private ObjectIdCollection GetDxTableIds(Database db, bool getAll)
        {
            DatabaseWrapper dbw = new DatabaseWrapper(db);
            return dbw.GetDxTableIds(getAll);
        }

        /// <summary>
        /// This overload is the one used when every table has to be checked.
        /// </summary>
        private ObjectIdCollection GetDxTableIds(Database db)
        {
            //return all tables
            return GetDxTableIds(db, true);
        }
        #endregion
        #region E transmit support
        /// <summary>
        /// Runs before an e-transmit. It opens each listed file, reads its Etransmit bits and
        /// records the handles of the tables that need updating, keyed by the lowercase path.
        /// Handles are used because UpdateTransmittedDwgDxTables later looks tables up in a
        /// database opened separately, where ObjectIds from this pass do not apply.
        /// </summary>
        public void SetEtransmitFiles(List<string> transFiles)
        {
            try
            {
                // Reset before the dialogs so an old Update All answer does not apply, and again
                // in the finally block so this pass's answer does not leak out.
                ResetNotificationSettings();
                // Drops the results of any earlier transmittal before this list is processed.
                m_fileTableHds.Clear();

                foreach (string filename in transFiles)
                {
                    DatabaseWrapper dbw = null;
                    try
                    {
                        dbw = new DatabaseWrapper(filename);
                        if (dbw == null || dbw.ErrorStatus != Autodesk.AutoCAD.Runtime.ErrorStatus.OK)
                            continue;
                        List<Handle> lstTblHds = null;
                        DxEval dxeval = (DxEval)dbw.db.DxEval;
                        // As with save and plot, the auto-update bit wins when both bits are set.
                        if ((dxeval & DxEval.EtransmitAutoUpdate) == DxEval.EtransmitAutoUpdate)
                        {
                            lstTblHds = GetUpdateTableHandles(dbw.db, true);
                        }
                        else if ((dxeval & DxEval.Etransmit) == DxEval.Etransmit)
                        {
                            lstTblHds = GetUpdateTableHandles(dbw.db, false);
                        }

                        if (lstTblHds != null && lstTblHds.Count > 0)
                        {
                            // Only files with at least one table to update get an entry.
                            m_fileTableHds[filename.ToLower()] = lstTblHds;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure on one file is asserted and the loop moves on; the finally
                        // block still disposes that file's wrapper.
                        DebugUtil.Assert(false, ex.Message);
                    }
                    finally
                    {
                        if (dbw != null)
                            dbw.Dispose();
                    }
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                ResetNotificationSettings();
            }
        }
        /// <summary>
        /// Updates the tables recorded by SetEtransmitFiles for this database. It looks them up by
        /// the database's lowercase file name, which has to match the lowercase path passed in
        /// earlier, and does nothing when there is no entry.
        /// </summary>
        public void UpdateTransmittedDwgDxTables(Database db)
        {
            List<Handle> tblHds;
            string filename = DxUtil.GetDatabaseFilename(db);
            if (m_fileTableHds.TryGetValue(filename.ToLower(), out tblHds))
            {
                UpdateTables(db, tblHds);
            }
        }
        #endregion
        #region private functions to do common functionality
        /// <summary>
        /// Decides which tables of the drawing to update. Each table whose settings file loads and
        /// is outdated is taken at once when auto is set. During a publish, the skip list decides;
        /// otherwise an earlier Update All answer or a dialog decides. The chosen ObjectIds are
        /// returned as handles.
        /// </summary>
        private List<Handle> GetUpdateTableHandles(Database db, bool auto)
        {
            if (db == null)
            {
                // Rejects a null database before any table lookup.
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NotInDatabase);
            }
            ObjectIdCollection ids = GetDxTableIds(db);
            ObjectIdCollection updateids = new ObjectIdCollection();
            foreach (ObjectId id in ids)
            {
                DxTableWrapper2 table = new DxTableWrapper2(id);
                string dxefilename = table.GetExtractionFilename();
                if (dxefilename != null && dxefilename != "" && File.Exists(dxefilename))
                {
                    IDxExtractionSettings es;
                    try
                    {
                        es = DxExtractionSettings.FromFile(dxefilename);
                    }
                    catch (System.Exception ex)
                    {
                        DebugUtil.Assert(false, ex.Message);
                        continue;
                    }
                    if (IsUpdateNeeded(es))
                    {
                        if (auto)
                        {
                            updateids.Add(id);
                        }
                        else
                        {
                            // In publish mode there are no dialogs; the decision comes from the
                            // Publish bit and the skip list.
                            if (m_bIsPublishActive)
                            {
                                DxEval dxevalStatus = (DxEval)db.DxEval;
                                if ((dxevalStatus & DxEval.Publish) != DxEval.Publish)
                                {
                                    // If the drawing lacks the manual Publish bit, an empty list
                                    // is returned and no table of this drawing is updated,
                                    // including tables chosen earlier in the loop.
                                    return new List<Handle>();
                                }
                                string dbFilename = DxUtil.GetDatabaseFilename(db);
                                // Ignore out of date dxe/table combination if this file is in our ignore list
                                if (m_htPublishSkipDxUpdate.Contains(dbFilename.ToLower()))
                                {
                                    string strValue = (string)m_htPublishSkipDxUpdate[dbFilename.ToLower()];

                                    string[] strTokens = strValue.Split(new char[] { '*' });

                                    bool bSkip = false;
                                    foreach (string strToken in strTokens)
                                    {
                                        // Each '*'-separated entry is compared with
                                        // Internal.Utils.AreFilesSame, not by string equality.
                                        if (Internal.Utils.AreFilesSame(strToken, dxefilename))
                                        {
                                            bSkip = true;
                                            break;
                                        }
                                    }
                                    if (bSkip)
                                        continue;
                                }
                                updateids.Add(id);
                            }
                            else if (m_updateAll)
                            {
                                updateids.Add(id);
                            }
                            else
                            {
                                Dictionary<string, string> msgArgs = new Dictionary<string, string>();
                                msgArgs.Add("FullPathAndNameOfDXEFile", es.Filename);
                                string[] splitted = es.Filename.Split(new char[]{(char)'\\'});
                                msgArgs.Add("DXEFileNameWithExtension", splitted[splitted.Length-1]);

                                // The same outdated-table dialog as in OnBeginPublish. If it
                                // cannot be created, the table is not added.
                                TaskDialog dlg = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcDxOutdatedTable, msgArgs);
                                if (dlg != null)
                                {
                                    int result = dlg.Show(Application.MainWindow.Handle);
                                    if (result == AcadTaskDialogs.AcDxOutdatedTable_UpdateButon)
                                    {
                                        updateids.Add(id);
                                    }
                                    else if (result == AcadTaskDialogs.AcDxOutdatedTable_UpdateAllButon)
                                    {
                                        updateids.Add(id);
                                        // Every later outdated table in this pass, and in the rest
                                        // of the current command until the next reset, is taken
                                        // without asking.
                                        m_updateAll = true;
                                    }
                                    else if (result == AcadTaskDialogs.AcDxOutdatedTable_SkipUpdateButon)
                                    {
                                        continue;
                                    }
                                    else if (result == AcadTaskDialogs.AcDxOutdatedTable_SkipAllUpdatesButon)
                                    {
                                        // Skip All Updates ends the scan, but tables already
                                        // chosen are still returned and updated.
                                        break;
                                    }
                                    else
                                    {
                                        // Any other answer is unexpected; it is asserted and the
                                        // table is left as it is.
                                        DebugUtil.Assert(false);
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Converts the chosen ObjectIds into handles, which CheckAndUpdate and
            // UpdateTransmittedDwgDxTables resolve again through UpdateTables.
            List<Handle> cHandles = new List<Handle>();
            foreach (ObjectId objId in updateids)
                cHandles.Add(objId.Handle);

            return cHandles;
        }
        /// <summary>
        /// Clears only the Update All choice. The publish state is cleared separately in
        /// OnEndPublish.
        /// </summary>
        private void ResetNotificationSettings()
        {
            m_updateAll = false;
        }
        /// <summary>
        /// Resolves each handle in the given database, with createIfNotFound false, and updates
        /// that table. An exception rethrown by UpdateTable stops the remaining tables.
        /// </summary>
        public void UpdateTables(Database db, List<Handle> tblHds)
        {
            foreach (Handle tblHd in tblHds)
            {
                ObjectId retId = db.GetObjectId(false, tblHd, 0);
                UpdateTable(db, retId);
            }
        }
        /// <summary>
        /// Runs when a save starts with DBMOD at zero. It collects the tables whose settings files
        /// reference the drawing being saved, compared by full path with the working database's
        /// file, and whose stored time for that reference equals the drawing file's last access
        /// time. UpdateAtSaveButNothingChanged stamps these tables after the save.
        /// </summary>
        void SaveButNothingChanged(Database db)
        {
            // Exits at once when the database or the id list is missing.
            if (!DebugUtil.Verify(db != null))
                return;

            if (!DebugUtil.Verify(m_updateTableIds != null))
                return;

            ObjectIdCollection ids = GetDxTableIds(db);
            if (ids == null)
                return;

            // The list is filled fresh here; CommandWillStart has already cleared it as well.
            m_updateTableIds.Clear();

            // The working database's file stands for the drawing being saved.
            FileInfo saveDwgInfo = new FileInfo(DxUtil.GetDatabaseFilename(HostApplicationServices.WorkingDatabase));

            //following code collects the tables whose dxe references point to the saved drawing
            foreach (ObjectId id in ids)
            {
                IDxExtractionSettings es = GetDxeFileFromObjectId(id);
                if (! DebugUtil.Verify(es != null))
                    continue;

                //code to check the files of the dropped folders
                foreach(IDxFolder folder in es.DrawingDataExtractor.Settings.DrawingList.Folders)
                {
                    foreach(IDxFileReference fileref in folder.SelectedFiles)
                    {
                        string filename = fileref.Resolve(Path.GetDirectoryName(es.Filename));

                        if ((filename == null) || (filename.Length == 0))
                            continue;

                        FileInfo fileinfo = new FileInfo(filename);
                        if (!fileinfo.Exists)
                            continue;

                        // Only references that resolve to the saved drawing are considered. The
                        // paths are compared as exact strings, so a difference in case counts as a
                        // mismatch.
                        if (fileinfo.FullName != saveDwgInfo.FullName)
                            continue;

                        if (fileinfo.LastAccessTimeUtc != fileref.LastWriteTime)
                            continue;

                        // A table is added once, however many of its references match.
                        if (m_updateTableIds.Contains(id) == false)
                            m_updateTableIds.Add(id);
                    }
                }

                //code to check the dropped files
                foreach(IDxFileReference fileref in es.DrawingDataExtractor.Settings.DrawingList.Files)
                {
                    string filename = fileref.Resolve(Path.GetDirectoryName(es.Filename));

                    if ((filename == null) || (filename.Length == 0))
                        continue;

                    FileInfo fileinfo = new FileInfo(filename);
                    if (!fileinfo.Exists)
                        continue;

                    if (fileinfo.FullName != saveDwgInfo.FullName)
                        continue;

                    if (fileinfo.LastAccessTimeUtc != fileref.LastWriteTime)
                        continue;

                    if (m_updateTableIds.Contains(id) == false)
                        m_updateTableIds.Add(id);
                }
            }
        }

        /// <summary>
        /// Runs at the end of a no-change save, after the file has been written. For each collected
        /// table it sets the stored time of every reference to the saved drawing to that file's
        /// last access time, then saves the settings file. References to other drawings are left as
        /// they are.
        /// </summary>
        void UpdateAtSaveButNothingChanged()
        {
            // The working database again identifies the saved drawing, as it did in
            // SaveButNothingChanged.
            string strCurDwg = DxUtil.GetDatabaseFilename(HostApplicationServices.WorkingDatabase);
            FileInfo saveDwgInfo = new FileInfo(strCurDwg);

            //following code is written to update lastwrittentime of dxe reference's to the saved drawing
            foreach (ObjectId id in m_updateTableIds)
            {
                IDxExtractionSettings es = GetDxeFileFromObjectId(id);
                if (!DebugUtil.Verify(es != null))
                    continue;

                //code to update time stamp for the files of the dropped folders
                foreach(IDxFolder folder in es.DrawingDataExtractor.Settings.DrawingList.Folders)
                {
                    foreach(IDxFileReference fileref in folder.SelectedFiles)
                    {
                        string filename = fileref.Resolve(Path.GetDirectoryName(es.Filename));

                        if ((filename == null) || (filename.Length == 0))
                            continue;

                        FileInfo fileinfo = new FileInfo(filename);
                        if (!fileinfo.Exists)
                            continue;

                        if (fileinfo.FullName != saveDwgInfo.FullName)
                            continue;

                        // Folder references and the files listed directly in the drawing list are
                        // stamped in the same way.
                        fileref.LastWriteTime = fileinfo.LastAccessTimeUtc;
                    }
                }

                //code to update time stamp for the dropped files
                foreach(IDxFileReference fileref in es.DrawingDataExtractor.Settings.DrawingList.Files)
                {
                    string filename = fileref.Resolve(Path.GetDirectoryName(es.Filename));

                    if ((filename == null) || (filename.Length == 0))
                        continue;

                    FileInfo fileinfo = new FileInfo(filename);
                    if (!fileinfo.Exists)
                        continue;

                    if (fileinfo.FullName != saveDwgInfo.FullName)
                        continue;

                    fileref.LastWriteTime = fileinfo.LastAccessTimeUtc;
                }

                // Saved once per table, after both reference lists have been stamped.
                SaveDxe(es);
            }
        }

        /// <summary>
        /// Saves the settings and then writes the file's previous write time back, so saving only
        /// the timestamps does not change the settings file's own write time. Any failure,
        /// including es not being a DxExtractionSettings, is asserted and swallowed.
        /// </summary>
        void SaveDxe(IDxExtractionSettings es)
        {
            try
            {
                DxExtractionSettings des = es as DxExtractionSettings;
                FileInfo dxefileInfo = new FileInfo(es.Filename); //LastWriteTimeUtc returns incorrect while Save

                // Captured before Save, because Save writes the file and changes its write time.
                DateTime dxeDateTime = dxefileInfo.LastWriteTimeUtc;

                des.Save(es.Filename);

                // Restores the captured time on the same path once the save has finished.
                dxefileInfo.LastWriteTimeUtc = dxeDateTime;
            }
            catch (System.Exception ex)
            {
                DebugUtil.Assert(false, ex.Message);
                return;
            }
        }
        #endregion
        /// <summary>
        /// Set once in the constructor from Application.IsInBackgroundMode, and checked when a
        /// publish begins.
        /// </summary>
        bool m_bIsInBackgroundMode;
        /// <summary>
        /// Adds all six publisher handlers at most once. If Application.Publisher is null, nothing
        /// is added and the flag stays false, so a later call tries again.
        /// </summary>
        void InitializePublishReactors()
        {
            if (!m_bPublishEventsRegistered)
            {
                Publisher publisher = Application.Publisher;
                if (publisher != null)
                {
                    publisher.AboutToBeginBackgroundPublishing += new AboutToBeginBackgroundPublishingEventHandler(Publish_AboutToBeginBackgroundPublishing);
                    publisher.AboutToBeginPublishing += new AboutToBeginPublishingEventHandler(Publish_AboutToBeginPublishing);
                    publisher.BeginPublishingSheet += new BeginPublishingSheetEventHandler(Publish_BeginPublishingSheet);
                    publisher.AboutToEndPublishing += new AboutToEndPublishingEventHandler(Publish_AboutToEndPublishing);
                    publisher.EndPublish += new EndPublishEventHandler(Publish_EndPublish);
                    publisher.CancelledOrFailedPublishing += new CancelledOrFailedPublishingEventHandler(Publish_CancelledOrFailedPublishing);
                    m_bPublishEventsRegistered = true;
                }
            }
        }
        /// <summary>
        /// Removes the same six handlers only if they were registered. The flag is cleared, so a
        /// later InitializePublishReactors can add them again.
        /// </summary>
        void TerminatePublishReactors()
        {
            if (m_bPublishEventsRegistered)
            {
                Publisher publisher = Application.Publisher;
                if (publisher != null)
                {
                    publisher.AboutToBeginBackgroundPublishing -= new AboutToBeginBackgroundPublishingEventHandler(Publish_AboutToBeginBackgroundPublishing);
                    publisher.AboutToBeginPublishing -= new AboutToBeginPublishingEventHandler(Publish_AboutToBeginPublishing);
                    publisher.BeginPublishingSheet -= new BeginPublishingSheetEventHandler(Publish_BeginPublishingSheet);
                    publisher.AboutToEndPublishing -= new AboutToEndPublishingEventHandler(Publish_AboutToEndPublishing);
                    publisher.EndPublish -= new EndPublishEventHandler(Publish_EndPublish);
                    publisher.CancelledOrFailedPublishing -= new CancelledOrFailedPublishingEventHandler(Publish_CancelledOrFailedPublishing);
                    m_bPublishEventsRegistered = false;

                }
            }
        }

    }
}
