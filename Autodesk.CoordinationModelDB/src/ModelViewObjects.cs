using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using LightboxCore;
using LightboxCore.Engine;
using LightboxCore.Model;
using LightboxCoreImpl;

namespace Autodesk.CoordinationModelDB
{
   /// <summary>
   /// A utility class mainly used for caching Model View Objects and Model View Object Properties.
   /// </summary>
   public class ModelViewObjects
   {
      // These two caches are independent, since we have one function that gets per object data from project+cmVersion and another function that gets all per object data from project+cmVersion+modelView.

      // These caches hold the data the following way:
      //    For each project: projectId; for each coordination model version: cmId; if the model view: modelView; if modelview is null, all the data is for active coordination model version, otherwise is data for a given model view
      private Dictionary<string, List<Tree<ModelViewObjectData>>> /* for cmVersion */ _modelViewVersion2Objects = new Dictionary<string, List<Tree<ModelViewObjectData>>>();
      private Dictionary<string, List<ModelViewObjectProperties>> /* for cmVersion */ _modelViewVersion2ObjectProps = new Dictionary<string, List<ModelViewObjectProperties>>();

      // This cache extracts the data for easier search based on externalId/objectId
      //    For each project: projectId; for each coordination model version: cmId; if modelview: modelView; if modelview is null, all the data is for active coordination model version, otherwise is data for a TimaView named modelView
      private Dictionary<string, Dictionary<string, ModelViewObjectProperties>> _modelViewVersionToExtId2Props = new Dictionary<string, Dictionary<string, ModelViewObjectProperties>>();
      private Dictionary<string, Dictionary<int, ModelViewObjectProperties>>    _modelViewVersionToObjId2Props = new Dictionary<string, Dictionary<int, ModelViewObjectProperties>>();

      // This cache holds object external ids grouped by category name
      //    For each project: projectId; for each coordination model version: cmId; if modelview: modelView; if modelview is null, all the data is for active coordination model version, otherwise is data for a TimaView named modelView
      private Dictionary<string, Dictionary<string, HashSet<string>>> _modelViewVersionToCategory2ObjectExternalIds = new Dictionary<string, Dictionary<string, HashSet<string>>>();

      /// <summary>
      /// The key joins project, item, view and version; a null view becomes an empty part, so
      /// "p:i::3" is the active-view entry for version 3.
      /// </summary>
      private string getInternalKey(string projectId, string itemId, string viewName, string versionLabel) =>
         string.Format("{0}:{1}:{2}:{3}", projectId, itemId, viewName, versionLabel);

      /// <summary>
      /// Gets model view object hierarchy specification from lightbox endpoint.
      /// </summary>
      /// <param name="projectId">The project id.</param>
      /// <param name="projectRegion">The project location region.</param>
      /// <param name="versionLabel">The unique identifier of the coordination model version.</param>
      /// <param name="viewName">The unique identifier of the model view.</param>
      /// <returns>The model view object hierarchy.</returns>
      public async Task<List<Tree<ModelViewObjectData>>> GetObjectHierarchy(string projectId, string projectRegion, string itemId, string versionLabel, string viewName)
      {
         List<Tree<ModelViewObjectData>> oh = null;
         string internalCacheKey = getInternalKey(projectId, itemId, viewName, versionLabel);
         _modelViewVersion2Objects.TryGetValue(internalCacheKey, out oh);
         if (oh == null)
         {
            List<ForgeUtils.BIMVersion> bimVersions = null;
            // The version list is fetched on every cache miss; only a successful hierarchy is
            // cached, so failures are retried next call.
            BIM360ExternalDataTypeServer.GetAllVersionsForCloudCoordinationModel(projectId, itemId, out bimVersions);
            if (bimVersions != null)
            {
               // The version label matches DisplayVersion case-insensitively; the first match is
               // used.
               var bimVersionInfo = bimVersions.Where(e => string.Compare(e.DisplayVersion.ToString(), versionLabel, true) == 0).FirstOrDefault();
               if (bimVersionInfo != null)
               {
                  // The model view "externalId" is equivalent to Urn
                  try
                  {
                     oh = await ForgeGateway.GetModelViewObjectsHierarchy(bimVersionInfo.Base64VersionId, viewName, projectRegion);
                  }
                  catch (System.Exception ex)
                  {
                     var message = "Error obtaining coordination model metadata: \n" + ex.Message;
                     Autodesk.Revit.ApplicationServices.Application.PostInHouseDbgWarn(message, "Alex Morgan", "2024/05/27");
                  }

                  if (oh != null)
                  {
                     // Null results are not stored, so an error or empty reply does not block
                     // later attempts.
                     _modelViewVersion2Objects[internalCacheKey] = oh;
                  }
               }
            }
         }
         return oh;
      }

