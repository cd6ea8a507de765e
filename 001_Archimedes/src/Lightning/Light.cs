/*
 * Defines the light kinds as scene entities, so each takes its position and orientation from the
 * entity tree. Point lights add attenuation, and spot lights add a cutoff and a shadow flag.
 */
using System;
using Archimedes.Scenes;
using OpenTK;

namespace Archimedes.Lightning
{
    public class BaseLight : Entity
    {
        public Vector3 AmbientColor = new Vector3(0.0f);
        public Vector3 DiffuseColor = new Vector3(0.0f);
        public Vector3 SpecularColor = new Vector3(0.0f);

        public BaseLight(string name = "BaseLight") : base(name)
        {
        }
    }

    public class DirectionalLight : BaseLight
    {
        public Vector3 Direction = new Vector3(0.0f);

        public DirectionalLight(string name = "DirectionalLight") : base(name)
        {
        }
    }

    public class Attenuation
    {
        /// <summary>
        /// Only Exp starts at 1; Constant and Linear start at 0.
        /// </summary>
        public float Constant, Linear, Exp = 1;
    }

    public class PointLight : BaseLight
    {
        public readonly Attenuation Attenuation = new Attenuation();
        public PointLight(string name = "PointLight") : base(name)
        {
        }
    }

    public class SpotLight : PointLight
    {
        public float Cutoff;
        public bool CreateShadow;

        public SpotLight(string name = "SpotLight") : base(name)
        {
        }

        /// <summary>
        /// Stores the cosine of the angle, which System.Math.Cos takes in radians, not the angle
        /// itself; for example 0.5 gives about 0.878.
        /// </summary>
        public void SetCutoff(float angle) => Cutoff = (float)System.Math.Cos(angle);
    }
}
