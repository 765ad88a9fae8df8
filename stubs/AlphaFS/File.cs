// Stand-in for AlphaFS's Alphaleonis.Win32.Filesystem.File: the plain and transacted open, delete and exists calls of 001's storage provider.
using System.IO;

namespace Alphaleonis.Win32.Filesystem
{
    public static class File
    {
        public static FileStream Open(string path, FileMode mode) => System.IO.File.Open(path, mode);

        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => System.IO.File.Open(path, mode, access, share);

        public static void Delete(string path) => System.IO.File.Delete(path);

        public static bool Exists(string path) => System.IO.File.Exists(path);

        public static bool ExistsTransacted(KernelTransaction transaction, string path) =>
            transaction.TryGetStaged(path, out _) ?? System.IO.File.Exists(path);

        public static void DeleteTransacted(KernelTransaction transaction, string path)
        {
            if (ExistsTransacted(transaction, path)) transaction.Stage(path, null);
        }

        public static Stream OpenTransacted(KernelTransaction transaction, string path, FileMode mode) =>
            OpenTransacted(transaction, path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite, FileShare.None);

        // The stream works on a copy: the file as this transaction sees it; what is written is staged when the stream is closed.
        public static Stream OpenTransacted(KernelTransaction transaction, string path, FileMode mode, FileAccess access, FileShare share)
        {
            // The share argument is never read here, so no other handle is refused, unlike
            // AlphaFS, which hands it to the transacted open of the file.
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(directory)) throw new DirectoryNotFoundException("Could not find a part of the path '" + path + "'.");
            var staged = transaction.TryGetStaged(path, out var content);
            var exists = staged ?? System.IO.File.Exists(path);
            if (exists && mode == FileMode.CreateNew) throw new IOException("The file '" + path + "' already exists.");
            if (!exists && (mode == FileMode.Open || mode == FileMode.Truncate)) throw new FileNotFoundException("Could not find file '" + path + "'.", path);
            var keep = exists && (mode == FileMode.Open || mode == FileMode.OpenOrCreate || mode == FileMode.Append);
            var initial = !keep ? new byte[0] : staged == true ? content : System.IO.File.ReadAllBytes(path);
            if (access == FileAccess.Read) return new MemoryStream(initial, false);
            var stream = new StagedStream(transaction, path, initial, !exists || !keep);
            stream.Position = mode == FileMode.Append ? stream.Length : 0;
            return stream;
        }

        private sealed class StagedStream : MemoryStream
        {
            private readonly KernelTransaction _transaction;
            private readonly string _path;
            private bool _changed, _closed;

            public StagedStream(KernelTransaction transaction, string path, byte[] initial, bool created)
            {
                _transaction = transaction;
                _path = path;
                base.Write(initial, 0, initial.Length);
                _changed = created;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                base.Write(buffer, offset, count);
                _changed = true;
            }

            public override void WriteByte(byte value)
            {
                base.WriteByte(value);
                _changed = true;
            }

            public override void SetLength(long value)
            {
                base.SetLength(value);
                _changed = true;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && !_closed)
                {
                    _closed = true;
                    if (_changed) _transaction.Stage(_path, ToArray());
                }
                base.Dispose(disposing);
            }
        }
    }
}
