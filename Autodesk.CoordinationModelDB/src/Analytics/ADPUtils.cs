/*
 * Turns a coordination model link's properties and its host document into a flat dictionary of
 * usage attributes, every key carrying the "CoordinationModel_" prefix.
 * ExtractAttributesFromExternalDataType reads the type's properties, hands them to
 * ExtractAttributesFromExternalDataTypeProps and then adds the type's id. The document path and
 * the project and item ids go through HashAttribute, a SHA-256 of the UTF-8 text written as
 * upper-case hex, so equal inputs give equal 64-character values. The other chosen properties are
 * copied as they are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;
using LinkProperties = Autodesk.CoordinationModelDB.BIM360ExternalDataTypeServer.LinkProperties;

namespace Autodesk.CoordinationModelDB.Analytics
{
    /// <summary>
    /// Builds the usage attributes of coordination model links. Ids and paths are sent only as
    /// hashes.
    /// </summary>
    public static class ADPUtils
    {
        public static string GetCoordinationModalAttributeName(string name)
        {
            // For example "Guid" gives "CoordinationModel_Guid".
            return "CoordinationModel_" + name;
        }

        public static string HashAttribute(string value)
        {
            // A null value is hashed as an empty string, so null and "" give the same result.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty)));
        }

        /// <summary>
        /// The model file's extension in lower case without the dot, e.g. "ifc"; empty when the
        /// properties have no model name.
        /// </summary>
        public static string TryGetModelExtensionFromExternalDataTypeProps(IDictionary<string, string> props)
        {
            string modelName = null;
            props?.TryGetValue(LinkProperties.ModelName.ToString(), out modelName);
            // Example: "Site.NWD" gives ".NWD", then "NWD", then "nwd"; a name without an
            // extension gives an empty string.
            return Path.GetExtension(modelName ?? string.Empty).TrimStart('.').ToLowerInvariant();
        }

        public static Dictionary<string, string> ExtractAttributesFromExternalDataType(ExternalDataType edt, Document doc)
        {
            Dictionary<string, string> attributes = ExtractAttributesFromExternalDataTypeProps(edt.GetPropertiesInformation(), doc);
            attributes[GetCoordinationModalAttributeName("Guid")] = edt.Id.ToString();
            return attributes;
        }

        public static Dictionary<string, string> ExtractAttributesFromExternalDataTypeProps(IDictionary<string, string> props, Document doc)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            // These two entries are set even when props is null.
            attributes[GetCoordinationModalAttributeName("ModelExtension")] = TryGetModelExtensionFromExternalDataTypeProps(props);
            attributes[GetCoordinationModalAttributeName("Document")] = HashAttribute(doc?.PathName);

            if (props != null)
            {
                string value;
                foreach (LinkProperties plain in new[] { LinkProperties.PathType, LinkProperties.Size,
                    LinkProperties.Version, LinkProperties.DisplayVersion, LinkProperties.ProjectRegion })
                {
                    // Properties absent from props are left out rather than set to an empty value.
                    if (props.TryGetValue(plain.ToString(), out value))
                    {
                        attributes[GetCoordinationModalAttributeName(plain.ToString())] = value;
                    }
                }

                foreach (LinkProperties hashed in new[] { LinkProperties.ProjectId, LinkProperties.ItemId })
                {
                    if (props.TryGetValue(hashed.ToString(), out value))
                    {
                        attributes[GetCoordinationModalAttributeName(hashed.ToString())] = HashAttribute(value);
                    }
                }
            }

            return attributes;
        }
    }
}
