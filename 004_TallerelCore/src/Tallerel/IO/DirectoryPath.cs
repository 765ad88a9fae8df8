/*
 * Wraps a directory path with operations that create, list, delete, copy and move the real
 * directory, handing out FilePath and DirectoryPath values for its children. CopyTo and MoveTo
 * recurse through the whole tree.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Tallerel.IO
{
    public class DirectoryPath : FileSystemPath
    {
        public DirectoryPath(string path) : base(path)
        {
        }

        public override bool Exists => Directory.Exists(Path);

        public DirectoryPath AsSystemDirectoryPath() => new DirectoryPath(Path);

        /// <summary>
        /// Path.Combine restarts from any rooted part, so an absolute argument replaces the base
        /// path.
        /// </summary>
        public DirectoryPath Combine(params string[] relativePaths) => new DirectoryPath(System.IO.Path.Combine(new[] { Path }.Concat(relativePaths).ToArray()));

        public FilePath GetFile(string relativePath) => new FilePath(System.IO.Path.Combine(Path, relativePath));

        /// <summary>
        /// A missing directory yields no files instead of throwing, unlike GetDirectories.
        /// </summary>
        public IEnumerable<FilePath> GetFiles(string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return Exists
                ? Directory.GetFiles(Path, searchPattern, searchOption).Select(x => new FilePath(x))
                : Enumerable.Empty<FilePath>();
        }

        public IEnumerable<DirectoryPath> GetDirectories() => Directory.GetDirectories(Path).Select(x => new DirectoryPath(x));

        public void Create() => Directory.CreateDirectory(Path);

        public void Delete()
        {
            if (Exists)
                Directory.Delete(Path, true);
        }

        /// <summary>
        /// Merges into the destination: files are copied with overwrite, files already there stay,
        /// and each subdirectory is copied recursively under the same name.
        /// </summary>
        public void CopyTo(DirectoryPath destination)
        {
            destination.Create();
            foreach (var file in GetFiles())
                File.Copy(file.Path, destination.GetFile(file.FileName).Path, true);
            foreach (var directory in GetDirectories())
                directory.CopyTo(destination.Combine(directory.Name));
        }

        /// <summary>
        /// A missing destination gets a plain rename once its parent exists; an existing one is
        /// merged by CopyTo and the source is then deleted.
        /// </summary>
        public void MoveTo(DirectoryPath destination)
        {
            if (!destination.Exists)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(destination.Path));
                Directory.Move(Path, destination.Path);
                return;
            }

            CopyTo(destination);
            Delete();
        }
    }
}
