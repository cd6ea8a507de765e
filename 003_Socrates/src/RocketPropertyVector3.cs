using OpenTK;

namespace Socrates
{
    /// <summary>
    /// A vector read from the three sync tracks "name.x", "name.y" and "name.z" at the current row.
    /// </summary>
    public class RocketPropertyVector3
    {
        private readonly string _name;

        public RocketPropertyVector3(string name)
        {
            _name = name;
        }

        public static implicit operator Vector3(RocketPropertyVector3 property)
        {
            var row = RocketManager.Row;
            return new Vector3((float)RocketManager.GetTrack(property._name + ".x").GetValue(row),
                (float)RocketManager.GetTrack(property._name + ".y").GetValue(row),
                (float)RocketManager.GetTrack(property._name + ".z").GetValue(row));
        }
    }
}
