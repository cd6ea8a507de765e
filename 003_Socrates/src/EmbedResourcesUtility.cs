/*
 * Reads embedded manifest resources from whichever assembly holds the method that calls in, so
 * names must match that assembly's resources; an unknown name gives a null stream.
 */
using System.IO;
using System.Reflection;

namespace Socrates
{
    public class EmbedResourcesUtility
    {
        public static Stream GetEmbeddedResourceStream(string resourceName)
        {
            return Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName);
        }

        public static string[] GetEmbeddedResourceNames()
        {
            return Assembly.GetCallingAssembly().GetManifestResourceNames();
        }
    }
}
