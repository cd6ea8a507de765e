/*
 * Keeps position, rotation and scale, and builds their combined matrix lazily. Every real change
 * increments a version counter; the cached matrix is rebuilt only when its recorded version
 * differs from the current one. Setting Matrix directly stores it and decomposes it back into the
 * three components.
 */
using OpenTK;

namespace Archimedes.Scenes
{
    public class Transform
    {
        private Vector3 _position = new Vector3(0.0f);
        private Quaternion _rotation = Quaternion.Identity;

        private Vector3 _scale = new Vector3(1.0f);
        public Vector3 Position
        {
            get { return _position; }
            set
            {
                // Assigning an equal value does not bump the version, so observers comparing
                // versions see no spurious change.
                if (_position == value)
                {
                    return;
                }

                _position = value;
                ++_version;
            }
        }

        public Quaternion Rotation
        {
            get { return _rotation; }
            set
            {
                if (_rotation == value)
                {
                    return;
                }

                _rotation = value;
                ++_version;
            }
        }

        public Vector3 Scale
        {
            get { return _scale; }
            set
            {
                if (_scale == value)
                {
                    return;
                }

                _scale = value;
                ++_version;
            }
        }

        private Matrix4 _matrix;
        public Matrix4 Matrix
        {
            get
            {
                UpdateIfDirty();
                return _matrix;
            }

            set
            {
                // The cache is marked current at the new version, and the components are written
                // to their fields so the setters do not bump the version again.
                _matrix = value;
                ++_version;
                _matVersion = _version;

                _position = _matrix.ExtractTranslation();
                _scale = _matrix.ExtractScale();
                _rotation = _matrix.ExtractRotation();
            }
        }

        private int _version = 0;
        /// <summary>
        /// Starts at -1 while _version starts at 0, so the first Matrix read always builds the
        /// matrix.
        /// </summary>
        private int _matVersion = -1;
        /// <summary>
        /// Returns the current version, which is incremented
        /// each time the transform changes
        /// </summary>
        public int Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Callers store Version and later pass it here to learn whether anything changed since
        /// then.
        /// </summary>
        public bool IsDirty(int yourVersion)
        {
            return _version != yourVersion;
        }

        private void UpdateIfDirty()
        {
            if (!IsDirty(_matVersion))
            {
                return;
            }

            Matrix4 scale = Matrix4.CreateScale(_scale);
            Matrix4 rot = Matrix4.CreateFromQuaternion(_rotation);
            Matrix4 trans = Matrix4.CreateTranslation(_position);

            // OpenTK uses row vectors, so a point is scaled first, then rotated, then translated.
            _matrix = scale * rot * trans;
            _matVersion = _version;
        }
    }
}
