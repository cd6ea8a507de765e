/*
 * A component that, when its entity draws, sends the frame's shared uniforms to its own shader
 * program and makes it current. It then sets the material index, binds its textures and uploads
 * its color parameters. The texture list is copied at construction, and a null list means no
 * textures. Its other lifecycle hooks do nothing.
 */
using System.Linq;
using System.Collections.Generic;
using Archimedes.Scenes;
using Archimedes.Textures;

namespace Archimedes.Materials
{
    public class Material : IMaterial
    {
        public Entity Owner { get; set; }
        public IEnumerable<TextureMaterial> Textures { get { return _textureMaterials; } }
        public IShaderProgram ShaderProgram { get; private set; }
        public MaterialInfo MaterialInfo { get; private set; }

        public int MaterialIndex { get; private set; }

        readonly List<TextureMaterial> _textureMaterials;

        public Material(IShaderProgram shaderProgram, int materialIndex, MaterialInfo materialInfo, IEnumerable<TextureMaterial> textureMaterials = null)
        {
            ShaderProgram = shaderProgram;
            MaterialInfo = materialInfo;
            MaterialIndex = materialIndex;

            if (textureMaterials == null)
                textureMaterials = Enumerable.Empty<TextureMaterial>();

            _textureMaterials = textureMaterials.ToList();
        }

        public void OnEnter() { }
        public void OnLeave() { }

        public void OnUpdate(double dt) {}
        public void OnDraw(DrawArgs drawArgs)
        {
            drawArgs.CommonShaderVars.CloneTo(ShaderProgram);
            ShaderProgram.Use();

            SetMaterialIndex();
            SetTextures();
            MaterialInfo.Use(ShaderProgram);
        }

        void SetMaterialIndex()
        {
            ShaderProgram.SetShaderVar1("materialIndex", MaterialIndex);
        }

        void SetTextures()
        {
            var i = 0;
            // Texture i is bound to texture unit i, and the sampler textures[i] is set to that
            // unit; uvIndices[i] gets that texture's UV index. For example, the second texture
            // uses unit 1.
            foreach (var mat in Textures)
            {
                mat.Texture.Bind((TextureUnit)i);

                ShaderProgram.SetShaderVar1("textures[" + i + "]", i);
                ShaderProgram.SetShaderVar1("uvIndices[" + i + "]", mat.UVIdx);

                ++i;
            }
        }
    }
}