      /// <summary>
      /// Gets the specified or active model view properties for all objects that belong to it.
      /// </summary>
      /// <param name="projectId">The project id.</param>
      /// <param name="projectRegion">The project location region.</param>
      /// <param name="versionLabel">The unique identifier of the coordination model version.</param>
      /// <param name="viewName">The unique identifier of the model view.</param>
      /// <returns>The list of model view properties pairs for each object.</returns>
      public async Task<List<ModelViewObjectProperties>> GetObjectsProperties(string projectId, string projectRegion, string itemId, string versionLabel, string viewName)
      {
         List<ModelViewObjectProperties> mvopList = null;
         string internalCacheKey = getInternalKey(projectId, itemId, viewName, versionLabel);
         _modelViewVersion2ObjectProps.TryGetValue(internalCacheKey, out mvopList);
         if (mvopList == null)
         {
            List<ForgeUtils.BIMVersion> bimVersions = null;
            BIM360ExternalDataTypeServer.GetAllVersionsForCloudCoordinationModel(projectId, itemId, out bimVersions);
            if (bimVersions != null)
            {
               var bimVersionInfo = bimVersions.Where(e => string.Compare(e.DisplayVersion.ToString(), versionLabel, true) == 0).FirstOrDefault();
               if (bimVersionInfo != null)
               {
                  // The model view "externalId" is equivalent to Urn
                  try
                  {
                     mvopList = await ForgeGateway.GetModelViewObjectsProperties(bimVersionInfo.Base64VersionId, viewName, projectRegion);
                  }
                  catch (System.Exception ex)
                  {
                     var message = "Error obtaining coordination model object properties: \n" + ex.Message;
                     Autodesk.Revit.ApplicationServices.Application.PostInHouseDbgWarn(message, "Sam Taylor", "03-Jun-2024");
                  }

                  if (mvopList != null)
                  {
                     // Only non-null results are cached; after an error the next call asks the
                     // service again.
                     _modelViewVersion2ObjectProps[internalCacheKey] = mvopList;
                  }
               }
            }
         }
         return mvopList;
      }

      /// <summary>
      /// Gets the specified or active model view object id for the object with given external id.
      /// </summary>
      /// <param name="projectId">The project id.</param>
      /// <param name="projectRegion">The project location region.</param>
      /// <param name="versionLabel">The unique identifier of the coordination model version.</param>
      /// <param name="viewName">The unique identifier of the model view.</param>
      /// <param name="externalId">The external unique identifier of the object.</param>
      /// <returns>The model view id of the object, -1 if the object can't be resolved.</returns>
      public int GetObjectId(string projectId, string projectRegion, string itemId, string versionLabel, string viewName, string externalId)
      {
         int objId = -1;

         // if data not already cached, cache it
         string cacheKey = getInternalKey(projectId, itemId, viewName, versionLabel);
         Dictionary<string, ModelViewObjectProperties> extId2Props = null;
         // The lookup maps are built lazily, on the first id query for a key.
         if (!_modelViewVersionToExtId2Props.TryGetValue(cacheKey, out extId2Props))
         {
            // cache data first
            if (CacheObjectPropertiesData(projectId, projectRegion, itemId, versionLabel, viewName))
            {
               _modelViewVersionToExtId2Props.TryGetValue(cacheKey, out extId2Props);
            }
         }

         ModelViewObjectProperties mvProps;
         if (extId2Props != null && extId2Props.TryGetValue(externalId, out mvProps))
         {
            objId = mvProps.ObjectId;
         }

         return objId;
      }

