// Stand-in for LightboxCoreImpl's data management client: answers from the local store at the
// given environment (see LocalStore) and needs a token, as the service does.
using System;
using System.Net;
using System.Threading.Tasks;
using LightboxCore;
using LightboxCore.DM;

namespace LightboxCoreImpl
{
    public interface IDMApiProxy
    {
        Task<Item> GetItemAsync(string projectId, string itemId, bool includePathInProject);
        Task<Versions> GetItemVersionsAsync(string projectId, string itemId);
    }

    public class DMApiProxy : IDMApiProxy
    {
        private readonly string m_environment;
        private readonly Func<string> m_token;

        public DMApiProxy(string environment, Func<string> token)
        {
            m_environment = environment;
            m_token = token;
        }

        /// <summary>
        /// The item as stored; the store keeps its path in the project, which the caller always asks for.
        /// </summary>
        public Task<Item> GetItemAsync(string projectId, string itemId, bool includePathInProject)
        {
            return Task.Run(() => LocalStore.Read<Item>(m_environment, m_token, "projects", projectId, "items", itemId + ".json"));
        }

        public Task<Versions> GetItemVersionsAsync(string projectId, string itemId)
        {
            return Task.Run(() => LocalStore.Read<Versions>(m_environment, m_token, "projects", projectId, "items", itemId + ".versions.json"));
        }
    }

    public class ApiRequestException : Exception
    {
        internal ApiRequestException(HttpStatusCode statusCode) : base("The service answered " + (int)statusCode + ".")
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
