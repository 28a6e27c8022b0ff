/*
 * Feature switches for the add-in, stored as XML in permissions.config next to the assembly. Every
 * switch starts true, and DefaultValue(true) makes XmlSerializer leave out switches that are still
 * true. The file therefore lists only switches turned off, and a missing entry reads back as true.
 * Load returns an all-true instance when the file is missing or cannot be read.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Integrations.Revit2025;

[Serializable]
public class Permissions
{
    public Permissions() { }

    [DefaultValue(true)]
    public bool AllowSigmaLive { get; set; } = true;

    [DefaultValue(true)]
    public bool AllowSendToSigma { get; set; } = true;

    [DefaultValue(true)]
    public bool AllowEditSettings { get; set; } = true;

    [DefaultValue(true)]
    public bool AllowImportFromSigma { get; set; } = true;

    [DefaultValue(true)]
    public bool AllowSigmaTypeCoding { get; set; } = true;

    [DefaultValue(true)]
    public bool AllowSigmaDashboard { get; set; } = true;

    [DefaultValue(true)]
    public bool AllowSigmaQuantityExtraction { get; set; } = true;

    /// <summary>
    /// Overwrites permissions.config; any write or serialisation error reaches the caller.
    /// </summary>
    public void Save()
    {
        try
        {
            var mySerializer = new XmlSerializer(typeof(Permissions));
            // To write to a file, create a StreamWriter object.
            var myWriter = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\permissions.config");
            mySerializer.Serialize(myWriter, this);
            myWriter.Close();
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Any failure, including a missing file or malformed XML, yields all features allowed.
    /// </summary>
    public static Permissions Load()
    {
        try
        {
            var mySerializer = new XmlSerializer(typeof(Permissions));
            using var myReader = new StreamReader(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\permissions.config");
            return (Permissions)mySerializer.Deserialize(myReader);
        }
        catch (Exception)
        {
            return new Permissions
            {
                AllowSigmaLive = true,
                AllowSendToSigma = true,
                AllowEditSettings = true,
                AllowImportFromSigma = true,
                AllowSigmaTypeCoding = true,
                AllowSigmaDashboard = true,
                AllowSigmaQuantityExtraction = true
            };
        }
    }
}