      /// <summary>
      /// Cache model view properties of objects for a certain version and a certain model view, for searching ids by various attributes.
      /// </summary>
      /// <param name="projectId">The project id.</param>
      /// <param name="versionLabel">The specified coordination model version.</param>
      /// <param name="viewName">The name of the view.</param>
      /// <returns>True if succeeded, false otherwise.</returns>
      private bool CacheObjectPropertiesData(string projectId, string projectRegion, string itemId, string versionLabel, string viewName)
      {
         bool saveResult = false;
         var extIdToMVProps = new Dictionary<string, ModelViewObjectProperties>();
         var idToMVProps = new Dictionary<int, ModelViewObjectProperties>();

         // Get properties from lightbox
         var cacheKey = getInternalKey(projectId, itemId, viewName, versionLabel);
         List<ModelViewObjectProperties> modelViewProps = null;
         // The raw property list may already be cached; it is fetched only when absent.
         if (!_modelViewVersion2ObjectProps.TryGetValue(cacheKey, out modelViewProps))
         {
            // get sync
            modelViewProps = Task.Run(async () =>
            {
               return await this.GetObjectsProperties(projectId, projectRegion, itemId, versionLabel, viewName);
            }).Result;
         }
         if (modelViewProps != null)
         {
            foreach (var modelViewProp in modelViewProps)
            {
               // Later entries with the same external id or object id overwrite earlier ones
               // instead of throwing.
               extIdToMVProps[modelViewProp.ExternalId] = modelViewProp;
               idToMVProps[modelViewProp.ObjectId] = modelViewProp;
            }

            _modelViewVersionToExtId2Props[cacheKey] = extIdToMVProps;
            _modelViewVersionToObjId2Props[cacheKey] = idToMVProps;
            saveResult = true;
         }
         // This overrides the result above, so the method returns true even when no properties
         // were obtained; GetObjectId then finds no map and returns -1.
         saveResult = true;

         return saveResult;
      }

      /// <summary>
      /// Gets all object category names, caching the object ExternalIds grouped by category name. 
      /// </summary>
      /// <param name="projectId">The project id.</param>
      /// <param name="versionUrn">The UrlSafeVersionId of the RevitForge Model Review document.</param>
      /// <param name="versionLabel">The human readable version number of the RevitForge Model Review document.</param>
      /// <returns>The set of category names.</returns>
      public async Task<HashSet<string>> GetOrCacheAllObjectCategories(string projectId, string projectRegion, string itemId, string versionUrn, string versionLabel, string viewName)
      {
         var objCategories = new HashSet<string>();
         {
            // Without these parts the cache key is incomplete, so an empty set is returned and
            // nothing is fetched or cached.
            if (string.IsNullOrEmpty(projectId) || string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(versionLabel))
               return objCategories;
         }

         var cacheKey = getInternalKey(projectId, itemId, viewName, versionLabel);
         Dictionary<string, HashSet<string>> internalObjExternalIdsByCategory = null;
         if (!_modelViewVersionToCategory2ObjectExternalIds.TryGetValue(cacheKey, out internalObjExternalIdsByCategory))
         {
            Stopwatch sw = null;
            // Timing is measured only when that debug mode is set.
            if (Autodesk.Revit.ApplicationServices.Application.IsDebugModeSet("Lightbox_InternalUtilities"))
            {
               sw = Stopwatch.StartNew();
            }

            IIndexClientV2Proxy indexClientV2Proxy = new IndexClientV2Proxy(ForgeAPIAccess.GetAccessToken, ForgeAPIAccess.GetServiceEnvironment);
            var result = await indexClientV2Proxy.GetModelVersionObjectsByCategoryAsync(projectId, versionUrn, viewName);

            // Cache for offline access
            if (result.Count > 0)
            {
               // Sorting before copying into a HashSet does not keep the order; the set has no
               // order.
               var keys = result.Keys.ToList(); keys.Sort();
               objCategories = keys.ToHashSet();
               if (objCategories != null && objCategories.Count > 0)
               {
                  // Only a non-empty result is cached, so an empty reply is fetched again on the
                  // next call.
                  _modelViewVersionToCategory2ObjectExternalIds[cacheKey] = result;
               }
            }

            if (sw != null)
            {
               sw.Stop();
               // Integer division truncates, so anything under one second is logged as 0 seconds.
               CoordinationModelDBApplication.WriteJournalComment($"BIM360ExternalDataTypeServer: Time to get categories information : {sw.ElapsedMilliseconds / 1000} seconds.");
            }
         }
         else
         {
            objCategories = internalObjExternalIdsByCategory.Select(kv => kv.Key).ToHashSet();
         }

         return objCategories;
      }

