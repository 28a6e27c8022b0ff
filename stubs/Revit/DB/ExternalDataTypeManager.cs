// Stand-in for the Revit API (Autodesk.Revit.DB): the host's external data type links. A link is a
// handle type element that holds an external data type and its load status, placed as DirectShape
// instances. CreateLink is the host's "link" command: it asks the registered server for the type of
// a source, as the user picked it, and places one instance.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB
{
    public static class ExternalDataTypeManager
    {
        public static DirectShape CreateLink(Document doc, Guid serverId, string sourceId)
        {
            var service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.ExternalDataTypeService);
            var server = (IExternalDataTypeServer)service.GetServer(serverId);
            ExternalDataType data = server.CreateExternalDataTypeFromSourceId(doc, sourceId);
            if (data == null) return null;

            var type = doc.Add(new ExternalDataTypeElement(doc, doc.NewId(), data));
            type.AddParameter(new InternalDefinition("Status", SpecTypeId.Int.Integer, BuiltInParameter.ELEM_EXTERNAL_DATA_STATUS_PARAM), 1);
            return doc.Add(new DirectShape(doc, doc.NewId(), data.InitialTransform) { TypeId = type.Id });
        }

        private static IEnumerable<ExternalDataTypeElement> Types(Document doc, Guid serverId) =>
            doc.Elements.Values.OfType<ExternalDataTypeElement>().Where(t => t.Data.ServerId == serverId);

        public static IDictionary<ElementId, ExternalDataType> GetExternalDataTypes(Document doc, Guid serverId) =>
            Types(doc, serverId).ToDictionary(t => t.Id, t => t.Data);

        public static IDictionary<ElementId, ExternalDataType> GetExternalDataTypeInstances(Document doc, Guid serverId) =>
            doc.Elements.Values.OfType<DirectShape>().Select(i => (i, Type: doc.GetElement(i.TypeId) as ExternalDataTypeElement))
                .Where(p => p.Type != null && p.Type.Data.ServerId == serverId).ToDictionary(p => p.i.Id, p => p.Type.Data);

        public static ExternalDataType GetExternalDataType(Document doc, ElementId typeId) => (doc.GetElement(typeId) as ExternalDataTypeElement)?.Data;

        public static ICollection<ElementId> GetInstancesOfExternalDataType(Document doc, ExternalDataType data) =>
            doc.Elements.Values.OfType<DirectShape>().Where(i => (doc.GetElement(i.TypeId) as ExternalDataTypeElement)?.Data.Id == data.Id).Select(i => i.Id).ToList();

        /// <summary>Puts the newer data in the link type; false when there is no such link.</summary>
        public static bool EndUpdateLinkToLatestExternalData(Document doc, ElementId typeId, ExternalDataType data)
        {
            if (!(doc.GetElement(typeId) is ExternalDataTypeElement type)) return false;
            type.Data = data;
            return true;
        }

        public static void UpdateExternalDataTypeForLink(Document doc, ElementId typeId, ExternalDataType data) => EndUpdateLinkToLatestExternalData(doc, typeId, data);
    }

    internal class ExternalDataTypeElement : ElementType
    {
        internal ExternalDataTypeElement(Document document, ElementId id, ExternalDataType data) : base(document, id) { Data = data; Name = data.DisplayName; }
        internal ExternalDataType Data { get; set; }
    }
}
