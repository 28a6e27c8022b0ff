using Autodesk.Revit.DB;

namespace Autodesk.CoordinationModelDB
{

    /// <summary>
    /// Link properties of one coordination model, read from its external data type.
    /// </summary>
    public struct ProjectVersionsInfo
    {
        /// <summary>
        /// Data Management reference to project id
        /// </summary>
        public string ProjectId;

        /// <summary>
        /// Region of project, for example "US"
        /// </summary>
        public string ProjectRegion;

        /// <summary>
        /// Bim360 item uid
        /// </summary>
        public string LineageId;

        /// <summary>
        /// Current bim 360 item version at the moment when
        /// the External Data Reference was created, for example "2"
        /// </summary>
        public int CurrVer;
        /// <summary>
        /// valid project versions information
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // ProjectRegion is not checked, and a version of 0, which means latest, makes the info
            // invalid.
            return !string.IsNullOrWhiteSpace(ProjectId)
                && !string.IsNullOrWhiteSpace(LineageId)
                && CurrVer >= 1;
        }

    };

    /// <summary>
    /// utilities for external data type
    /// </summary>
    public static class ExternalDataTypeUtils
    {
        /// <summary>
        /// get project versions information
        /// </summary>
        /// <param name="currData"></param>
        /// <returns></returns>
        public static ProjectVersionsInfo GetProjectVersionsInformation(ExternalDataType currData)
        {
            ProjectVersionsInfo redvInf = default(ProjectVersionsInfo);
            redvInf.ProjectId = string.Empty;
            redvInf.LineageId = string.Empty;
            // This value stays 0 when the Version property is missing or is not an integer,
            // because int.TryParse writes 0 when it fails.
            redvInf.CurrVer = 0; // 0 means that latest version is current

            if (null == currData)
            {
                return redvInf;
            }

            var infos = currData.GetPropertiesInformation();
            string valueToNumber;

            // A property that is missing leaves valueToNumber null, so that field becomes null,
            // not the empty string set above.
            infos.TryGetValue(BIM360ExternalDataTypeServer.LinkProperties.ProjectId.ToString(), out valueToNumber);
            redvInf.ProjectId = valueToNumber;

            infos.TryGetValue(BIM360ExternalDataTypeServer.LinkProperties.ProjectRegion.ToString(), out valueToNumber);
            redvInf.ProjectRegion = valueToNumber;

            infos.TryGetValue(BIM360ExternalDataTypeServer.LinkProperties.ItemId.ToString(), out valueToNumber);
            redvInf.LineageId = valueToNumber;

            infos.TryGetValue(BIM360ExternalDataTypeServer.LinkProperties.Version.ToString(), out valueToNumber);
            int.TryParse(valueToNumber, out redvInf.CurrVer);

            return redvInf;
        }

        /// <summary>
        /// Gets back external data type object by reference.
        /// </summary>
        /// <param name="doc">Document that contains external data type.</param>
        /// <param name="id">External data type identificator.</param>
        /// <returns>
        /// External data type if object is found. Otherwise returns null.
        /// </returns>
        public static ExternalDataType GetExternalDataType(Document doc, ElementId id)
        {
            ExternalDataType currData = null;
            if (null != doc && ElementId.InvalidElementId != id)
            {
                // Only instances registered under the BIM360 server id are searched.
                var dataList = ExternalDataTypeManager.GetExternalDataTypeInstances(doc, BIM360ExternalDataTypeServer.Id);
                dataList.TryGetValue(id, out currData);
            }
            return currData;
        }


        /// <summary>
        /// Gets back bim360 item id from externaldatatype object.
        /// </summary>
        /// <param name="currData">External Data Type</param>
        /// <returns>
        /// Item id of the external data type.
        /// </returns>
        public static string GetItemId(ExternalDataType currData)
        {
            string itemId = string.Empty;
            if (null == currData)
            {
                return itemId;
            }

            var infos = currData.GetPropertiesInformation();
            // A missing property sets itemId to null, replacing the empty string it started with.
            infos.TryGetValue(BIM360ExternalDataTypeServer.LinkProperties.ItemId.ToString(), out itemId);
            return itemId;
        }

        /// <summary>
        /// Gets back project id from externaldatatype object.
        /// </summary>
        /// <param name="currData">External Data Type</param>
        /// <returns>
        /// Project id of the external data type.
        /// </returns>
        public static string GetProjectId(ExternalDataType currData)
        {
            string itemId = string.Empty;
            if (null == currData)
            {
                return itemId;
            }

            var infos = currData.GetPropertiesInformation();
            // A missing property sets the result to null, replacing the empty string it started
            // with.
            infos.TryGetValue(BIM360ExternalDataTypeServer.LinkProperties.ProjectId.ToString(), out itemId);
            return itemId;
        }

        /// <summary>
        /// Get display name of the element
        /// </summary>
        /// <param name="doc">Document that contains external data type.</param>
        /// <param name="projectUid">project id is part of External Data Type properties</param>
        /// <param name="itemId">item id is part of External Data Type properties</param>
        /// <returns>element's display name</returns>
        public static string GetDisplayName(Document doc, string projectUid, string itemId)
        {
            ElementId instanceId;
            var instance = GetExternalDataTypeInstance(doc, projectUid, itemId, out instanceId);
            if (null == instance)
            {
                return string.Empty;
            }
            return instance.DisplayName;
        }

        /// <summary>
        /// Gets model version 
        /// </summary>
        /// <param name="currData">External Data Type</param>
        /// <returns>
        /// Model version 
        /// </returns>
        public static int GetVersion(ExternalDataType currData)
        {
            int version = 0;
            if (null == currData)
            {
                return version;
            }
            var infos = currData.GetPropertiesInformation();
            string valueToNumber;
            if (infos.TryGetValue(BIM360ExternalDataTypeServer.LinkProperties.Version.ToString(), out valueToNumber))
            {
                // A value that is not an integer gives 0, the same as a missing property.
                int.TryParse(valueToNumber, out version);
            }
            return version;
        }


        /// <summary>
        /// This method obtains External data type from Revit
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="projectUid"></param>
        /// <param name="itemId"></param>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        public static ExternalDataType GetExternalDataTypeInstance(Document doc, string projectUid, string itemId, out ElementId instanceId)
        {
            // Returns the first match, with instanceId set to its key; when nothing matches it
            // returns null and InvalidElementId.
            ExternalDataType currData = null;
            instanceId = ElementId.InvalidElementId;
            var dataList = ExternalDataTypeManager.GetExternalDataTypeInstances(doc, BIM360ExternalDataTypeServer.Id);

            foreach (var item in dataList)
            {
                var infos = item.Value.GetPropertiesInformation();
                // An empty projectUid turns off the project filter, so the match is made on item
                // id alone.
                if (!string.IsNullOrEmpty(projectUid))
                {
                    string itemProjectUid;
                    infos.TryGetValue(BIM360ExternalDataTypeServer.LinkProperties.ProjectId.ToString(), out itemProjectUid);
                    if (itemProjectUid != projectUid)
                    {
                        // Comparison is tried a second time with every "b." taken out of the
                        // stored project id, so "b.X" matches "X". An instance without a ProjectId
                        // property gives null here and the call throws.
                        itemProjectUid = itemProjectUid.Replace("b.", string.Empty);
                        if (itemProjectUid != projectUid) // somteimes only prefix b. was missing, that can happen when the project is shared
                            continue;
                    }
                }

                string itemIdTest;
                // Unlike the other lookups, this one uses a literal key instead of
                // LinkProperties.ItemId.ToString().
                infos.TryGetValue("ItemId", out itemIdTest);
                if (itemIdTest != itemId)
                    continue;

                currData = item.Value;
                instanceId = item.Key;
                break;
            }

            return currData;
        }

    }
}