      /// <summary>
      /// Get a set of all the objects ExternalIds that belong to a certain category.
      /// </summary>
      /// <param name="projectId">The project Id.</param>
      /// <param name="projectRegion">The project location region.</param>
      /// <param name="versionLabel">The Human readable version string of the Coordination Model version.</param>
      /// <param name="viewName">The Human readable view string of the Coordination Model view.</param>
      /// <param name="categoryName">The category name.</param>
      /// <returns>The set of objects.</returns>
      public HashSet<string> GetObjectExternalIdsInCategoryFromCache(string projectId, string projectRegion, string itemId, string versionLabel, string viewName, string categoryName)
      {
         HashSet<string> extObjIds = new HashSet<string>();
         {
            Dictionary<string, HashSet<string>> externalIdsByCategory = null;
            var cacheKey = getInternalKey(projectId, itemId, viewName, versionLabel);
            if (_modelViewVersionToCategory2ObjectExternalIds.TryGetValue(cacheKey, out externalIdsByCategory))
            {
               // When the category is missing, TryGetValue sets extObjIds to null, so callers can
               // get null rather than an empty set.
               externalIdsByCategory.TryGetValue(categoryName, out extObjIds);
            }
         }
         return extObjIds;
      }

      /// <summary>
      /// Get object category.
      /// </summary>
      /// <param name="projectId">The project Id.</param>
      /// <param name="projectRegion">The project location region.</param>
      /// <param name="versionLabel">The Human readable version string of the Coordination Model version.</param>
      /// <param name="viewName">The Human readable view string of the Coordination Model view.</param>      
      /// <param name="objectExternalId">The object id.</param>
      /// <returns>The category name.</returns>
      public string GetObjectCategory(string projectId, string projectRegion, string itemId, string versionLabel, string viewName, string objectExternalId)
      {
         var categoryName = string.Empty;

         Dictionary<string, HashSet<string>> externalIdsByCategory = null;
         var cacheKey = getInternalKey(projectId, itemId, viewName, versionLabel);
         // Only answers from the category cache; GetOrCacheAllObjectCategories must have filled it
         // first, otherwise an empty string is returned.
         if (_modelViewVersionToCategory2ObjectExternalIds.TryGetValue(cacheKey, out externalIdsByCategory))
         {
            // The id lookup may fetch properties synchronously; an object id of 0 or less,
            // including -1 for unresolved, yields an empty category.
            var objId = GetObjectId(projectId, projectRegion, itemId, versionLabel, viewName, objectExternalId);
            if (objId > 0)
            {
               foreach (var kv in externalIdsByCategory)
               {
                  if (kv.Value != null && kv.Value.Contains(objectExternalId))
                  {
                     categoryName = kv.Key;
                     break;
                  }
               }
            }
         }

         return categoryName;
      }
   }
}
