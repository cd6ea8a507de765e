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
                // Keeps a trailing backslash so a file name can be appended directly; a path with
                // no directory gives just the backslash.
                return Path.GetDirectoryName(FullName) + "\\";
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
