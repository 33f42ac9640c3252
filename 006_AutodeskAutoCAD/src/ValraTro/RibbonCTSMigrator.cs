using System.Linq;
using Autodesk.AutoCAD.Customization;
using System.Xml.Xsl;

namespace Autodesk.AutoCAD.ValraTro
{
    /// <summary>
    /// Migrates ribbon tab selectors from the source customization section onto the target, then
    /// drops target selectors with no source counterpart.
    /// </summary>
    class RibbonCTSMigrator : AbstractCUIMigrator
    {
        public RibbonCTSMigrator(CustomizationSection sourceCUIx, CustomizationSection targetCUIx, CustomMigrator.IFileLog logger)
            :base(sourceCUIx, targetCUIx, logger)
        {

        }

        public void Migrate()
        {
            LogHelper.LogMessage("Starting Ribbon CTS Migration.");

            // create an adapter to wrap around the native RibbonTabSelector, which can be used within the framework to migrate the Ribbon contents.            
            var olTabSelector = SourceCS.MenuGroup.RibbonRoot.RibbonTabSelectors;
            var targetTabSelector = TargetCS.MenuGroup.RibbonRoot.RibbonTabSelectors;

            // Matched pairs are handed to MigrateSingleItem.
            MigrateCollection(olTabSelector.ToAdaptor(), targetTabSelector.ToAdaptor());

            // Delete any Rogue CTS that are not matched against source items.
            // Example: Materials Ribbon. In TMS, one app has a CTS definition. In PMS, 
            //  Materials tab is builtin and not from CUI any more. So after the CTS migration,
            //  Materials ribbon is missing even if materials tab is visible.
            for (int i = targetTabSelector.Count - 1; i >= 0; i--)
            {
                // Selectors flagged as in-house or user modified are kept even without a source
                // match.
                if (IsInHouseSWDModified(targetTabSelector[i]))
                {
                    // skip any InHouse or User Custom tabs.
                    continue;
                }

                // Walking backwards keeps the remaining indices valid while RemoveAt shifts later
                // items down.
                if (!SourceItemExists(targetTabSelector[i].ElementID))
                {
                    LogHelper.LogMessage("The source Item[{0}] was not found in source, and must have been deleted by the user. Removing {0} from target.",
                        targetTabSelector[i].ElementID);
                    targetTabSelector.RemoveAt(i);                    
                }
            }
        }

        protected override void MigrateSingleItem(CustomizationElement sourceItem, CustomizationElement targetItem)
        {
            // Both casts assume the pair passed in are tab selectors; any other element type gives
            // null and the ElementID access below throws.
            var sourceCTS = sourceItem as RibbonTabSelector;
            var targetCTS = targetItem as RibbonTabSelector;

            LogHelper.LogMessage("Copy property \"RibbonTabSelector.Tabs\" value from source CTS[{0}] to target CTS[{1}].",
                sourceCTS.ElementID,
                targetCTS.ElementID);

            //Note: 
            // In the past CTS migration we used to ues a xml transform to convert the eact item as is.
            // But now, after adding application context mapping, we can't simply use the transform anymore.
            // In addition, note that RibbonTabSelector has special properties. Each enum is a string type property.
            // We need make sure we copy these with the RibbonSelectorTabs(StringCollection) property.
            
            targetCTS.RibbonSelectorTabs = sourceCTS.RibbonSelectorTabs;
        }
    }
}
