/*
 * Tests resource helpers. TextureLoader loads a picture from a path with caching and from a stream
 * without it. NodeAnimator interpolates key frames on a named node anywhere under the scene,
 * loops, and refuses an absent node. The test also covers Logger output, FilePath parts, and the
 * IntristicType lookups and sizes. The texture test writes a real PNG with System.Drawing and
 * reads the uploaded texels back through GpuObjectsTest.Read.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Archimedes;
using Archimedes.Animation;
using Archimedes.Resources;
using Archimedes.Scenes;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;
using Color = System.Drawing.Color;
using PixelFormat = OpenTK.Graphics.OpenGL.PixelFormat;

namespace Underworld.Tests.Engine
{
    public class ResourcesTest
    {
        [Fact]
        public void TextureLoaderLoadsAPictureInItsColoursAndCachesItByPath()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(2, 1))
            {
                bitmap.SetPixel(0, 0, Color.FromArgb(255, 200, 100, 50));
                bitmap.SetPixel(1, 0, Color.FromArgb(255, 10, 20, 30));
                // Two opaque pixels with distinct channel values make any channel swap or
                // pixel-order change show up in the readback.
                bitmap.Save(path, ImageFormat.Png);
            }

            var loaded = Gl.Run(() =>
            {
                var texture = TextureLoader.Load(new FilePath(path));
                var again = TextureLoader.Load(new FilePath(path));
                using (var stream = File.OpenRead(path))
                    return new object[] { texture, again, TextureLoader.Load(stream), GpuObjectsTest.Read<byte>(texture, PixelFormat.Rgba, PixelType.UnsignedByte, 8) };
            });

            // Loading the same path twice returns the cached instance; loading from a stream
            // creates a new one.
            Assert.Same(loaded[0], loaded[1]);
            Assert.NotSame(loaded[0], loaded[2]);
            // The texels read back in RGBA order, left pixel first, with alpha 255.
            Assert.Equal(new byte[] { 200, 100, 50, 255, 10, 20, 30, 255 }, loaded[3]);
            using (var bitmap = TextureLoader.LoadBitmap(new FilePath(path)))
                Assert.Equal(Color.FromArgb(255, 10, 20, 30), bitmap.GetPixel(1, 0));
        }

        [Fact]
        public void NodeAnimatorInterpolatesBetweenKeysLoopsAndRefusesAMissingNode()
        {
            var scene = new Scene("S");
            var node = new Entity("Node");
            scene.AddChild(new Entity("Parent"));
            ((Entity)scene.Children.First()).AddChild(node);
            var animator = new NodeAnimator("Node",
                new[] { new QuaternionKey { Time = 0, Value = Quaternion.Identity }, new QuaternionKey { Time = 10, Value = Quaternion.FromAxisAngle(Vector3.UnitY, MathHelper.PiOver2) } },
                new[] { new PositionKey { Time = 0, Value = Vector3.Zero }, new PositionKey { Time = 10, Value = new Vector3(10, 0, 0) } },
                new[] { new ScaleKey { Time = 0, Value = Vector3.One }, new ScaleKey { Time = 10, Value = new Vector3(3) } },
                10, 2);
            scene.AddNodeAnimator(animator);

            // At tick 5 of keys at 0 and 10, position is halfway to 10, scale is halfway from 1 to
            // 3, and rotation is half of 90°.
            scene.Animate(5);
            Assert.Equal(new Vector3(5, 0, 0), node.Transform.Position);
            Assert.Equal(new Vector3(2), node.Transform.Scale);
            // For a rotation about one axis, 2·acos(w) recovers the angle, here π/4.
            Assert.Equal(MathHelper.PiOver4, 2 * Math.Acos(node.Transform.Rotation.W), 4);

            // Animate moves the time by dt in seconds times the ticks per second.
            animator.AnimateWithCurrentTime(scene, 2);
            animator.Animate(scene, 1);
            // Starting from tick 2, one second at the 2 ticks per second given to the constructor
            // moves the time to 4.
            Assert.Equal(4, animator.CurrentTime);
            animator.Animate(scene, 0);
            // A dt of 0 adds no time but still applies the keys at tick 4.
            Assert.Equal(new Vector3(4, 0, 0), node.Transform.Position);

            // Past the duration a looping animator starts again from tick 0.
            animator.AnimateWithCurrentTime(scene, 12);
            Assert.Equal(Vector3.Zero, node.Transform.Position);

            var missing = new NodeAnimator("Missing", new QuaternionKey[0], new PositionKey[0], new ScaleKey[0], 10, 1);
            // Animating a node name that does not exist in the scene throws instead of doing
            // nothing.
            Assert.Throws<InvalidOperationException>(() => missing.AnimateWithCurrentTime(scene, 1));
        }

        [Fact]
        public void LoggerFilePathAndIntristicTypeHelpers()
        {
            var log = new MemoryStream();
            Logger.SetLogOut(log);
            Logger.WriteLine("hello");
            Logger.SetLogOut(null);
            // WriteLine appends Environment.NewLine, and the captured bytes decode as UTF-8.
            Assert.Equal("hello" + Environment.NewLine, System.Text.Encoding.UTF8.GetString(log.ToArray()));

            var path = new FilePath(Path.Combine("models", "ship.dae"));
            // The directory part keeps its trailing separator, and an empty path gives an empty
            // directory.
            Assert.Equal("models" + Path.DirectorySeparatorChar, path.RelativePathDirectory);
            Assert.Equal("", new FilePath("").RelativePathDirectory);
            Assert.Equal("ship", path.NameWithoutExtension);

            Assert.Equal(IntristicType.Float, IntristicTypeHelper.FindIntristicType(typeof(float)));
            // A signed sbyte maps to Byte, as opposed to the UByte used for unsigned bytes above.
            Assert.Equal(IntristicType.Byte, IntristicTypeHelper.FindIntristicType(typeof(sbyte)));
            Assert.Equal(IntristicType.UInt, IntristicTypeHelper.FindIntristicType(typeof(uint)));
            // long has no matching IntristicType, so the lookup throws.
            Assert.Throws<InvalidOperationException>(() => IntristicTypeHelper.FindIntristicType(typeof(long)));
            // Sizes are in bytes: 1, 2, 4, 4 and 8.
            Assert.Equal(new[] { 1, 2, 4, 4, 8 }, new[] { IntristicType.UByte, IntristicType.Short, IntristicType.Int, IntristicType.Float, IntristicType.Double }.Select(t => t.Size()));
            // A value outside the enum throws InvalidEnumArgumentException rather than returning a
            // size.
            Assert.Throws<InvalidEnumArgumentException>(() => ((IntristicType)42).Size());
        }
    }
}
