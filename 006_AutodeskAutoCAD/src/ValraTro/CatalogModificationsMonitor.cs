namespace Autodesk.AutoCAD.ValraTro
{
    /// <summary>
    /// Class to monitor catalog modifications
    /// </summary>
    public class CatalogModificationsMonitor
    {
        /// <summary>
        /// Tell if the catalog has modifications 
        /// </summary>
        public bool HasChanges { get; set; }

        /// <summary>
        /// Constructor of CatalogModificationsMonitor
        /// </summary>
        public CatalogModificationsMonitor()
        {
            // Every new monitor starts with no changes recorded.
            Reset();
        }

        /// <summary>
        /// Reset the CatalogModificationsMonitor
        /// </summary>
        public void Reset()
        {
            HasChanges = false;
        }

        /// <summary>
        /// Notify if any catalog changes occured.
        /// </summary>
        public void NotifyChange()
        {
            // The flag is cleared again only by Reset. Several notifications leave it at true.
            HasChanges = true;
        }
    }
}
