/*
 * Holds a material's four colors and its specular power. The Use extension uploads them as
 * colorAmbient, colorDiffuse, colorSpecular, colorEmissive and specularPower.
 */
using OpenTK.Graphics;

namespace Archimedes.Materials
{
    public class MaterialInfo
    {
        public Color4 ColorAmbient { get; set; }
        public Color4 ColorDiffuse { get; set; }
        public Color4 ColorSpecular { get; set; }
        public Color4 ColorEmissive { get; set; }
        public float SpecularPower { get; set; }

        /// <summary>
        /// Leaves each color at the default Color4, with all components 0, and the specular power
        /// at 0.
        /// </summary>
        public MaterialInfo()
        {
        }
    }

    public static class MaterialExtension
    {
        public static void Use(this MaterialInfo mat, IShaderVarsProperties shaderVars)
        {
            // Each color is copied into a local first, because a property cannot be passed by ref
            // to SetShaderVar4.
            Color4 copyColor = mat.ColorAmbient;
            shaderVars.SetShaderVar4("colorAmbient", ref copyColor);
            copyColor = mat.ColorDiffuse;
            shaderVars.SetShaderVar4("colorDiffuse", ref copyColor);
            copyColor = mat.ColorSpecular;
            shaderVars.SetShaderVar4("colorSpecular", ref copyColor);
            copyColor = mat.ColorEmissive;
            shaderVars.SetShaderVar4("colorEmissive", ref copyColor);
            shaderVars.SetShaderVar1("specularPower", mat.SpecularPower);
        }
    }
}
