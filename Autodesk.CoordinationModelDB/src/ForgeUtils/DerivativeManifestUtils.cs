/*
 * Turns a derivative manifest into a flat list of resources to cache, each pairing a source urn
 * with a local file name, and finds the guid of a named model view. FindRelevantResources passes
 * each derivative to FindRelevantResourcesInDerivative. That method reads svf children, adding the
 * svf plus five property database files beside it, reads graphics resources through
 * FindRelevantResourcesInDerivativeGeometry, and skips thumbnails. ExtractLocalPath cuts local
 * names from urns after the manifest urn, and they are then rebased onto the svf folder when every
 * resource of a derivative lies under it. BIMItem loads an item's id, display name and project
 * path through a data management proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LightboxCore.Derivatives;
using LightboxCoreImpl;


namespace Autodesk.CoordinationModelDB.ForgeUtils
{
    public class DerivativeManifestsUtils
    {
        /// <summary>
        /// Return all relevant resources of a manifest.
        /// This method basically filters resources that should not be part of cache, eg thumbnails.
        /// </summary>
        public static List<DerivativeResourceInfo> FindRelevantResources(Manifest manifest)
        {
            List<DerivativeResourceInfo> results = new List<DerivativeResourceInfo>();

            // A null manifest or a null derivative list gives an empty list.
            if (manifest?.Derivatives != null)
            {
                // The project base urn is the same for all derivatives in a given manifest;
                // the other resources (those specified by each node itself) are gathered per derivative.

                string strProjectBaseUrn = manifest.Urn;
                foreach (Derivative d in manifest.Derivatives)
                {
                    // The callee sets this to the folder of the last svf child it reads; it stays
                    // null when there is none.
                    string strCommonPath = null;
                    List<DerivativeResourceInfo> lrInfos = new List<LightboxCore.Derivatives.DerivativeResourceInfo>();
                    FindRelevantResourcesInDerivative(d, strProjectBaseUrn, lrInfos, out strCommonPath);

                    // A derivative contributes nothing when it yields no resources or no common
                    // path, for example when it has graphics but no svf child, or when the svf
                    // local path has no '/'.
                    if (lrInfos.Any() && !string.IsNullOrEmpty(strCommonPath))
                    {
                        // Adjust common path here, so that it becomes relative to the project folder (in cache)
                        bool bIsCommonPath = true;
                        // Example: common path "out/3D/" (length 7) and local name
                        // "out/3D/model.svf" give index 0, so the new name is the text from 0 + 7,
                        // "model.svf".
                        int nIndexStart = strCommonPath.Length;
                        List<DerivativeResourceInfo> lrInfos1 = new List<LightboxCore.Derivatives.DerivativeResourceInfo>();

                        foreach (DerivativeResourceInfo item in lrInfos)
                        {
                            int nIndex = item.LocalFileName.IndexOf(strCommonPath);

                            if (nIndex > -1)
                            {
                                // Everything after the first occurrence of the common path is
                                // kept, so a name such as "x/out/3D/a.pf" also becomes "a.pf".
                                string strNewLocalFilename = item.LocalFileName.Substring(nIndex + nIndexStart);

                                lrInfos1.Add(new DerivativeResourceInfo()
                                {
                                    Urn = item.Urn,
                                    LocalFileName = strNewLocalFilename,
                                    ViewableName = item.ViewableName
                                });
                            }
                            else
                            {
                                // One resource outside the common path stops the loop, and the
                                // whole derivative then keeps its unshortened names.
                                bIsCommonPath = false;
                                break;
                            }
                        }

                        if (bIsCommonPath)
                        {
                            results.AddRange(lrInfos1);
                        }
                        else
                        {
                            // Use paths as is, since not every resource is below the common path.
                            results.AddRange(lrInfos);
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Appends this derivative's resources to results. Only outputs whose type contains "svf"
        /// (a substring test) and that have children are read.
        /// </summary>
        private static void FindRelevantResourcesInDerivative(Derivative der, string strProjectBaseUrn, List<DerivativeResourceInfo> results, out string strCommonPath)

        {
            strCommonPath = null;
            if (der.OutputType.Contains("svf") && der.Children != null)
            {
                foreach (var child in der.Children)
                {
                    switch (child.Role)
                    {
                        case DerivativeItem.DerivativeItemRole.svf:
                            if (child is DerivativeResource svfChild)
                            {
                                string localPath = ExtractLocalPath(svfChild.Urn, strProjectBaseUrn);
                                if (!string.IsNullOrEmpty(localPath))
                                {
                                    results.Add(new DerivativeResourceInfo() { Urn = svfChild.Urn, LocalFileName = localPath });
                                    // Each svf child overwrites this, so with several svf children
                                    // the last one decides the common path.
                                    strCommonPath = GetFixedDataFilesPath(localPath);
                                    // The five property database files are listed beside the svf.
                                    // Their urns take the svf urn up to its last '/', and their
                                    // local names take the common path, so "out/3D/model.svf"
                                    // gives "out/3D/objects_ids.json.gz".
                                    string strPropDBPrefix = GetFixedDataFilesPrefixUrn(svfChild.Urn);
                                    results.Add(new DerivativeResourceInfo() { Urn = strPropDBPrefix + "objects_attrs.json.gz", LocalFileName = strCommonPath + "objects_attrs.json.gz" });
                                    results.Add(new DerivativeResourceInfo() { Urn = strPropDBPrefix + "objects_vals.json.gz", LocalFileName = strCommonPath + "objects_vals.json.gz" });
                                    results.Add(new DerivativeResourceInfo() { Urn = strPropDBPrefix + "objects_avs.json.gz", LocalFileName = strCommonPath + "objects_avs.json.gz" });
                                    results.Add(new DerivativeResourceInfo() { Urn = strPropDBPrefix + "objects_offs.json.gz", LocalFileName = strCommonPath + "objects_offs.json.gz" });
                                    results.Add(new DerivativeResourceInfo() { Urn = strPropDBPrefix + "objects_ids.json.gz", LocalFileName = strCommonPath + "objects_ids.json.gz" });
                                }
                            }
                            break;

                        case DerivativeItem.DerivativeItemRole.thumbnail:
                            // Thumbnails are not part of the cache.
                            break;

                        case DerivativeItem.DerivativeItemRole.graphicsresource:
                            if (child is DerivativeGeometry geomChild)
                            {
                                // The geometry's graphics resources go straight into the same
                                // list, with the geometry name as their viewable name.
                                FindRelevantResourcesInDerivativeGeometry(geomChild, strProjectBaseUrn, results);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text after the first occurrence of the manifest urn; for example, urn
        /// "base/out/model.svf" with base "base/" gives "out/model.svf". A null urn returns null,
        /// which callers skip as empty.
        /// </summary>
        public static string ExtractLocalPath(string urn, string strProjectBaseUrn)
        {
            string localPath = null;

            if (urn != null)
            {
                int nProjectBaseUrnLength = strProjectBaseUrn.Length;
                int nIndex = urn.IndexOf(strProjectBaseUrn);
                localPath = urn.Substring(nIndex + nProjectBaseUrnLength);
            }
            return localPath;
        }

        /// <summary>
        /// Example: "out/3D/model.svf" gives "out/3D/". A path without '/' gives "", which makes
        /// FindRelevantResources drop the derivative.
        /// </summary>
        private static string GetFixedDataFilesPath(string strPropDBPath)
        {
            // the folder of the property database files, relative to the path of the model,
            // that is, the local path up to and including its last '/'.
            string strFixedPath = "";
            int indInsert = strPropDBPath.LastIndexOf('/');
            if (indInsert > -1)
            {
                strFixedPath = strPropDBPath.Substring(0, indInsert + 1);  // truncate with last '/' included
            }
            return strFixedPath;
        }

        /// <summary>
        /// This is the same truncation as GetFixedDataFilesPath. Without a '/' the prefix is "",
        /// and the bare file names become the urns.
        /// </summary>
        private static string GetFixedDataFilesPrefixUrn(string strPropDBPath)
        {
            // a prefix based on the current svf urn is used,
            // so that the property database urns match the folder of the svf itself.
            string strFixedPrefixUrn = "";
            int indInsert = strPropDBPath.LastIndexOf('/');
            if (indInsert > -1)
            {
                strFixedPrefixUrn = strPropDBPath.Substring(0, indInsert + 1);  // truncate with last '/' included
            }
            return strFixedPrefixUrn;
        }

        private static void FindRelevantResourcesInDerivativeGeometry(DerivativeGeometry dg, string strProjectBaseUrn, List<DerivativeResourceInfo> results)

        {
            if (dg.Children != null)
            {
                foreach (var child in dg.Children)
                {
                    // Role is matched to "graphics" ignoring case. Children with other roles, or
                    // whose urn yields an empty local path, are skipped.
                    if (string.Compare(child.Role, "graphics", true) == 0)
                    {
                        string localPath = ExtractLocalPath(child.Urn, strProjectBaseUrn);
                        if (!string.IsNullOrEmpty(localPath))
                        {
                            results.Add(new DerivativeResourceInfo() { Urn = child.Urn, LocalFileName = localPath, ViewableName = dg.Name });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find internal file guid for a given view name.
        /// </summary>
        public static string GetModelViewGuid(Manifest manifest, string modelViewName)
        {
            // Stays null when the manifest, its derivatives or a matching geometry is missing.
            // Names are compared case-sensitively.
            string guid = null;

            if (manifest?.Derivatives != null)
            {
                foreach (var d in manifest.Derivatives)
                {
                    if (d.OutputType.Contains("svf") && d.Children != null)
                    {
                        foreach (var child in d.Children)
                        {
                            if (DerivativeItem.DerivativeItemRole.graphicsresource == child.Role)
                            {
                                if (child is DerivativeGeometry dg && string.Equals(dg.Name, modelViewName))
                                {
                                    guid = dg.Guid;
                                    // This break leaves only the inner loop, so the search
                                    // continues through later derivatives and a later match
                                    // replaces this guid.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return guid;
        }
    }

    /// <summary>
    /// Holds an item's id, display name and project path as read from the data management service.
    /// </summary>
    public class BIMItem
    {
        public BIMItem()
        {
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string PathInProject { get; set; }

        /// <summary>
        /// A method to get and hence also create a BIMItem from projectId and itemId.
        /// </summary>
        public static async Task<BIMItem> GetItem(string projectId, string itemId)
        {
            // This empty instance is returned when an id is missing, when the service returns no
            // item, or when the call throws, so callers get a non-null result with null fields.
            BIMItem bimItem = new BIMItem();
            try
            {
                if (!string.IsNullOrEmpty(projectId) && !string.IsNullOrEmpty(itemId))
                {
                    IDMApiProxy dmApiProxy = new DMApiProxy(ForgeAddresses.Environment, Authenticator.GetToken);

                    var item = await dmApiProxy.GetItemAsync(projectId, itemId, true);

                    if (item != null)
                        bimItem = GetItem(item);
                }
            }
            catch (Exception ex)
            {
                // The failure is only posted as a warning with its message, and the caller still
                // gets the empty item.
                Autodesk.Revit.ApplicationServices.Application.PostInHouseDbgWarn(ex.Message);
            }
            return bimItem;
        }

        /// <summary>
        /// Copies the id, display name and path from the item's data, leaving a field null when any
        /// link in its chain is null. A null item gives null.
        /// </summary>
        private static BIMItem GetItem(LightboxCore.DM.Item item)
        {
            BIMItem bimItem = null;
            if (item != null)
            {
                bimItem = new BIMItem();
                bimItem.Id = item?.Data?.Id;
                bimItem.Name = item?.Data?.Attributes?.DisplayName;
                bimItem.PathInProject = item?.Data?.Attributes?.PathInProject;
            }
            return bimItem;
        }
    }
}
