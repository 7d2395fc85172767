using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
namespace EvveRo.RENBELIX
{
    internal class RENBELIXExtractAPILoad : BaseMetaData
    {
        /// <summary>
        /// Get api with the structure
        /// </summary>
        /// <returns>Converntion Root (json) with the API structure</returns>
        internal static GenericRoot GetAPIMetaData(GenericRoot root, string tableName)
        {
            // Returns root unchanged whether or not an abort is pending; no API structure is read
            // here.
            if (RefreshControl.IsAbortProcess())
                return root;

            return root;
        }
    }
}
