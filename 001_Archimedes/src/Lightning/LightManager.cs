/*
 * Sorts lights by kind and uploads them to a shader as uniforms. AddLight puts spot and point
 * lights into lists and keeps at most one directional light. Use writes the directional light,
 * then the point lights, then the spot lights. Positions and directions come from each light's
 * world matrix at upload time, so moving an entity moves its light without re-adding it.
 */
using System;
using System.Collections.Generic;
using Archimedes.Materials;
using OpenTK;

namespace Archimedes.Lightning
{
    public class LightManager
    {
        /// <summary>
        /// At most one; AddLight throws on a second one.
        /// </summary>
        private DirectionalLight _directionalLight;
        private readonly List<PointLight> _pointLights = new List<PointLight>();
        private readonly List<SpotLight> _spotLights = new List<SpotLight>();

        public IEnumerable<PointLight> PointLights
        {
            get { return _pointLights; }
        }

        public IEnumerable<SpotLight> SpotLights
        {
            get { return _spotLights; }
        }

        public void AddLight(BaseLight light)
        {
            // SpotLight must be tested before PointLight: a spot light is also a point light and
            // would otherwise land in the point list. A BaseLight of none of these kinds is
            // silently ignored.
            if (light is SpotLight)
                _spotLights.Add(light as SpotLight);
            else if (light is PointLight)
                _pointLights.Add(light as PointLight);
            else if (light is DirectionalLight)
            {
                if (_directionalLight != null)
                    throw new InvalidOperationException("There can only be one directional light per light manager.");
                _directionalLight = light as DirectionalLight;
            }
        }

        /// <summary>
        /// With no directional light, its uniforms are not written at all, so the program keeps
        /// whatever values it had.
        /// </summary>
        public void Use(IShaderVarsProperties shaderProgram)
        {
            UseDirectionalLight(shaderProgram);
            UsePointLights(shaderProgram);
            UseSpotLights(shaderProgram);
        }

        public void UseSpotLights(IShaderVarsProperties shaderProgram)
        {
            // Send the shader the amount of spotlights we are using
            shaderProgram.SetShaderVar1("numSpotLights", _spotLights.Count);

            for (var i = 0; i < _spotLights.Count; ++i)
            {
                var light = _spotLights[i];
                // For example, the third spot light gets the prefix spotLights[2]. Its color names
                // nest BaseLight twice, and its position one level, following SpotLight :
                // PointLight : BaseLight.
                var detailsOf = string.Format("spotLights[{0}]", i);

                // Position and rotation are taken from the full world matrix, as for point lights,
                // so a spot light moves and turns with its parent entities. It points along its
                // local +Y axis.
                var world = light.GetAbsoluteTransform();
                var position = world.ExtractTranslation();
                var direction = Vector3.Transform(Vector3.UnitY, world.ExtractRotation());
                direction.Normalize();

                shaderProgram.SetShaderVar3(detailsOf + ".BaseLight.BaseLight.AmbientColor", ref light.AmbientColor);
                shaderProgram.SetShaderVar3(detailsOf + ".BaseLight.BaseLight.DiffuseColor", ref light.DiffuseColor);
                shaderProgram.SetShaderVar3(detailsOf + ".BaseLight.BaseLight.SpecularColor", ref light.SpecularColor);

                shaderProgram.SetShaderVar3(detailsOf + ".BaseLight.Position", ref position);
                shaderProgram.SetShaderVar1(detailsOf + ".BaseLight.Atten.Constant", light.Attenuation.Constant);
                shaderProgram.SetShaderVar1(detailsOf + ".BaseLight.Atten.Linear", light.Attenuation.Linear);
                shaderProgram.SetShaderVar1(detailsOf + ".BaseLight.Atten.Exp", light.Attenuation.Exp);

                shaderProgram.SetShaderVar3(detailsOf + ".Direction", ref direction);
                // Cutoff is sent as stored; SetCutoff stores a cosine rather than an angle.
                shaderProgram.SetShaderVar1(detailsOf + ".Cutoff", light.Cutoff);

                // Sends 1 when CreateShadow is true and 0 when false.
                shaderProgram.SetShaderVar1(detailsOf + ".CreateShadow", light.CreateShadow ? 1 : 0);
            }
        }

        public void UsePointLights(IShaderVarsProperties shaderProgram)
        {
            // Written even when the list is empty, so the shader then gets a count of 0.
            shaderProgram.SetShaderVar1("numPointLights", _pointLights.Count);

            for (var i = 0; i < _pointLights.Count; ++i)
            {
                var light = _pointLights[i];
                var detailsOf = string.Format("pointLights[{0}]", i);

                // Only the translation of the world matrix is used; point lights carry no
                // direction.
                var position = light.GetAbsoluteTransform().ExtractTranslation();

                shaderProgram.SetShaderVar3(detailsOf + ".BaseLight.AmbientColor", ref light.AmbientColor);
                shaderProgram.SetShaderVar3(detailsOf + ".BaseLight.DiffuseColor", ref light.DiffuseColor);
                shaderProgram.SetShaderVar3(detailsOf + ".BaseLight.SpecularColor", ref light.SpecularColor);

                shaderProgram.SetShaderVar1(detailsOf + ".Atten.Constant", light.Attenuation.Constant);
                shaderProgram.SetShaderVar1(detailsOf + ".Atten.Linear", light.Attenuation.Linear);
                shaderProgram.SetShaderVar1(detailsOf + ".Atten.Exp", light.Attenuation.Exp);

                shaderProgram.SetShaderVar3(detailsOf + ".Position", ref position);
            }
        }

        public void UseDirectionalLight(IShaderVarsProperties shaderProgram)
        {
            if (_directionalLight == null)
                return;

            // TransformNormal drops the world matrix's translation, so only the entity's
            // orientation and scale affect the direction; the result is not normalized here.
            var dirMain = Vector3.TransformNormal(_directionalLight.Direction, _directionalLight.GetAbsoluteTransform());
            shaderProgram.SetShaderVar3("directionalLight.Direction", ref dirMain);
            shaderProgram.SetShaderVar3("directionalLight.BaseLight.AmbientColor", ref _directionalLight.AmbientColor);
            shaderProgram.SetShaderVar3("directionalLight.BaseLight.DiffuseColor", ref _directionalLight.DiffuseColor);
            shaderProgram.SetShaderVar3("directionalLight.BaseLight.SpecularColor", ref _directionalLight.SpecularColor);
        }
    }
}
