// Stand-in for LightboxCore.Derivatives: the derivative manifest of a model version, as the
// service lists it.
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LightboxCore.Derivatives
{
    public class Manifest
    {
        public string Urn { get; set; }
        public string Region { get; set; }
        public List<Derivative> Derivatives { get; set; }
    }

    public class Derivative
    {
        public string OutputType { get; set; }
        public List<DerivativeItem> Children { get; set; }
    }

    [JsonPolymorphic(TypeDiscriminatorPropertyName = "type")]
    [JsonDerivedType(typeof(DerivativeResource), "resource")]
    [JsonDerivedType(typeof(DerivativeGeometry), "geometry")]
    public class DerivativeItem
    {
        public enum DerivativeItemRole
        {
            svf,
            thumbnail,
            graphicsresource
        }

        public DerivativeItemRole Role { get; set; }
    }

    public class DerivativeResource : DerivativeItem
    {
        public string Urn { get; set; }
    }

    public class DerivativeGeometry : DerivativeItem
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public List<DerivativeGeometryChild> Children { get; set; }
    }

    public class DerivativeGeometryChild
    {
        public string Role { get; set; }
        public string Urn { get; set; }
    }

    public class DerivativeResourceInfo
    {
        public string Urn { get; set; }
        public string LocalFileName { get; set; }
        public string ViewableName { get; set; }
    }
}
