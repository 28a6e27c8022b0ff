// Stand-in for LightboxCore.DM: items and versions of the data management service.
using System.Collections.Generic;

namespace LightboxCore.DM
{
    public class Item
    {
        public ItemData Data { get; set; }
    }

    public class ItemData
    {
        public string Id { get; set; }
        public ItemAttributes Attributes { get; set; }
    }

    public class ItemAttributes
    {
        public string DisplayName { get; set; }
        public string PathInProject { get; set; }
    }

    public class Versions
    {
        public List<VersionData> Data { get; set; }
    }

    public class VersionData
    {
        public string Id { get; set; }
        public VersionAttributes Attributes { get; set; }
    }

    public class VersionAttributes
    {
        public string Name { get; set; }
        public int VersionNumber { get; set; }
        public int DisplayVersion { get; set; }
    }
}
