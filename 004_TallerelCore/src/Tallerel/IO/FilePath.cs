/*
 * Wraps a file path with reads, writes and deletes of the file, creating the parent directory
 * before each write.
 */
using System.IO;
using System.Text;
using Tallerel.Cryptography;

namespace Tallerel.IO
{
    public class FilePath : FileSystemPath
    {
        public FilePath(string path) : base(path)
        {
        }

        public override bool Exists => File.Exists(Path);

        public string FileName => Name;

        public DirectoryPath Directory => new DirectoryPath(System.IO.Path.GetDirectoryName(Path));

        public string GetExtension() => System.IO.Path.GetExtension(Path);

        public Stream OpenRead() => File.OpenRead(Path);

        public Stream OpenWrite(bool overwrite = false)
        {
            Directory.Create();
            // Without overwrite, CreateNew throws IOException when the file exists; FileShare.None
            // locks out other openers until the stream is disposed.
            return new FileStream(Path, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None);
        }

        /// <summary>
        /// Copies from the stream's current position and replaces any existing file.
        /// </summary>
        public void Save(Stream stream)
        {
            using (var target = OpenWrite(true))
                stream.CopyTo(target);
        }

        public string ReadAllText() => File.ReadAllText(Path);

        public byte[] ReadAllBytes() => File.ReadAllBytes(Path);

        public void WriteAllText(string contents)
        {
            Directory.Create();
            // With Encoding.UTF8, WriteAllText starts the file with a byte-order mark.
            File.WriteAllText(Path, contents, Encoding.UTF8);
        }

        public void Delete()
        {
            if (Exists)
                File.Delete(Path);
        }

        public string ComputeChecksumHash() => Hash.ComputeCrc32Hash(ReadAllBytes());
    }
}
