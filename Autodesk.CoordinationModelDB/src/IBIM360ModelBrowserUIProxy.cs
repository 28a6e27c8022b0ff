using System;
using Autodesk.Revit.DB;

namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// The IBIM360ModelBrowserUIProxy interface used to manipulate External References. Include
    /// functionality to add Ad Hoc External References to a Revit Document.
    /// </summary>
    public interface IBIM360ModelBrowserUIProxy
    {
        /// <summary>
        /// Called from the Revit UI Thread to open the hub browser and capture an External ReferenceType
        /// that references a BIM360 model. This is used to "Pull" or "Push" a model without the use of
        /// an External Reference.
        /// </summary>
        /// <param name="doc">Required by the UI process to open the browser with the current Revit Project Id</param>
        /// <param name="serverId">The serverId of the Lightbox Provider (Usually the Cowork Server)</param>
        /// <param name="localModel">True for a Revit local model, False if it is a Revit Cloud Model</param>
        /// <param name="oldType">The current External Reference, this is used to show the currently picked model
        /// in the browsers breadcrumbs.</param>
        /// <returns>The External Reference Type for the selected model or NULL if the user cancels.</returns>
        ExternalDataType GetNewExternalDataType(Document doc, Guid serverId, bool localModel, ExternalDataType oldType = null);
    }
}
