/*
 * Bloom post-processing built on a static Gaussian blur. Blur lazily compiles two shared programs,
 * halves the input by bilinear blits while sigma is large, then runs a horizontal and a vertical
 * separable pass, each into a pooled framebuffer, disposing every intermediate once the next is
 * drawn. Render blurs the texture to be bloomed and adds it to the original with the blend
 * program, either into the pass's own float texture or into whatever framebuffer is bound.
 * FramebufferInfo ties each pooled framebuffer to the texture drawn into it so both are released
 * together.
 */
using System;
using System.IO;
using System.Text;
using Archimedes;
using Archimedes.Materials;
using Archimedes.Math;
using Archimedes.Primitives;
using Archimedes.Rendering;
using Archimedes.Scenes;
using Archimedes.Textures;
using OpenTK;
using GL = OpenTK.Graphics.OpenGL.GL;
using ClearBufferMask = OpenTK.Graphics.OpenGL.ClearBufferMask;

namespace Socrates.Passes
{
    /// <summary>
    /// Pairs a framebuffer taken from FramebufferPool with the texture attached to it; the receiver
    /// owns it, and Dispose hands the framebuffer back to the pool and frees the texture.
    /// </summary>
    public class FramebufferInfo : IDisposable
    {
        public IFramebuffer Framebuffer;
        public ITexture ColorTexture;

        public void Dispose()
        {
            FramebufferPool.Unlock(Framebuffer);
            ColorTexture.Dispose();
        }
    }

    public class BloomPass : IPass
    {
        #region Constants

        /// <summary>
        /// Performs the blit of the texture to the bound framebuffer
        /// </summary>
        private const string BlitFragmentShader =
            @"#version 330
uniform sampler2D tex;
uniform ivec2 size;

out vec4 fragColor;

void main()
{
	vec2 uv = gl_FragCoord.xy / vec2(size);
	fragColor = texture(tex, uv);
}
";
        /// <summary>
        /// Performs simple convolutions
        /// </summary>
        private const string ConvolutionShader =
            @"#version 330

const int samples = 8;
uniform float weights[samples + 1];
uniform vec2 offsets[samples];
uniform sampler2D tex;
uniform ivec2 size;

out vec4 fragColor;

void main()
{
	vec2 tc = gl_FragCoord.xy / vec2(size);

	vec4 sum = texture(tex, tc) * weights[0];
	for (int i = 0; i < samples; ++i) 
	{
		sum += texture(tex, tc + offsets[i]) * weights[1 + i];
		sum += texture(tex, tc - offsets[i]) * weights[1 + i];
	}
	
    fragColor = sum;
}
";
        /// <summary>
        /// Performs the blending of two textures
        /// </summary>
        private const string BlendShader =
            @"#version 330

uniform ivec2 size;
uniform sampler2D tex0;
uniform sampler2D tex1;

out vec4 fragColor;

void main()
{
	vec2 tc = gl_FragCoord.xy / vec2(size);
	
    vec4 color0 = texture(tex0, tc);
    vec4 color1 = texture(tex1, tc);
    
    fragColor = color0 + color1;
}
";
        /// <summary>
        /// Gets the number of samples
        /// </summary>
        private const int _samples = 8;

        #endregion

        #region Fields

        /// <summary>
        /// Gets the color texture used for rendering to texture
        /// </summary>
        public readonly ITexture ColorTexture;

        /// <summary>
        /// Gets the framebuffer used for rendering to texture
        /// </summary>
        private readonly IFramebuffer RTTFramebuffer;

        /// <summary>
        /// Gets the original texture
        /// </summary>
        private readonly ITexture _original;

        /// <summary>
        /// Gets the texture to be blurred
        /// </summary>
        private readonly ITexture _shouldBeBlured;

        /// <summary>
        /// Gets the blur's sigma
        /// </summary>
        private readonly float _sigma;

        /// <summary>
        /// Gets whether to render to texture
        /// </summary>
        private readonly bool _renderToTexture;

        /// <summary>
        /// Gets the shader program used for blending the two images
        /// </summary>
        private readonly IShaderProgram _blendProgram;

        /// <summary>
        /// Gets the blit shader program
        /// </summary>
        private static IShaderProgram _blitProgram;

        /// <summary>
        /// Gets the blur shader program
        /// </summary>
        private static IShaderProgram _blurProgram;

        #endregion

        #region Constructor

