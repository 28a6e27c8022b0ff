using System.Threading.Tasks;
using Autodesk.Revit.DB;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Interface to proxy push/pull commands to Lightbox.
    /// This is intended to work on both Cowork & Local Lightbox
    /// </summary>
    public interface ILightboxProxy
    {
        /// <summary>
        /// Check for Changes. This is done in a background thread
        /// will show the result to the user and they can decide to pull it.
        /// </summary>
        /// <param name="doc">The Doc to update. The transaction needs to be Committed /ReadOnly</param>
        /// <param name="handleTypeId">either IDocumentHandleTypeId.ExternalResourceHandleId or IDocumentHandleTypeId.ClusterUpdateAvailableId</param>
        /// <param name="edt">The reference to the external Revit model to push / pull</param>
        /// <returns>awaitable check for status</returns>
        Task CheckForChangesAsync(Document doc, ElementId handleTypeId, ExternalDataType edt);

        /// <summary>
        /// Check for Changes. This shows a modal dialog and will load updates in the background.
        /// This blocks the caller until the check & collect is complete
        /// </summary>
        /// <param name="doc">The Doc to update. The transaction needs to be Committed /ReadOnly</param>
        /// <param name="handleTypeId">either IDocumentHandleTypeId.ExternalResourceHandleId or IDocumentHandleTypeId.ClusterUpdateAvailableId</param>
        /// <param name="edt">The reference to the external Revit model to push / pull</param>
        /// <returns>Status. it will return false if the UI is not visible</returns>
        bool CheckForChangesAndCommit(Document doc, ElementId handleTypeId, ExternalDataType edt);
    }
}
