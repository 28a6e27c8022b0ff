/*
 * Reports one usage event, "CoordModelDocStatistics", for a document. It takes the external data
 * types served by BIM360ExternalDataTypeServer, counts as cloud those that
 * Utilities.IsValidAutodeskDocsLink accepts and as local all the others, and counts the server's
 * instances. These counts are sent with the hashed document path.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.CoordinationModelDB.Analytics;
using Autodesk.Revit.DB;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Counts the coordination model links of a document, cloud and local, and their instances, and
    /// reports the counts as usage data.
    /// </summary>
    public class CoordinationModelDocStatistics
    {
        private readonly Document _doc;

        public CoordinationModelDocStatistics(Document doc)
        {
            _doc = doc;
        }

        public void ProcessAndSendADPData()
        {
            IDictionary<ElementId, ExternalDataType> types = ExternalDataTypeManager.GetExternalDataTypes(_doc, BIM360ExternalDataTypeServer.Id);
            int cloudTypes = types.Values.Count(Utilities.IsValidAutodeskDocsLink);

            Dictionary<string, string> ADPData = new Dictionary<string, string>();
            ADPData[ADPUtils.GetCoordinationModalAttributeName("Document")] = ADPUtils.HashAttribute(_doc.PathName);
            ADPData[ADPUtils.GetCoordinationModalAttributeName("CloudTypesCount")] = cloudTypes.ToString();
            // Example: 5 types of which 3 are cloud links give CloudTypesCount "3" and
            // LocalTypesCount "2".
            ADPData[ADPUtils.GetCoordinationModalAttributeName("LocalTypesCount")] = (types.Count - cloudTypes).ToString();
            // Instances are counted over all of the server's types together, not per type.
            ADPData[ADPUtils.GetCoordinationModalAttributeName("InstancesCount")] = ExternalDataTypeManager.GetExternalDataTypeInstances(_doc, BIM360ExternalDataTypeServer.Id).Count.ToString();

            CoordinationModelADPAnalytics.Instance.CollectADPData("CoordModelDocStatistics", ADPData);
        }
    }
}