        /// <summary>
        /// original is what the blur gets added to and shouldBeBlured is what gets blurred, with
        /// sigma in texels of that texture; the blend program is per instance while the blit and
        /// blur programs are static and built on the first Blur.
        /// </summary>
        public BloomPass(ITexture original, ITexture shouldBeBlured, float sigma, bool renderToTexture)
        {
            _original = original;
            _shouldBeBlured = shouldBeBlured;
            _sigma = sigma;
            _renderToTexture = renderToTexture;

            _blendProgram = ShaderProgram.CreateProgram();
            IShader shader = ShaderProgram.CreateShader();
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(BlendShader)))
            {
                shader.LoadAndCompile(ShaderType.FragmentShader, stream);
            }
            _blendProgram.Attach(shader);
            _blendProgram.Link();

            // With renderToTexture the result lands in ColorTexture, which starts at 1x1 and is
            // resized to the client size by Render before every draw; float RGBA keeps summed
            // values above 1.
            if (_renderToTexture)
            {
                RTTFramebuffer = Framebuffer.Create();
                ColorTexture = Texture.Create(new TextureArguments
                {
                    InternalFormat = TextureFormat.RgbaFloat,
                    Size = new Size2(1, 1),
                    GenerateMipmaps = false,
                    DataType = IntristicType.Float
                });
                RTTFramebuffer.AttachTexture(ColorTexture, FramebufferAttachment.ColorAttachment0);
            }
        }

        #endregion

        /// <summary>
        /// Both statics are assigned in this one call, so testing _blitProgram alone tells whether
        /// setup has run. Each program has only a fragment shader; the full-screen Quad supplies
        /// positions and gl_FragCoord divided by size gives the UV.
        /// </summary>
        private static void Initialize()
        {
            if (_blitProgram != null) return;

            //Blit
            _blitProgram = ShaderProgram.CreateProgram();
            IShader shader = ShaderProgram.CreateShader();
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(BlitFragmentShader)))
            {
                shader.LoadAndCompile(ShaderType.FragmentShader, stream);
            }
            _blitProgram.Attach(shader);
            _blitProgram.Link();

            //Blur
            _blurProgram = ShaderProgram.CreateProgram();
            shader = ShaderProgram.CreateShader();
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(ConvolutionShader)))
            {
                shader.LoadAndCompile(ShaderType.FragmentShader, stream);
            }
            _blurProgram.Attach(shader);
            _blurProgram.Link();
        }

        /// <summary>
        /// Calculates the blur of the given texture
        /// </summary>
        /// <param name="original">Original texture.</param>
        /// <param name="sigma">Blur's sigma.</param>
        /// <returns>Texture containing the blured version.</returns>
        public static FramebufferInfo Blur(ITexture original, float sigma)
        {
            Initialize();
            // currentTexture walks down the chain of halved copies and toDispose holds the
            // FramebufferInfo that owns it, so each copy is freed once the next exists; original
            // itself is never disposed here.
            ITexture currentTexture = original;
            FramebufferInfo toDispose = null;
            var currentSigma = new Vector2(sigma);
            // A kernel of 8 taps each side covers only about 3 sigma up to 8 texels, so while 3
            // sigma is wider the image is halved, shrinking sigma to match. Example: sigma 8 on
            // 512 wide gives 256 wide and sigma 4, where 12 > 8 still holds, then 128 wide and
            // sigma 2. Halving stops once both sides are 1 pixel, where it would shrink nothing.
            while (3.0f*currentSigma.X > _samples &&
                   3.0f*currentSigma.Y > _samples &&
                   (currentTexture.Size.Width > 1 || currentTexture.Size.Height > 1))
            {
                // Integer halving with a floor of 1, e.g. 5x3 becomes 2x1 and 1x7 becomes 1x3.
                var currentSize = new Size2(Math.Max(currentTexture.Size.Width/2, 1),
                    Math.Max(currentTexture.Size.Height/2, 1));
                FramebufferInfo buf = ResampleBilinear(currentTexture, currentSize);
                if (toDispose != null) toDispose.Dispose();
                // Sigma scales by the actual size ratio rather than a flat 0.5, so odd sizes stay
                // consistent: going from 5 to 2 wide multiplies sigma X by 0.4.
                currentSigma *= new Vector2((float) currentSize.Width/currentTexture.Size.Width,
                    (float) currentSize.Height/currentTexture.Size.Height);
                toDispose = buf;
                currentTexture = buf.ColorTexture;
            }

            // The horizontal pass reads the smallest copy at its own size; after it has drawn,
            // that copy is no longer needed and is freed.
            FramebufferInfo info = BlurHorizontal(currentTexture, currentSigma.X);
            if (toDispose != null) toDispose.Dispose();
            // The vertical pass blurs the horizontal result, then that intermediate goes back to
            // the pool, leaving only info2 alive.
            FramebufferInfo info2 = BlurVertical(info.ColorTexture, currentSigma.Y);
            info.Dispose();

            // The returned texture has the size of the last halved copy, not of original, e.g.
            // 256x256 at sigma 4 comes back 128x128; the caller must Dispose it.
            return info2;
        }

        /// <summary>
        /// Draws tex into a new float texture of the given size through the blit shader; since size
        /// is the target size, gl_FragCoord / size spans 0 to 1 across the target and each fragment
        /// samples tex at the matching spot, with the sampler's filtering doing the averaging.
        /// </summary>
        private static FramebufferInfo ResampleBilinear(ITexture tex, Size2 size)
        {
            _blitProgram.SetShaderVar1("tex", 0);
            _blitProgram.SetShaderVar2("size", ref size);
            IFramebuffer framebuffer = FramebufferPool.Lock();
            ITexture texture = Texture.Create(new TextureArguments
            {
                Size = size,
                GenerateMipmaps = false,
                InternalFormat = TextureFormat.RgbaFloat,
                DataType = IntristicType.Float
            });
            framebuffer.AttachTexture(texture, FramebufferAttachment.ColorAttachment0);
            // Binds the pooled framebuffer for size before the clear and the quad, so both land in
            // the new texture rather than in the previous target.
            framebuffer.Use(size);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            tex.Bind(TextureUnit.Texture0);
            _blitProgram.Use();
            new Quad().Draw();
            _blitProgram.Disuse();
            tex.Unbind(TextureUnit.Texture0);
            framebuffer.Disuse();

            return new FramebufferInfo{ColorTexture = texture, Framebuffer = framebuffer};
        }

        /// <summary>
        /// Allocates a float texture the same size as tex in a pooled framebuffer and blurs along X
        /// into it; direction (1, 0) zeroes the Y part of every offset.
        /// </summary>
        private static FramebufferInfo BlurHorizontal(ITexture tex, float sigma)
        {
            IFramebuffer framebuffer = FramebufferPool.Lock();
            ITexture texture = Texture.Create(new TextureArguments
            {
                Size = tex.Size,
                GenerateMipmaps = false,
                InternalFormat = TextureFormat.RgbaFloat,
                DataType = IntristicType.Float
            });
            framebuffer.AttachTexture(texture, FramebufferAttachment.ColorAttachment0);
            framebuffer.Use(tex.Size);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            GaussianBlurSeparable(tex, new Vector2(1, 0), sigma);
            framebuffer.Disuse();

            return new FramebufferInfo {ColorTexture = texture, Framebuffer = framebuffer};
        }

        /// <summary>
        /// Same as the horizontal pass but with direction (0, 1), so only Y offsets remain.
        /// </summary>
        private static FramebufferInfo BlurVertical(ITexture tex, float sigma)
        {
            IFramebuffer framebuffer = FramebufferPool.Lock();
            ITexture texture = Texture.Create(new TextureArguments
            {
                Size = tex.Size,
                GenerateMipmaps = false,
                InternalFormat = TextureFormat.RgbaFloat,
                DataType = IntristicType.Float
            });
            framebuffer.AttachTexture(texture, FramebufferAttachment.ColorAttachment0);
            framebuffer.Use(tex.Size);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            GaussianBlurSeparable(tex, new Vector2(0, 1), sigma);
            framebuffer.Disuse();

            return new FramebufferInfo {ColorTexture = texture, Framebuffer = framebuffer};
        }

        /// <summary>
        /// Uses paired taps: each of the 8 fetches per side stands for two neighbouring texels at
        /// once, so the kernel spans texels -16 to 16 with 17 fetches per fragment; weights and
        /// offsets go up as uniform arrays sized for the shader's 8 samples.
        /// </summary>
        private static void GaussianBlurSeparable(ITexture tex, Vector2 dir, float sigma)
        {
            _blurProgram.SetShaderVar1("tex", 0);
            var size = tex.Size;
            _blurProgram.SetShaderVar2("size", ref size);

            float sigma2 = sigma*sigma;

            // G0 is the Gaussian peak; it cancels out in the normalization below.
            float G0 = 1.0f/(float) Math.Sqrt(2*Math.PI*sigma2);

            var weights = new float[_samples + 1];
            var offset = new Vector2[_samples];

            // Index 0 is the centre tap and counts once; every pair counts twice because the
            // shader samples it at +offset and -offset.
            float totalWeight = weights[0] = G0;
            for (int i = 0; i < _samples; i++)
            {
                // Pair i covers texels 2i + 1 and 2i + 2, e.g. i = 0 gives 1 and 2, i = 7 gives 15
                // and 16.
                int x1 = i*2 + 1;
                int x2 = i*2 + 2;

                float g1 = G0*(float) Math.Exp(-x1*x1/(2*sigma2));
                float g2 = G0*(float) Math.Exp(-x2*x2/(2*sigma2));

                float totalG = g1 + g2;
                // The fetch sits at the weight-centred point between the two texels so one
                // bilinear read returns their weighted blend. At sigma 1, g1 is proportional to
                // 0.607 and g2 to 0.135, so the offset is (0.607 + 0.270) / 0.742, about 1.18
                // texels.
                float weightedOffset = (x1*g1 + x2*g2)/totalG;

                weights[i + 1] = totalG;
                // Texel offset turned into UV by dividing by the texture size, then masked by dir;
                // 1.18 texels on a 256-wide texture is about 0.0046.
                offset[i] = dir*new Vector2(weightedOffset/tex.Size.Width, weightedOffset/tex.Size.Height);

                totalWeight += 2*totalG;
            }

            // Dividing by totalWeight makes the 17 weights, with pairs counted twice, sum to 1, so
            // the truncated kernel neither brightens nor darkens the image.
            for (int i = 0; i < _samples + 1; i++)
            {
                weights[i] /= totalWeight;
                _blurProgram.SetShaderVar1("weights[" + i + "]", weights[i]);
            }

            for (int i = 0; i < _samples; i++)
            {
                _blurProgram.SetShaderVar2("offsets[" + i + "]", ref offset[i]);
            }

            // The caller has already bound the target framebuffer; this draws the quad with tex on
            // unit 0, matching the tex uniform set to 0.
            _blurProgram.Use();
            tex.Bind(TextureUnit.Texture0);
            new Quad().Draw();
            tex.Unbind(TextureUnit.Texture0);
            _blurProgram.Disuse();
        }

        public void Render(Scene scene, DrawArgs drawArgs)
        {
            // The blur is recomputed every frame; its result may be smaller than the client area,
            // and the UV taken from size in the blend shader stretches it across the whole target.
            FramebufferInfo info = Blur(_shouldBeBlured, _sigma);

            _blendProgram.Use();
            _blendProgram.SetShaderVar1("tex0", 0);
            _blendProgram.SetShaderVar1("tex1", 1);
            // The blend shader divides gl_FragCoord by the client size, so both inputs are read at
            // the same 0 to 1 coordinate whatever their own resolutions; tex0 on unit 0 is the
            // blur and tex1 on unit 1 the original.
            _blendProgram.SetShaderVar2("size", ref drawArgs.ClientSize);

            if (_renderToTexture)
            {
                // Resizing before binding keeps ColorTexture matching the client area when the
                // window changes size.
                ColorTexture.Resize(drawArgs.ClientSize);
                RTTFramebuffer.Use(drawArgs.ClientSize);
                GL.Clear(ClearBufferMask.ColorBufferBit);
                info.ColorTexture.Bind(TextureUnit.Texture0);
                _original.Bind(TextureUnit.Texture1);
                new Quad().Draw();
                RTTFramebuffer.Disuse();
                info.ColorTexture.Unbind(TextureUnit.Texture0);
                _original.Unbind(TextureUnit.Texture1);
            }
            else
            {
                // Here the draw goes to whatever target the caller has bound, with its color and
                // depth cleared first.
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                info.ColorTexture.Bind(TextureUnit.Texture0);
                _original.Bind(TextureUnit.Texture1);
                new Quad().Draw();
                _original.Unbind(TextureUnit.Texture1);
                info.ColorTexture.Unbind(TextureUnit.Texture0);
            }

            // Returns the blur's pooled framebuffer and frees its texture; this has to follow the
            // draw, which read from that texture.
            info.Dispose();
        }
    }
}
