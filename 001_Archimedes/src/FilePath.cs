using System.IO;

namespace Archimedes
{
    public class FilePath
    {
        public readonly string FullName;

        public FilePath(string path)
        {
            FullName = path;
        }

        public string RelativePathDirectory
        {
            get
            {
                // Keeps a trailing directory separator so a file name can be appended directly; a
                // path with no directory, or none at all, gives an empty string.
                var directory = FullName.Length > 0 ? Path.GetDirectoryName(FullName) : "";
                return directory.Length > 0 ? directory + Path.DirectorySeparatorChar : directory;
            }
        }

        public string NameWithoutExtension
        {
            get
            {
                return Path.GetFileNameWithoutExtension(FullName);
            }
        }
    }
}
