/*
 * Base for path wrappers that holds an absolute path.
 */
namespace Tallerel.IO
{
    public abstract class FileSystemPath
    {
        protected FileSystemPath(string path)
        {
            var fullPath = System.IO.Path.GetFullPath(path);
            // Trailing separators are trimmed except on a bare root, e.g. C:\data\ becomes C:\data
            // while C:\ stays, so one folder written with or without a final slash gives the same
            // Path.
            Path = fullPath.Length > System.IO.Path.GetPathRoot(fullPath).Length ? fullPath.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) : fullPath;
        }

        public string Path { get; }

        public string Name => System.IO.Path.GetFileName(Path);

        public abstract bool Exists { get; }

        public override string ToString() => Path;

        public static implicit operator string(FileSystemPath path) => path?.Path;
    }
}
