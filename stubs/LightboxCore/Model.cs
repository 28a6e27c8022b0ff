// Stand-in for LightboxCore.Model: the objects of a model view and their properties.

namespace LightboxCore.Model
{
    /// <summary>A node of a view's object hierarchy: the part keeps the hierarchy but reads nothing of its nodes.</summary>
    public class Tree<T> { }

    public class ModelViewObjectData { }

    public class ModelViewObjectProperties
    {
        public int ObjectId { get; set; }
        public string ExternalId { get; set; }
    }
}
