// Stand-in for LightboxCoreImpl's index client: the objects of a model version grouped by
// category, answered from the local store (see LocalStore).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LightboxCore;

namespace LightboxCoreImpl
{
    public interface IIndexClientV2Proxy
    {
        Task<Dictionary<string, HashSet<string>>> GetModelVersionObjectsByCategoryAsync(string projectId, string versionUrn, string viewName);
    }

    public class IndexClientV2Proxy : IIndexClientV2Proxy
    {
        private readonly Func<string> m_token;
        private readonly Func<string> m_environment;

        public IndexClientV2Proxy(Func<string> token, Func<string> environment)
        {
            m_token = token;
            m_environment = environment;
        }

        public Task<Dictionary<string, HashSet<string>>> GetModelVersionObjectsByCategoryAsync(string projectId, string versionUrn, string viewName)
        {
            return Task.Run(() =>
            {
                var byVersion = LocalStore.Read<Dictionary<string, Dictionary<string, Dictionary<string, HashSet<string>>>>>(m_environment(), m_token, "projects", projectId, "categories.json");
                Dictionary<string, Dictionary<string, HashSet<string>>> byView;
                Dictionary<string, HashSet<string>> byCategory = null;
                if (byVersion.TryGetValue(versionUrn ?? "", out byView))
                    byView.TryGetValue(viewName ?? "", out byCategory);
                return byCategory ?? new Dictionary<string, HashSet<string>>();
            });
        }
    }
}
