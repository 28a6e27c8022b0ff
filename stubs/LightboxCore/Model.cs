// Stand-in for LightboxCore.Model: the objects of a model view and their properties.
using System.Collections.Generic;

namespace LightboxCore.Model
{
    public class Tree<T>
    {
        public T Data { get; set; }
        public List<Tree<T>> Children { get; set; }
    }

    public class ModelViewObjectData
    {
        public int ObjectId { get; set; }
        public string Name { get; set; }
    }

    public class ModelViewObjectProperties
    {
        public int ObjectId { get; set; }
        public string ExternalId { get; set; }
    }
}
