/*
 * Reads, writes, deletes and checks XML collection files through AlphaFS so that they can take
 * part in a Windows kernel transaction. When CurrentTransaction is set, each override uses the
 * transacted file call with it; when it is null, the plain file call is used. The caller assigns
 * the transaction before a batch of calls, and nothing here commits or rolls it back.
 */
using Alphaleonis.Win32.Filesystem;
using Tallerel.IO;
using Tallerel.Persistence.Xml;
using Tallerel.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace RoomMate.Web.Migration
{
    public class AlphaFsXmlStorageTransformationProvider : XmlStorageTransformationProvider
    {
        public AlphaFsXmlStorageTransformationProvider(DirectoryPath storagePath) : base(storagePath)
        {
        }

        public override XDocument LoadCollectionDocument(string collectionName)
        {
            var collectionPath = GetCollectionPath(collectionName).Path;
            // FileMode.Open makes a missing collection file throw instead of loading an empty
            // document; the StreamReader detects the encoding from the byte order mark.
            using (var stream = new System.IO.StreamReader(PerformTransacted ? File.OpenTransacted(CurrentTransaction, collectionPath, System.IO.FileMode.Open) : File.Open(collectionPath, System.IO.FileMode.Open)))
            {
                using (var reader = XmlReader.Create(stream, Serializer.DefaultXmlReaderSettings))
                {
                    return XDocument.Load(reader);
                }
            }
        }

        public override void RemoveCollection(string collectionName)
        {
            var collectionPath = GetCollectionPath(collectionName).Path;
            if (PerformTransacted) File.DeleteTransacted(CurrentTransaction, collectionPath);
            else File.Delete(collectionPath);
        }

        public override void SaveCollectionDocument(string collectionName, XDocument document)
        {
            var collectionPath = GetCollectionPath(collectionName).Path;
            // FileMode.Create truncates an existing file, and FileShare.None blocks other opens
            // while the document is written.
            using (var stream = PerformTransacted ? File.OpenTransacted(CurrentTransaction, collectionPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None) : File.Open(collectionPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
            {
                // Encoding.Unicode writes the file as UTF-16.
                using (var writer = new System.IO.StreamWriter(stream, System.Text.Encoding.Unicode))
                {
                    using (var xmlWriter = XmlWriter.Create(writer, Serializer.DefaultXmlWriterSettings))
                    {
                        document.Save(xmlWriter);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the transacted file calls whenever a transaction has been assigned.
        /// </summary>
        private bool PerformTransacted => CurrentTransaction != null;

        public KernelTransaction CurrentTransaction { get; set; }

        public override bool Exists(string collectionName)
        {
            var collectionPath = GetCollectionPath(collectionName).Path;

            if (PerformTransacted) return File.ExistsTransacted(CurrentTransaction, collectionPath);
            return File.Exists(collectionPath);
        }
    }
}
