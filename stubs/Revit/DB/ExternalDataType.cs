// Stand-in for the Revit API (Autodesk.Revit.DB): external data types, the links to outside data that
// a server provides, and what the host asks of such a server.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB
{
    public class ExternalDataType
    {
        private readonly Dictionary<string, string> _properties;
        private IList<string> _objectCategories = new List<string>();

        public ExternalDataType(Guid id, Guid serverId, IDictionary<string, string> properties)
        {
            Id = id;
            ServerId = serverId;
            _properties = new Dictionary<string, string>(properties);
        }

        public Guid Id { get; set; }
        public Guid ServerId { get; }
        public string DataSource { get; set; }
        public string DisplayName { get; set; }
        internal Transform InitialTransform { get; private set; } = Transform.Identity;

        public IDictionary<string, string> GetPropertiesInformation() => _properties;
        public string GetProperty(string name) => _properties.TryGetValue(name, out var value) ? value : null;
        public IList<string> GetObjectCategories() => _objectCategories;
        public void SetObjectCategories(IList<string> categories) => _objectCategories = categories;
        public void SetInitialTransform(Transform transform) => InitialTransform = transform;
    }

    public class ExternalDataPropertyInfo
    {
        public string KeyName { get; set; }
        public string DisplayName { get; set; }
        public string CategoryName { get; set; }
        public string CategoryDisplayName { get; set; }
    }

    public enum ExternalDataTypeStatus { Loaded, Invalid, NotFound, InvalidData }

    public interface IExternalDataTypeServer : IExternalServer
    {
        ExternalDataType CreateExternalDataTypeFromSourceId(Document doc, string sourceId);
    }
}
