/*
 * Migrates ribbon customization from a source CUI section into a target one in a fixed order:
 * panels, then tabs, then contextual tab selectors, then a pass that rewrites ID references. The
 * panel and tab migrators receive the same UIDMap instance. The rewrite passes replace every
 * reference whose ID is a key in UIDMap with the mapped value. UpdateWorkspaceRibbonRefIDs applies
 * the same map to a separate workspace ribbon root, so it only has an effect once the map has
 * entries.
 */
using Autodesk.AutoCAD.ImportExportSettings;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.ValraTro;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Resources;
using Autodesk.AutoCAD.CustomMigrator;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.ValraTro.Properties;
using System.Windows;

namespace Autodesk.AutoCAD.ValraTro
{
    sealed internal class RibbonMigrator : AbstractCUIMigrator
    {

        private RibbonPanelMigrator PanelMigrator { get; set; }

        private RibbonTabMigrator TabMigrator { get; set; }
        private RibbonCTSMigrator CTSMigrator { get; set; }

        /// <summary>
        /// Keys are IDs as they appear before remapping, and values are the IDs that replace them;
        /// the CTS migrator is not given this map.
        /// </summary>
        private Dictionary<string, string> UIDMap { get; set; }

        public RibbonMigrator(CustomizationSection sourceCS, CustomizationSection targetCS, IFileLog logger)
            :base(sourceCS, targetCS, logger)
        {
            
            // The dictionary must exist before the sub-migrators are built so that both receive
            // this same instance.
            UIDMap = new Dictionary<string, string>();

            PanelMigrator = new RibbonPanelMigrator(sourceCS, targetCS, UIDMap, logger);
            TabMigrator = new RibbonTabMigrator(sourceCS, targetCS, UIDMap, logger);
            CTSMigrator = new RibbonCTSMigrator(sourceCS, targetCS, logger);
        }

        public void Migrate()
        {
            try
            {
                LogHelper.LogStartSection(LogSection.Ribbon);
            
                // Order matters: each step works on the target as left by the previous one.
                PanelMigrator.Migrate();
                TabMigrator.Migrate();

                // Migrate the ribbon TabSelector after things are properly updated since there are references
                // to Ribbon Tab in TabSelector.
                CTSMigrator.Migrate();
                // This runs last so it sees every map entry the earlier steps may have added.
                UpdateRibbonRefIDs();
            
            }
            finally
            {
                // The end-section log is written even if a step throws; the exception still
                // propagates to the caller.
                LogHelper.LogEndSection();
            }
        }

        private void UpdateRibbonRefIDs()
        {
            // Update the workspace item ref ID
            foreach (RibbonTabSource wspaceTab in TargetCS.MenuGroup.RibbonRoot.RibbonTabSources)
            {
                // Only panel references inside each tab source are remapped here; the tab sources'
                // own IDs are not touched.
                foreach (RibbonPanelSourceReference panelRef in wspaceTab.Items)
                {
                    if (UIDMap.ContainsKey(panelRef.PanelId))
                    {
                        LogHelper.LogMessage("The source panel[{0}] matches target panel[{1}], so the panel reference is updated.",
                            panelRef.PanelId,
                            UIDMap[panelRef.PanelId]);
                        //Update the source and target lists so migration of TMS data to PMS contains the same IDs.
                        panelRef.PanelId = UIDMap[panelRef.PanelId];
                    }
                }
            }

            // Update the IDs in the tabs selector for identifying which tab is visible in which 
            // worksppace
            foreach (RibbonTabSelector targetTabselector in TargetCS.MenuGroup.RibbonRoot.RibbonTabSelectors)
            {
                // Matches are collected first and changed in a second loop, so the Tabs collection
                // is never modified while it is being enumerated.
                StringCollection removeThese = new StringCollection();
                foreach (string s in targetTabselector.Tabs)
                {
                    if (UIDMap.ContainsKey(s))
                    {
                        removeThese.Add(s);
                    }
                }

                foreach (var k in removeThese)
                {
                    // Remove followed by Append moves the remapped ID to the end; for example,
                    // tabs [A, B] with A mapped to X become [B, X].
                    targetTabselector.Remove(k);
                    targetTabselector.Append(UIDMap[k]);

                    //Log what has happened here.
                    LogHelper.LogMessage("The source tab[{0}] matches target tab[{1}], so the tab reference was updated.",
                            k, UIDMap[k]);
                }
            }
        }

        public void UpdateWorkspaceRibbonRefIDs(WSRibbonRoot wSRibbonRoot)
        {
            // update ribbon panel and tab references based on our remap dictionary

            if (wSRibbonRoot == null || wSRibbonRoot.WorkspaceTabs == null)
                return;

            // The null check covers only the root and WorkspaceTabs, so each tab's Panels
            // collection is enumerated without a null check.
            foreach (WSRibbonTabSourceReference wspaceTab in wSRibbonRoot.WorkspaceTabs)
            {
                if (UIDMap.ContainsKey(wspaceTab.TabId))
                {
                    LogHelper.LogMessage("The source tab[{0}] matches target tab[{1}], so the tab reference is updated.",
                            wspaceTab.TabId,
                            UIDMap[wspaceTab.TabId]);

                    // The tab ID and its panel IDs are remapped independently, so a tab without a
                    // map entry can still have its panels updated.
                    wspaceTab.TabId = UIDMap[wspaceTab.TabId];
                }

                foreach (WSRibbonPanelSourceReference panelRef in wspaceTab.Panels)
                {
                    if (UIDMap.ContainsKey(panelRef.PanelId))
                    {
                        LogHelper.LogMessage("The source panel[{0}] matches target panel[{1}], so the panel reference is updated.",
                            panelRef.PanelId,
                            UIDMap[panelRef.PanelId]);
                        //Update the source and target lists so migration of TMS data to PMS contains the same IDs.
                        panelRef.PanelId = UIDMap[panelRef.PanelId];
                    }
                }
            }
        }
    }
}
