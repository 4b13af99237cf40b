// Stand-in for the NiceIO library: a file-system path (NPath) with the joins, name parts, file
// listings, copies and deletes the game calls, done on the real disk through System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NiceIO
{
    public enum DeleteMode
    {
        Normal
    }

    public class NPath
    {
        readonly string path;

        public NPath(string path)
        {
            this.path = path.Replace('\\', '/');
        }

        public static NPath CreateTempDirectory(string prefix, params string[] append)
        {
            var dir = new NPath(Path.Combine(Path.GetTempPath(), prefix + "_" + Guid.NewGuid().ToString("N"))).Combine(append);
            dir.CreateDirectory();
            return dir;
        }

        public NPath Combine(params string[] append)
        {
            string result = path;
            foreach (string part in append)
                result = Path.Combine(result, part);
            return new NPath(result);
        }

        public string FileName => Path.GetFileName(path.TrimEnd('/'));

        public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(path.TrimEnd('/'));

        public bool HasExtension(params string[] extensions)
        {
            string own = Path.GetExtension(path).TrimStart('.');
            return extensions.Any(e => string.Equals(own, e.TrimStart('.'), StringComparison.OrdinalIgnoreCase));
        }

        public bool FileExists() => File.Exists(path);

        public NPath CreateDirectory()
        {
            Directory.CreateDirectory(path);
            return this;
        }

        public IEnumerable<NPath> Files(bool recurse = false)
        {
            return Directory.GetFiles(path, "*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(f => new NPath(f));
        }

        /// <summary>Copies a file, or a directory with everything in it, to dest.</summary>
        public NPath Copy(NPath dest)
        {
            if (FileExists())
            {
                File.Copy(path, dest.path, true);
                return dest;
            }
            dest.CreateDirectory();
            foreach (string entry in Directory.GetFileSystemEntries(path))
                new NPath(entry).Copy(dest.Combine(Path.GetFileName(entry)));
            return dest;
        }

        /// <summary>Deletes the file, or the directory with everything in it.</summary>
        public void Delete(DeleteMode deleteMode = DeleteMode.Normal)
        {
            // deleteMode is never read: every call removes the file, or the directory with all its
            // contents.
            if (FileExists())
                File.Delete(path);
            else if (Directory.Exists(path))
                Directory.Delete(path, true);
            else
                throw new InvalidOperationException("Trying to delete a path that does not exist: " + path);
        }

        public NPath DeleteIfExists(DeleteMode deleteMode = DeleteMode.Normal)
        {
            if (FileExists() || Directory.Exists(path))
                Delete(deleteMode);
            return this;
        }

        public override string ToString() => path;

        public static implicit operator string(NPath p) => p?.path;
    }
}
