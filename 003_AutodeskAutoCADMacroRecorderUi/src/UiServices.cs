/*
 * Keeps one shared object that turns recorder and application events into display-state changes
 * for the action recorder panel and its tree. Recorder document, node, state and macro-collection
 * events reach handlers that look up or create per-document data (UIDocData) and named idle
 * display states. Those handlers then call SetDisplayState, which updates the chosen state and
 * raises StateChanged to UI listeners. Idle states are kept by macro name in one collection that
 * all documents share, while recording and playback states live on the active document's data. The
 * Idle event refreshes a dirty current state, and the quit events mute reset notifications while
 * the application shuts down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
	/// <summary>
    /// A singleton class to cache all of the ui related info and access all of the other singletons.
    /// That is, the main Recorder interface goes through an instance of UiServices to get to all of the 
    /// other classes in the program.  It is the "Model" in Model - View - Control interface.  
    /// </summary>
    internal class UiServices : IDisposable
    {
        /// <summary>
        /// Created on the first successful call to Instance and then returned by every later call.
        /// </summary>
        private static UiServices m_uiServices = null;

        /// <summary>
        /// Source of recorder events and macro data; if it is null when constructed, no event
        /// subscriptions are made at all.
        /// </summary>
        private RecorderServices m_recServices;

        /// <summary>
        /// True from BeginQuit or QuitWillStart until QuitAborted; while set,
        /// FireStateChanged(StateChangeEvent) raises nothing.
        /// </summary>
        private bool m_bIsQuitting;

        /// <summary>
        /// Backing delegates for the three public events; the firing code reads these fields
        /// directly.
        /// </summary>
        private UiStateChangeEventHandler m_eUiStateChanged;
        private MacroMRUListEventHandler m_eMruNodeChanged;
        private MacroNameCollectionEventHandler m_eMacroNodeChanged;
        
        #region  Event handlers
        /// <summary>
        /// Add and remove use a compare-and-swap loop: the combined delegate is stored only if the
        /// field still holds the value that was read, otherwise the loop retries, so two threads
        /// subscribing at once cannot lose a handler.
        /// </summary>
        public event UiStateChangeEventHandler StateChanged
        {
            add
            {
                UiStateChangeEventHandler eSav, eNew;
                do
                {
                    eSav = this.m_eUiStateChanged;
                    eNew = (UiStateChangeEventHandler)Delegate.Combine(eSav, value);
                }
                while (eSav != System.Threading.Interlocked.CompareExchange<UiStateChangeEventHandler>(ref this.m_eUiStateChanged, eNew, eSav));
            }
            remove
            {
                UiStateChangeEventHandler eSav, eNew;
                do
                {
                    eSav = this.m_eUiStateChanged;
                    eNew = (UiStateChangeEventHandler)Delegate.Remove(eSav, value);
                    
                }
                while (eSav != System.Threading.Interlocked.CompareExchange<UiStateChangeEventHandler>(ref this.m_eUiStateChanged, eNew, eSav));
            }
        }

        /// <summary>
        /// Raised by Macros_MacroMRUListModified with the macro manager as sender; this class
        /// changes no state of its own for it.
        /// </summary>
        public event MacroMRUListEventHandler MacroMRUListChanged
        {
            add
            {
                MacroMRUListEventHandler eSav, eNew;
                do
                {
                    eSav = this.m_eMruNodeChanged;
                    eNew = (MacroMRUListEventHandler)Delegate.Combine(eSav, value);
                }
                while (eSav != System.Threading.Interlocked.CompareExchange<MacroMRUListEventHandler>(ref this.m_eMruNodeChanged, eNew, eSav));
            }
            remove
            {
                MacroMRUListEventHandler eSav, eNew;
                do
                {
                    eSav = this.m_eMruNodeChanged;
                    eNew = (MacroMRUListEventHandler)Delegate.Remove(eSav, value);

                }
                while (eSav != System.Threading.Interlocked.CompareExchange<MacroMRUListEventHandler>(ref this.m_eMruNodeChanged, eNew, eSav));
            }
        }

        /// <summary>
        /// Raised from recServices_MacroCollectionModified before this class adjusts its idle
        /// display states for the same change.
        /// </summary>
        public event MacroNameCollectionEventHandler MacroNameCollectionChanged
        {
            add
            {
                MacroNameCollectionEventHandler eSav, eNew;
                do
                {
                    eSav = this.m_eMacroNodeChanged;
                    eNew = (MacroNameCollectionEventHandler)Delegate.Combine(eSav, value);
                }
                while (eSav != System.Threading.Interlocked.CompareExchange<MacroNameCollectionEventHandler>(ref this.m_eMacroNodeChanged, eNew, eSav));
            }
            remove
            {
                MacroNameCollectionEventHandler eSav, eNew;
                do
                {
                    eSav = this.m_eMacroNodeChanged;
                    eNew = (MacroNameCollectionEventHandler)Delegate.Remove(eSav, value);

                }
                while (eSav != System.Threading.Interlocked.CompareExchange<MacroNameCollectionEventHandler>(ref this.m_eMacroNodeChanged, eNew, eSav));
            }
        }
        #endregion

        /// <summary>
        /// These are used to translate from a given node to it's corresponding UiNode.
        /// </summary>
        private static UiNodeMap m_nodeTypeMap = new UiNodeMap();

        /// <summary>
        /// One UIDocData per document, created on first request by GetDocData and removed when the
        /// recorder reports the document destroyed.
        /// </summary>
        private Dictionary<Document, UIDocData> m_docDataColl = new Dictionary<Document, UIDocData>();
        /// <summary>
        /// Idle display states keyed by macro name and shared across documents; its Current is the
        /// state shown while a document is idle.
        /// </summary>
        private UiDisplayStateCollection m_idleDisplayStates = new UiDisplayStateCollection();
        /// <summary>
        /// The state the UI shows now; NullState rather than null means nothing is shown, and
        /// SetDisplayState compares it by reference.
        /// </summary>
        private UIDisplayState m_currentDisplayState = UIDisplayState.NullState;

        private bool m_IsTreePanelExpanded = false;

        /// <summary>
        /// Ribbon panel whose tab events are hooked, kept so the same tab can be unhooked in
        /// Dispose.
        /// </summary>
        private RibbonPanel panel;

        private RecorderTreeView m_treeview;

        /// <summary>
        /// Private, so the only way in is Instance.
        /// </summary>
        private UiServices()
        {
            // If this is null then nothing is going to work.
            m_recServices = RecorderServices.Instance() as RecorderServices;
            // When the recorder is missing the constructor stops here, and the instance exists
            // with no handlers attached.
            if (!DebugUtil.Verify(m_recServices != null)) return;

            m_recServices.CurrentDocumentChanged += new CurrentDocumentChangedEventHandler(recServices_CurrentDocumentChanged);
            m_recServices.NodeModified += new NodeModifiedEventHandler(recServices_NodeModified);
            m_recServices.RecorderStateChanged += new RecorderStateChangedEventHandler(recServices_RecorderStateChanged);
            m_recServices.Macros.MacroCollectionModified += new MacroNameCollectionEventHandler(recServices_MacroCollectionModified);
            m_recServices.Macros.MacroMRUListModified += new MacroMRUListEventHandler(Macros_MacroMRUListModified);
            Application.SystemVariableChanged += new SystemVariableChangedEventHandler(Application_SystemVariableChanged);
            Application.Idle += new EventHandler(Application_Idle);

            // Both quit notifications go to the same handler, so whichever arrives first mutes
            // state-change events.
            Application.BeginQuit += new EventHandler(Application_BeginQuit);
            Application.QuitWillStart += new EventHandler(Application_BeginQuit);

            Application.QuitAborted += new EventHandler(Application_QuitAborted);

            // If the action recorder panel does not exist yet, no tab events are hooked by this
            // call.
            HookRecorderPanelVisibleChangedEvent();  
        }

        /// <summary>
        /// Access general notification of state change.
        /// </summary>
        /// <returns></returns>
        public static UiServices Instance()
        {
            // Returns null and creates nothing while the recorder has no instance, so callers must
            // check the result.
            if (RecorderServices.Instance() == null)
            {
                return null;
            }

            // Created on the first call; there is no lock around this check.
            if (null == m_uiServices)
            {
                m_uiServices = new UiServices();
            }
            return m_uiServices;
        }

        /// <summary>
        /// Taken from the static flag, which is set once per process.
        /// </summary>
        internal bool ShowAllNodes { get { return m_bShowAllNodes; } }

        public RecorderServices RecorderServices { get { return m_recServices; } set { m_recServices = value; } }

        static bool m_bShowAllNodes = false;
        static UiServices()
        {
            // Only the exact value "1" turns the flag on; an unset variable gives null and leaves
            // it off.
            m_bShowAllNodes = Environment.GetEnvironmentVariable("SHOWALLNODES") == "1";
        }
        /// <summary>
        /// Removes the handlers the constructor added; a new delegate for the same method and
        /// target compares equal to the subscribed one, so the matching handler is removed.
        /// </summary>
        public void Dispose()
        {
            this.m_recServices.CurrentDocumentChanged -= new CurrentDocumentChangedEventHandler(this.recServices_CurrentDocumentChanged);
            this.m_recServices.NodeModified -= new NodeModifiedEventHandler(this.recServices_NodeModified);
            this.m_recServices.RecorderStateChanged -= new RecorderStateChangedEventHandler(this.recServices_RecorderStateChanged);
            this.m_recServices.Macros.MacroCollectionModified -= new MacroNameCollectionEventHandler(this.recServices_MacroCollectionModified);
            this.m_recServices.Macros.MacroMRUListModified -= new MacroMRUListEventHandler(this.Macros_MacroMRUListModified);
            Application.SystemVariableChanged -= new SystemVariableChangedEventHandler(Application_SystemVariableChanged);
            Application.Idle -= new EventHandler(Application_Idle);
            Application.BeginQuit -= new EventHandler(Application_BeginQuit);
            Application.QuitWillStart -= new EventHandler(Application_BeginQuit);
            Application.QuitAborted -= new EventHandler(Application_QuitAborted);

            UnhookRecorderPanelVisibleChangedEvent();
        }

        public UIDocData GetDocData()
        {
            // Uses the active MDI document; with no active document the overload returns null.
            return GetDocData(Application.DocumentManager.MdiActiveDocument);
        }


        /// <summary>
        /// Creates the data lazily and caches it, so repeated calls for one document return the
        /// same object; a null document returns null instead of adding an entry.
        /// </summary>
        public  UIDocData GetDocData(Document doc)
        {
            if (doc == null) return null;

            UIDocData docData = null;

            if (!m_docDataColl.TryGetValue(doc, out docData))
            {
                docData = new UIDocData(doc);
                m_docDataColl[doc] = docData;
            }

            return docData;
        }

        /// <summary>
        /// Abstract interface to get at the current macro.
        /// </summary>
        public INode CurrentMacro
        {
            get
            {
                // The macro node of the shown state, or null while NullState is shown.
                return (m_currentDisplayState != UIDisplayState.NullState ? m_currentDisplayState.UiMacroNode.INode : null);
            }
        }
        internal UIDisplayState CurrentIdleDisplayState { get { return m_idleDisplayStates.Current; } }


        /// <summary>
        /// Because GetDocData creates data for any non-null document, the idle fallback is used
        /// only when doc is null.
        /// </summary>
        internal UIDisplayState GetDisplayState(Document doc)
        {
            UIDocData docData = GetDocData(doc);
            if (docData != null)
            {
                return docData.DisplayState;
            }

            return CurrentIdleDisplayState;
        }

        public UIDisplayState GetCurrentDisplayState()
        {
            return this.GetDisplayState(Application.DocumentManager.MdiActiveDocument);
        }

        /// <summary>
        /// Access to the macro node map.
        /// </summary>
        public static UiNodeMap NodeMap
        {
            get { return UiServices.m_nodeTypeMap; }
        }

        public bool IsTreePanelExpanded 
        {
            get
            {
                return m_IsTreePanelExpanded;
            }
            set
            {
                m_IsTreePanelExpanded = value;
            }
        }

        public RecorderTreeView TreePanel
        {
            get
            {
                return m_treeview;
            }
            set
            {
                m_treeview = value;
            }
        }

        #region UiStateChangeEventFiring
        /// <summary>
        /// Old and new state in the arguments are both the current state, since the event reports a
        /// change inside the shown state.
        /// </summary>
        internal virtual void FireStateChanged(StateChangeEvent eId)
        {
            if (m_bIsQuitting) return;

            UiStateChangeEventArgs e = new UiStateChangeEventArgs(eId, m_currentDisplayState, m_currentDisplayState);
            FireStateChanged(e);
        }
        /// <summary>
        /// Unlike the overload above, this one does not check the quitting flag.
        /// </summary>
        internal virtual void FireStateChanged(UiStateChangeEventArgs e)
        {
            if (this.m_eUiStateChanged != null)
            {
                this.m_eUiStateChanged(this, e);
            }
        }
        /// <summary>
        /// Reports a selection inside the shown state; the display state itself does not change.
        /// </summary>
        internal void FireSelectedNodeChanged(IUiNode node)
        {
            UiStateChangeEventArgs e = new UiStateChangeEventArgs(StateChangeEvent.SelectedNodeChanged, m_currentDisplayState, m_currentDisplayState, node);
            FireStateChanged(e);
        }

        #endregion

        #region Recorder Event Handlers
        internal void recServices_CurrentDocumentChanged(object services, DocumentEventArgs ea)
        {
            // Only Destroyed, Created and Activated are handled; every other id returns at once.
            switch (ea.Id)
            {
                default:
                    return;

                case DocumentEventArgs.EventId.Destroyed:
                    // Drops the document's cached data and resets the panel animation to idle.
                    m_docDataColl.Remove(ea.docData.Doc);
                    AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Idle);
                    break;

                case DocumentEventArgs.EventId.Created:
                    {
                        // GetDisplayState has already created this document's data, so the
                        // GetDocData call below returns that same cached entry.
                        this.SetDisplayState(GetDisplayState(ea.docData.Doc));
                        UIDocData docData = GetDocData(ea.docData.Doc);
                        if (docData != null)
                        {
                            AcMrUiUtil.StartRecorderPanelAnimation(docData.Mode);
                        }
                        break;
                    }

                case DocumentEventArgs.EventId.Activated:
                    this.SetDisplayState(GetDisplayState(ea.docData.Doc));
                    UIDocData docDataActivated = GetDocData(ea.docData.Doc);
                    if (docDataActivated != null)
                    {
                        // The animation is first reset to Idle and then started in the activated
                        // document's mode; for example, switching to a document that is recording
                        // runs Idle then Recording, and switching to an idle one runs Idle twice.
                        AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Idle);
                        AcMrUiUtil.StartRecorderPanelAnimation(docDataActivated.Mode);
                    }
                    break;
            }
        }

        internal void recServices_NodeModified(object senderNode, NodeModifiedEventArgs ea)
        {
            // Senders that are neither nodes nor the macro manager are ignored.
            if (!DebugUtil.Verify(senderNode is INode || senderNode is IMacroManager)) return;

            // Only top-level macro nodes, those with no parent, start or end the playback UI;
            // events from nested macro nodes change nothing here.
            if (senderNode is IMacroNode && ea.Node is IMacroNode)
            {
                IMacroNode macroNode = ea.Node as IMacroNode;
                if (macroNode != null)
                {
                    if (macroNode.Parent == null)
                    {
                        if (ea.Id == NodeModifiedEventArgs.EventId.NodePlayed)
                        {
                            StartPlayback(macroNode);
                        }
                        else if (ea.Id == NodeModifiedEventArgs.EventId.NodePlaybackDone)
                        {
                            EndPlayback(ea.Node as IMacroNode);
                        }
                    }
                }
            }
        }

        internal void recServices_RecorderStateChanged(object senderRecorder, EventArgs ea)
        {
            // The root node of the active document's recorder, passed on as the macro being
            // recorded or just finished.
            IMacroNode rootMacroNode = m_recServices.GetDocumentData().MacroRecorder.RootNode as IMacroNode;

            // Decides by the active document's mode after the change: Recording starts the
            // recording UI, and any other mode, Idle or Playback, ends it.
            if (GetDocData().Mode == RecordingMode.Recording)
            {
                StartRecording(rootMacroNode);
            }
            else
            {
                EndRecording(rootMacroNode);
            }

        }

        private void Macros_MacroMRUListModified(object macroMgr, MacroMRUListEventArgs ea)
        {
            if (this.m_eMruNodeChanged != null)
            {
                this.m_eMruNodeChanged(macroMgr, ea);
            }
        }

        internal void recServices_MacroCollectionModified(object macroMgr, MacroProxyModifiedEventArgs ea)
        {
            // Subscribers are told before the idle states change, so during their handlers the
            // current display state is still the old one.
            if (this.m_eMacroNodeChanged != null)
            {
                this.m_eMacroNodeChanged(macroMgr, ea);
            }
            if (!DebugUtil.Verify(null != ea)) return;

            if ((ea.Id == MacroProxyModifiedEventArgs.EventId.CollectionCleared))
            {
                // Clearing the macro collection drops every idle display state but leaves the
                // shown state as it is.
                m_idleDisplayStates.Clear();
                return;
            }

            if (!DebugUtil.Verify(null != ea.Proxy)) return;

            UIDisplayState oldDisplayState = GetCurrentDisplayState();
            MacroProxy proxy = ea.Proxy;
            string proxyName = proxy.Name;

            // When a macro is added or promoted, any idle state stored under its name is dropped;
            // if that dropped state was the one shown, the display moves to the idle state of the
            // second MRU entry.
            if (ea.Id == MacroProxyModifiedEventArgs.EventId.Element_Added || ea.Id == MacroProxyModifiedEventArgs.EventId.Element_PromotedToEndEXDirectly)
            {
                UIDisplayState displayState = null;
                if (m_idleDisplayStates.TryGetValue(proxyName, out displayState))
                {
                    m_idleDisplayStates.Remove(proxyName);
                }

                if (ReferenceEquals(displayState, oldDisplayState))
                {
                    // For example, with MRU list ["A","B"] and the state for "A" shown, adding "A"
                    // shows the stored idle state for "B", or NullState if none is stored; a list
                    // with fewer than two entries shows NullState.
                    if (m_recServices.Macros.MRUList.Count < 2)
                    {
                        SetDisplayState(UIDisplayState.NullState);
                    }
                    else
                    {
                        // The entry at index 0 is skipped and index 1 is used.
                        string topName = m_recServices.Macros.MRUList[1];

                        UIDisplayState topUiDisplayState = null;
                        if (!m_idleDisplayStates.TryGetValue(topName, out topUiDisplayState))
                        {
                            topUiDisplayState = UIDisplayState.NullState;
                        }

                        SetDisplayState(topUiDisplayState);
                    }
                }
            }
            else if (ea.Id == MacroProxyModifiedEventArgs.EventId.Element_Renamed)
            {
                // The event carries the new name: any state already stored under that name is
                // removed, then the remaining states are searched for one whose macro node is this
                // proxy, and that one is moved under the new name and shown.
                UIDisplayState renamedUiDisplayState = null;
                string oldName = null;
                if (m_idleDisplayStates.TryGetValue(proxyName, out renamedUiDisplayState))
                {
                    m_idleDisplayStates.Remove(proxyName);
                }

                foreach (KeyValuePair<string, UIDisplayState> idleDisplayState in m_idleDisplayStates)
                {
                    // Matched by reference to the proxy, not by name, since the stored key is
                    // still the old name; for example, a state under "Old" whose node is the proxy
                    // now named "New" is re-keyed to "New".
                    if (ReferenceEquals(idleDisplayState.Value.UiMacroNode.INode, proxy))
                    {
                        oldName = idleDisplayState.Key;
                        renamedUiDisplayState = idleDisplayState.Value;
                        break;
                    }
                }
                if (renamedUiDisplayState != null)
                {
                    // We found an idleDisplayState renamed .. so change the name in our list.
                    m_idleDisplayStates.Remove(oldName);
                    m_idleDisplayStates[proxyName] = renamedUiDisplayState;
                    SetDisplayState(renamedUiDisplayState);
                }
            }
        }
        #endregion //Event handlers

        internal void Application_SystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
        {
            // Notifications that report no change are ignored.
            if (!e.Changed) return;

            UIDocData uiDocData = GetDocData();
            if (uiDocData == null) return;

            // Each unit variable is cached as a string on the active document's data, and the
            // shown state updates only when the new string differs; for example, LUPREC going from
            // 4 to 2 stores "2" and calls Update once, while a repeat notification with 2 does
            // nothing. Variables not listed fall to default and are ignored.
            switch (e.Name.ToUpper())
            {
                default:
                    break;
                case "ANGBASE":
                    {
                        string sa = (Application.GetSystemVariable("ANGBASE")).ToString();
                        if (sa != uiDocData.UnitVars.AngBase)
                        {
                            uiDocData.UnitVars.AngBase = sa;
                            m_currentDisplayState.Update();
                        }
                    }
                    break;

                case "LUNITS":
                    {
                        string sa = (Application.GetSystemVariable("LUNITS")).ToString();
                        if (sa != uiDocData.UnitVars.LUnits)
                        {
                            uiDocData.UnitVars.LUnits = sa;
                            m_currentDisplayState.Update();
                        }
                    }
                    break;

                case "LUPREC":
                    {
                        string sa = (Application.GetSystemVariable("LUPREC")).ToString();
                        if (sa != uiDocData.UnitVars.LuPrec)
                        {
                            uiDocData.UnitVars.LuPrec = sa;
                            m_currentDisplayState.Update();
                        }
                    }
                    break;

                case "AUNITS":
                    {
                        string sa = (Application.GetSystemVariable("AUNITS")).ToString();
                        if (sa != uiDocData.UnitVars.AUnits)
                        {
                            uiDocData.UnitVars.AUnits = sa;
                            m_currentDisplayState.Update();
                        }
                    }
                    break;

                case "AUPREC":
                    {
                        string sa = ((Application.GetSystemVariable("AUPREC")).ToString());
                        if (sa != uiDocData.UnitVars.AuPrec)
                        {
                            uiDocData.UnitVars.AuPrec = sa;
                            m_currentDisplayState.Update();
                        }
                    }
                    break;

                case "ANGDIR":
                    {
                        string sa = ((Application.GetSystemVariable("ANGDIR")).ToString());
                        if (sa != uiDocData.UnitVars.AngDir)
                        {
                            uiDocData.UnitVars.AngDir = sa;
                            m_currentDisplayState.Update();
                        }
                    }
                    break;

                case "UNITMODE":
                    {
                        string sa = ((Application.GetSystemVariable("UNITMODE")).ToString());
                        if (sa != uiDocData.UnitVars.UnitMode)
                        {
                            uiDocData.UnitVars.UnitMode = sa;
                            m_currentDisplayState.Update();
                        }
                    }
                    break;
            }
        }


        internal void Application_Idle(object sender, EventArgs e)
        {
            // Runs on every idle cycle, but updates only when the shown state reports itself
            // dirty.
            SyncToCurrentDisplayState();
        }

        /// <summary>
        /// We track the AutoCAD quitting process, so we don't have to respond to statechanged events.
        /// </summary>
        internal void Application_QuitAborted(object sender, EventArgs e)
        {
            // Turns reset notifications back on after a cancelled quit.
            m_bIsQuitting = false;
        }

        internal void Application_BeginQuit(object sender, EventArgs e)
        {
            m_bIsQuitting = true;
        }
       
        private void panel_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {}

        /// <summary>
        /// The ui "callback" function in response to recorderState going into Recording.
        /// </summary>
        internal void StartRecording(IMacroNode macroNode)
        {
            // The animation starts before the mode check below, so it runs even if that check
            // fails.
            AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Recording);

            UIDocData docData = GetDocData();
            // recServices_RecorderStateChanged calls this only once the active document is in
            // Recording.
            if (!DebugUtil.Verify(docData.Mode == RecordingMode.Recording)) return;

            // Any playback state is cleared, and the recording state wraps a fresh UI node built
            // for the root macro.
            docData.PlayDisplayState = UIDisplayState.NullState;
            docData.RecordDisplayState = new UIDisplayState(CreateUiNode(macroNode) as UiMacroNode);

            // This installs the recording UI state as the Current UI state in the interface.
            SetDisplayState(docData.RecordDisplayState);
        }

        /// <summary>
        /// The ui "callback" function in response to recorderState going into Stopped.
        /// </summary>
        internal void EndRecording(IMacroNode macroNode)
        {
            DebugUtil.Assert(macroNode != null);

            AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Idle);

            // The finished macro's name becomes the key for its idle state.
            string macroName = macroNode.Name;
            UIDocData docData = GetDocData();

            // Record this state to the new macro ...
            m_idleDisplayStates[macroName] = docData.RecordDisplayState;

            // ... and make it current.
            m_idleDisplayStates.Current = docData.RecordDisplayState;
            // The record state object now belongs to the idle collection under the macro name; the
            // document only drops its reference to it. m_currentDisplayState still points to that
            // same object, so Reset is fired directly without calling SetDisplayState.
            docData.RecordDisplayState = UIDisplayState.NullState;
            FireStateChanged(StateChangeEvent.Reset);

        }

        /// <summary>
        /// The ui "callback" function in response to recorderState going into Playing.
        /// </summary>
        internal void StartPlayback(IMacroNode macroNode)
        {
            // The panel, cursor and animation switch to playback before the checks below, so they
            // switch even when the method returns early.
            AcMrUiUtil.ShowRecorderPanel(RecordingMode.Playback);
            Commands.SetCursorBitmapWhilePlayingback(true);
            AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Playback);

            string macroName = macroNode.Name;
            UIDocData docData = GetDocData();

            // Don't allow "playback" to nest while recording.
            if (docData.Mode != RecordingMode.Recording)
            {
                // A playback state already on this document is kept; a second play returns without
                // replacing it.
                if (docData.PlayDisplayState != UIDisplayState.NullState)
                {
                    return;
                }

                docData.RecordDisplayState = UIDisplayState.NullState;
                // When this macro has a stored idle state, the playback state is cloned from it
                // onto a new UI node; otherwise a fresh state is built.
                if (m_idleDisplayStates.ContainsKey(macroName))
                {
                    docData.PlayDisplayState = m_idleDisplayStates[macroName].Clone(CreateUiNode(macroNode) as UiMacroNode);
                }
                else
                {
                    docData.PlayDisplayState = new UIDisplayState(CreateUiNode(macroNode) as UiMacroNode);
                }

                SetDisplayState(docData.PlayDisplayState);
            }
        }

        /// <summary>
        /// The ui "callback" function in response to recorderState going into Stopped.
        /// </summary>
        internal void EndPlayback(IMacroNode macroNode)
        {
            DebugUtil.Assert(macroNode != null);

            Commands.SetCursorBitmapWhilePlayingback(false);
            AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Idle);

            UIDocData docData = GetDocData();
            // Idle state is restored only when the document is in Playback mode; when it is
            // recording, the Recording animation is restarted, since Idle was just set above.
            if (docData.Mode == RecordingMode.Playback)
            {
                #region Make sure playback state exists.
                // With no playback state there is nothing to restore, and the cursor and animation
                // stay as just set.
                if (docData.PlayDisplayState == UIDisplayState.NullState)
                {
                    return;
                }
                #endregion

                string macroName = macroNode.Name;

                // Restore the idleDisplayState state back to what it was before this latest playback
                // if it exists. (Except if this latest playback was the first playback.)
                if (m_idleDisplayStates.ContainsKey(macroName))
                {
                    m_idleDisplayStates.Current = m_idleDisplayStates[macroName];
                }

                // Failing that, try to get anything still available ...
                else if (m_idleDisplayStates.Count > 0)
                {
                    // Takes whichever entry the enumerator yields first, so which macro is shown
                    // depends on the collection's order.
                    IEnumerator<UIDisplayState> iter = (IEnumerator<UIDisplayState>)m_idleDisplayStates.Values.GetEnumerator();
                    if (iter.MoveNext() && DebugUtil.Verify(iter.Current != null))
                    {
                        m_idleDisplayStates.Current = iter.Current;
                    }
                }

                // ... else null state.
                else
                {
                    m_idleDisplayStates.Current = UIDisplayState.NullState;
                }

                // The playback state is dropped before the idle state is shown again.
                docData.PlayDisplayState = UIDisplayState.NullState;

                SetDisplayState(m_idleDisplayStates.Current);

            }
            else if (docData.Mode == RecordingMode.Recording)
            {
                AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Recording);
            }
        }

        /// <summary>
        /// This is the hook for all of the node creation.  This method is mostly a pass-through ...
        /// </summary>
        internal IUiNode CreateUiNode(INode node)
        {
            // The shared node map chooses which UI node type to build for the given node.
            return m_nodeTypeMap.CreateUiNode(node);
        }

        /// <summary>
        /// This sets the active auto ui state.
        /// </summary>
        internal void SetDisplayState(INode node)
        {
            // While recording or playing, the node is ignored and the document's own display state
            // is shown. While idle, the stored state for the macro's name is disposed and rebuilt
            // from the node, so each call creates a new UI tree.
            UIDisplayState displayState = UIDisplayState.NullState;
            UIDocData docData = GetDocData();
            if (docData != null && RecordingMode.Idle != docData.Mode)
            {
                // When recording or playback ...
                displayState = docData.DisplayState;

            }
            else
            {
                IMacroNode rootMacroNode = node as IMacroNode;
                // A node that is not a macro node returns without changing the display.
                if (!DebugUtil.Verify(null != rootMacroNode)) return;

                string macroName = rootMacroNode.Name;
                if (this.m_idleDisplayStates.ContainsKey(macroName))
                {
                    // Get rid of the current IdleDisplayState ...
                    m_idleDisplayStates[macroName].Dispose();
                    m_idleDisplayStates.Remove(macroName);
                }

                m_idleDisplayStates[macroName] = new UIDisplayState(CreateUiNode(node) as UiMacroNode);
                displayState = m_idleDisplayStates[macroName];

            }
            if (UIDisplayState.NullState != displayState)
            {
                DebugUtil.Assert(displayState.UiMacroNode != null);
            }

            SetDisplayState(displayState);
        }

        internal void SetDisplayState(UIDisplayState state)
        {
            DebugUtil.Assert(null != state); // can't be null, but can be NullState
            UIDocData docData = GetDocData();
            // For an idle document the state also becomes the idle Current, even when it is
            // already shown.
            if (docData != null && RecordingMode.Idle == docData.Mode)
            {
                m_idleDisplayStates.Current = state;
            }

            // Passing the state already shown does nothing more, and no event is raised.
            if (ReferenceEquals(m_currentDisplayState, state))
            {
                return;
            }

            // The arguments are built before the field changes, so they hold both the new and the
            // old state.
            UiStateChangeEventArgs eArgs = new UiStateChangeEventArgs(StateChangeEvent.Reset, state, m_currentDisplayState);

            m_currentDisplayState = state;
            // The new state is updated before listeners are told, so they see it refreshed.
            state.Update();
            FireStateChanged(eArgs);
        }

        internal void SyncToCurrentDisplayState()
        {
            UIDisplayState currentDisplayState = GetCurrentDisplayState();
            // The result can be null when the stored state is null, hence the check before reading
            // Dirty.
            if (currentDisplayState != null && currentDisplayState.Dirty)
            {
                currentDisplayState.Update();
            }
        }

        internal void HookRecorderPanelVisibleChangedEvent()
        {
            // The panel's ribbon tab drives the animation and lock state through the two handlers
            // below.
            panel = AcMrUiUtil.GetActionRecorderPanel();
            if (panel != null)
            {
                panel.Tab.Activated += new EventHandler(Tab_Activated);
                panel.Tab.Deactivated += new EventHandler(Tab_Deactivated);
            }
        }

        internal void Tab_Deactivated(object sender, EventArgs e)
        {
            UIDocData docData = GetDocData();
            if (docData != null)
            {
                // Leaving the tab sets the animation back to idle whenever a document is active.
                AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Idle);
            }
        }

        internal void Tab_Activated(object sender, EventArgs e)
        {
            UIDocData docData = GetDocData();
            if (docData != null)
            {
                AcMrUiUtil.ShowRecorderPanel(docData.Mode);
                AcMrUiUtil.StartRecorderPanelAnimation(docData.Mode);
                // While idle, the panel is locked if the ACTBASEPOINT command is active; in every
                // other case it is unlocked.
                if (RecordingMode.Idle == docData.Mode && Utils.IsCommandActive("ACTBASEPOINT"))
                {
                    AcMrUiUtil.LockActionRecorderUi();
                }
                else
                {
                    AcMrUiUtil.UnlockActionRecorderUi();
                }
            }
        }

        internal void UnhookRecorderPanelVisibleChangedEvent()
        {
            // Uses the panel stored when the events were hooked; if none was found then, nothing
            // is removed.
            if (panel != null)
            {
                panel.Tab.Activated -= new EventHandler(Tab_Activated);
                panel.Tab.Deactivated -= new EventHandler(Tab_Deactivated);
            }
        }
    }
}
