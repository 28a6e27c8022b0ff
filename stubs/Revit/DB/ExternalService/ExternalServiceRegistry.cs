// Stand-in for the Revit API (Autodesk.Revit.DB.ExternalService): the host's services that add-ins
// register servers with.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExternalService
{
    public class ExternalServiceId
    {
        internal ExternalServiceId(Guid guid) { Guid = guid; }

        internal Guid Guid { get; }
        public override bool Equals(object obj) => obj is ExternalServiceId other && other.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public static class ExternalServices
    {
        public static class BuiltInExternalServices
        {
            public static ExternalServiceId ExternalDataTypeService { get; } = new ExternalServiceId(new Guid("1f3b6c1e-6d84-4c0b-9a43-5f1e0a7d2c01"));
        }
    }

    public interface IExternalServer
    {
        ExternalServiceId GetServiceId();
        Guid GetServerId();
    }

    public class MultiServerService
    {
        private readonly Dictionary<Guid, IExternalServer> _servers = new Dictionary<Guid, IExternalServer>();

        internal MultiServerService(ExternalServiceId serviceId) { ServiceId = serviceId; }

        internal ExternalServiceId ServiceId { get; }

        public void AddServer(IExternalServer server)
        {
            if (!ServiceId.Equals(server.GetServiceId())) throw new ArgumentException("The server is for another service.");
            _servers.Add(server.GetServerId(), server);
        }

        public void RemoveServer(Guid serverId) => _servers.Remove(serverId);
        public IExternalServer GetServer(Guid serverId) => _servers.TryGetValue(serverId, out var server) ? server : null;
    }

    public static class ExternalServiceRegistry
    {
        /// <summary>
        /// Only the external data type service is registered in this stub, so GetService gives null
        /// for any other id, whereas Revit provides many built-in services.
        /// </summary>
        private static readonly Dictionary<ExternalServiceId, MultiServerService> _services = new Dictionary<ExternalServiceId, MultiServerService>
        {
            { ExternalServices.BuiltInExternalServices.ExternalDataTypeService, new MultiServerService(ExternalServices.BuiltInExternalServices.ExternalDataTypeService) }
        };

        public static MultiServerService GetService(ExternalServiceId serviceId) => _services.TryGetValue(serviceId, out var service) ? service : null;
    }
}
