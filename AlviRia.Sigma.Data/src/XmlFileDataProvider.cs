using System.IO;
using System.Xml.Serialization;

namespace AlviRia.Sigma.Data
{
    /// <summary>
    /// Reads and writes a SigmaFile.
    /// </summary>
    public interface IDataProvider
    {
        string FileName { get; }

        SigmaFile Load();

        void Save(SigmaFile file);
    }

    /// <summary>
    /// Keeps a SigmaFile as Sigma XML in the file at FileName.
    /// </summary>
    public class XmlFileDataProvider : IDataProvider
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(SigmaFile));

        public XmlFileDataProvider(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        public SigmaFile Load()
        {
            using (FileStream stream = File.OpenRead(FileName))
                return (SigmaFile)serializer.Deserialize(stream);
        }

        public void Save(SigmaFile file)
        {
            using (FileStream stream = File.Create(FileName))
                serializer.Serialize(stream, file);
        }
    }
}
