/*
 * Caches textures by file path so TextureLoader can return an existing ITexture for a path instead
 * of rebuilding it.
 */
using System.Collections.Generic;
using System.Linq;
using Archimedes.Textures;

namespace Archimedes.Resources {
    public class ResourceManager {
        public ITexture TryFindTexture(FilePath path) {
            // Matches on FullName with a linear scan; with no match the default pair's Value is
            // null.
            var resource = _textures.FirstOrDefault(t => t.Key.FullName == path.FullName);
            return resource.Value;
        }

        public void AddTexture (FilePath path, ITexture texture) {
            _textures.Add(path, texture);
        }

        private readonly Dictionary<FilePath, ITexture> _textures = new Dictionary<FilePath, ITexture>();
    }
}
