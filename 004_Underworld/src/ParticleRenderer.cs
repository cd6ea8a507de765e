/*
 * Simulates and draws particles on the GPU with transform feedback, ping-ponging between two
 * vertex buffers that are each tied to their own feedback object. The particle list is uploaded
 * once into both buffers. On each draw, the update program reads one buffer and captures its
 * output into the other with rasterization off; the render program then draws the captured buffer
 * and the two indices swap. Optional callbacks run just before and after the render step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Archimedes.Materials;
using Archimedes.Scenes;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Underworld
{
    public class ParticleRenderer : Entity
    {
        /// <summary>
        /// 18 floats, or 72 bytes, per particle, packed in the order listed. The upload offsets and
        /// the attribute pointers below both depend on this layout.
        /// </summary>
        const int PerParticleSize = 
            sizeof(float) * 3 +   // Position
            sizeof(float) * 3 +   // Velocity
            sizeof(float) * 3 +   // Acceleration
            sizeof(float) +       // Mass
            sizeof(float) * 4 +   // Color
            sizeof(float) * 4;    // ExtraData
        
        public IEnumerable<Particle> Particles
        {
            get { return _particles; }
        }
        readonly List<Particle> _particles = new List<Particle>();
        
        /// <summary>
        /// The initial state reads buffer 0 and captures into feedback object 1; the two indices
        /// trade places after every draw.
        /// </summary>
        int _currentTFB = 1;
        int _currentVB;

        readonly int[] _particleBuffers = new int[2];
        readonly int[] _transformFeedbacks = new int[2];

        readonly IShaderProgram _updateProgram;
        readonly IShaderProgram _renderProgram;

        readonly System.Action _beforeRender;
        readonly System.Action _afterRender;

        /// <summary>
        /// True until the first update, when no feedback object has recorded a vertex count yet.
        /// </summary>
        bool _isFirst = true;

        public ParticleRenderer(IEnumerable<Particle> particles, IShaderProgram updateProgram, IShaderProgram renderProgram, System.Action beforeRender = null, System.Action afterRender = null)
            : base(string.Empty)
        {
            _particles = particles.ToList();
            _updateProgram = updateProgram;
            _renderProgram = renderProgram;
            _beforeRender = beforeRender;
            _afterRender = afterRender;
            Initialize();
        }

        void Initialize()
        {
            GL.GenBuffers(2, _particleBuffers);
            GL.GenTransformFeedbacks(2, _transformFeedbacks);

            for (var i = 0; i < 2; i++)
            {
                // The feedback object is bound first because the BindBufferBase at the end of the
                // loop stores buffer i in that object's binding point 0.
                GL.BindTransformFeedback(TransformFeedbackTarget.TransformFeedback, _transformFeedbacks[i]);
                GL.BindBuffer(BufferTarget.ArrayBuffer, _particleBuffers[i]);
                // Allocates the whole buffer, then the inner loop writes each field at its offset;
                // both buffers get identical starting data.
                GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr) (_particles.Count * PerParticleSize),           IntPtr.Zero, BufferUsageHint.StaticDraw);

                for (var j = 0; j < _particles.Count; j++)
                {
                    var particle = _particles[j];
                    var offset = j * PerParticleSize;
                    
                    GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr) (offset),                      (IntPtr) (sizeof (float) * 3), particle.Position.ToArray());
                    GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr) (offset + sizeof(float) * 3),  (IntPtr) (sizeof (float) * 3), particle.Velocity.ToArray());
                    GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr) (offset + sizeof(float) * 6),  (IntPtr) (sizeof (float) * 3), particle.Acceleration.ToArray());
                    GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr) (offset + sizeof(float) * 9),  (IntPtr) (sizeof (float)),     new[] {particle.Mass});
                    GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr) (offset + sizeof(float) * 10), (IntPtr) (sizeof (float) * 4), particle.Color.ToArray());
                    GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr) (offset + sizeof(float) * 14), (IntPtr) (sizeof (float) * 4), particle.ExtraData.ToArray());
                }

                GL.BindBufferBase(BufferRangeTarget.TransformFeedbackBuffer, 0, _particleBuffers[i]);
            }
        }

        public delegate void glTransformFeedbackVaryings(int program, int count, IntPtr[] varyings, TransformFeedbackMode bufferMode);

        private static glTransformFeedbackVaryings _transformFeedbackVaryings;

        public static glTransformFeedbackVaryings TransformFeedbackVaryings
        {
            get
            {
                if (_transformFeedbackVaryings == null)
                {
                    // Loaded lazily from the current GL context and cached in a static field, so
                    // the first access needs a current context.
                    _transformFeedbackVaryings = (glTransformFeedbackVaryings) Marshal.GetDelegateForFunctionPointer((GraphicsContext.CurrentContext as IGraphicsContextInternal).GetAddress("glTransformFeedbackVaryings"), typeof (glTransformFeedbackVaryings));
                }

                return _transformFeedbackVaryings;
            }
        }

        public override void OnDraw(DrawArgs drawArgs)
        {
            // Copies drawArgs' common shader values into both programs on every draw, before
            // either program is used.
            base.OnDraw(drawArgs);
            drawArgs.CommonShaderVars.CloneTo(_updateProgram);
            drawArgs.CommonShaderVars.CloneTo(_renderProgram);

            UpdateParticles();
            DrawParticles();
        }

        void UpdateParticles()
        {
            _updateProgram.Use();
            _updateProgram.SetShaderVar1("numParticles", _particles.Count);
            
            // Rasterizer discard keeps the update pass from drawing anything; only the captured
            // vertices matter. The update program's captured outputs must follow the same 72-byte
            // layout for the next frame's reads to line up.
            GL.Enable(EnableCap.RasterizerDiscard);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _particleBuffers[_currentVB]);
            GL.BindTransformFeedback(TransformFeedbackTarget.TransformFeedback, _transformFeedbacks[_currentTFB]);

            GL.EnableVertexAttribArray(0);
            GL.EnableVertexAttribArray(1);
            GL.EnableVertexAttribArray(2);
            GL.EnableVertexAttribArray(3);
            GL.EnableVertexAttribArray(4);
            GL.EnableVertexAttribArray(5);

            // Six attributes at offsets 0, 12, 24, 36, 40 and 56 bytes match Position, Velocity,
            // Acceleration, Mass, Color and ExtraData.
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, PerParticleSize, 0);
            GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, PerParticleSize, sizeof(float) * 3);
            GL.VertexAttribPointer(2, 3, VertexAttribPointerType.Float, false, PerParticleSize, sizeof(float) * 6);
            GL.VertexAttribPointer(3, 1, VertexAttribPointerType.Float, false, PerParticleSize, sizeof(float) * 9);
            GL.VertexAttribPointer(4, 4, VertexAttribPointerType.Float, false, PerParticleSize, sizeof(float) * 10);
            GL.VertexAttribPointer(5, 4, VertexAttribPointerType.Float, false, PerParticleSize, sizeof(float) * 14);

            GL.BeginTransformFeedback(TransformFeedbackPrimitiveType.Points);

            if (_isFirst)
            {
                // The first frame draws the uploaded count directly; afterwards the count comes
                // from the feedback object that last wrote the source buffer.
                GL.DrawArrays(PrimitiveType.Points, 0, _particles.Count);
                _isFirst = false;
            }
            else
            {
                GL.DrawTransformFeedback(PrimitiveType.Points, _transformFeedbacks[_currentVB]);
            }

            GL.EndTransformFeedback();

            GL.DisableVertexAttribArray(0);
            GL.DisableVertexAttribArray(1);
            GL.DisableVertexAttribArray(2);
            GL.DisableVertexAttribArray(3);
            GL.DisableVertexAttribArray(4);
            GL.DisableVertexAttribArray(5);

            GL.Disable(EnableCap.RasterizerDiscard);
        }

        void DrawParticles()
        {
            // Lets the render program set point sizes itself; it is left enabled after the draw.
            GL.Enable(EnableCap.ProgramPointSize);

            if (_beforeRender != null)
            {
                _beforeRender();
            }

            _renderProgram.Use();

            // Draws the buffer just captured, feeding only the position attribute, with the vertex
            // count recorded by its feedback object.
            GL.BindBuffer(BufferTarget.ArrayBuffer, _particleBuffers[_currentTFB]);
            GL.EnableVertexAttribArray(0);
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, PerParticleSize, 0);
            GL.DrawTransformFeedback(PrimitiveType.Points, _transformFeedbacks[_currentTFB]);
            GL.DisableVertexAttribArray(0);

            // Swaps so the next update reads what was just written: frame one reads 0 and writes
            // 1, and frame two reads 1 and writes 0.
            var temp = _currentTFB;
            _currentTFB = _currentVB;
            _currentVB = temp;

            if (_afterRender != null)
            {
                _afterRender();
            }
        }
    }
}
