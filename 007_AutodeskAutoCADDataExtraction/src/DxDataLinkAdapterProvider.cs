/*
 * Hands AutoCAD the single shared data extraction adapter for its id.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
    public class DxDataLinkAdapterProvider : DataAdapterProvider
    {
        //---------- Member Data.    ----------//
        protected static DxDataAdapter m_adapter = new DxDataAdapter();
        //---------- Member Functions.----------//
        public DxDataLinkAdapterProvider()
        {
        }

        //  IDataAdapterProvider member function.
        public override DataAdapter GetDataAdapter(string adapterId)
        {
            // Strings compare by exact ordinal equality, so any other id, including one differing
            // only in case, gets null.
            if (adapterId == m_adapter.DataAdapterId)
            {
                return m_adapter;
            }

            return null;
        }
    }
}
