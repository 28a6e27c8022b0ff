using System.Collections.Generic;
using System.Linq;

namespace Autodesk.CoordinationModelDB.Analytics
{
    /// <summary>
    /// Collects the usage and instrumentation events of coordination model links. No analytics
    /// service is reached from here: each event is written to the journal.
    /// </summary>
    public class CoordinationModelADPAnalytics
    {
        public static CoordinationModelADPAnalytics Instance { get; } = new CoordinationModelADPAnalytics();

        public void CollectADPData(string eventName, Dictionary<string, string> attributes, bool instrumentation = false)
        {
            CoordinationModelDBApplication.WriteJournalComment(string.Format("CoordinationModel {0} {1}: {2}", instrumentation ? "instrumentation" : "usage", eventName,
                string.Join("; ", attributes.Select(a => a.Key + "=" + a.Value))));
        }
    }
}
