/*
 * Checks the links that ArrayRepeater builds: they are named after the repeater with an index,
 * link 0 sits at the repeater's own position and each later link applies the base entity's
 * transform once more. A change to the base entity shows in the links at once, and a repeater of
 * repeaters places a copy of the inner repeater at each of its links.
 */
using Archimedes.Mesh;
using Archimedes.Scenes;
using OpenTK;
using Underworld.Tests.Engine;
using Xunit;

namespace Underworld.Tests.Demo
{
    public class ArrayEntityTest
    {
        [Fact]
        public void EachLinkAppliesTheBaseTransformOnceMore()
        {
            var step = new Entity("Step");
            step.Transform.Position = new Vector3(2, 0, 0);
            var chain = new ArrayRepeater("Chain", step, new[] { new MeshRenderer("a", null, null), new MeshRenderer("b", null, null), new MeshRenderer("c", null, null) });
            chain.Transform.Position = new Vector3(0, 5, 0);

            // Links are found by the repeater's name plus an index from 0, so Chain_2 is the third
            // of the three.
            var first = chain.FindEntityByName("Chain_0");
            var third = chain.FindEntityByName("Chain_2");
            Assert.IsType<ArrayEntity>(first);
            Assert.Equal(new Vector3(0, 5, 0), SceneTest.Origin(first.GetAbsoluteTransform()));
            // The third link is the repeater's (0, 5, 0) plus two steps of (2, 0, 0), which is (4,
            // 5, 0).
            Assert.Equal(new Vector3(4, 5, 0), SceneTest.Origin(third.GetAbsoluteTransform()));

            // Links follow the base entity at once.
            step.Transform.Position = new Vector3(0, 0, 1);
            // With the step now (0, 0, 1), two steps from (0, 5, 0) give (0, 5, 2).
            Assert.Equal(new Vector3(0, 5, 2), SceneTest.Origin(third.GetAbsoluteTransform()));
        }

        [Fact]
        public void ARepeaterOfRepeatersMovesTheSharedRepeaterToEachLink()
        {
            var step = new Entity("Step");
            step.Transform.Position = new Vector3(1, 0, 0);
            var inner = new ArrayRepeater("Inner", step, new[] { new MeshRenderer("a", null, null) });
            var outerStep = new Entity("OuterStep");
            outerStep.Transform.Position = new Vector3(0, 3, 0);
            // The outer repeater is given a count of 3 rather than a list of renderers, and
            // repeats the inner repeater that many times.
            var outer = new ArrayRepeater("Outer", outerStep, inner, 3);

            var last = outer.FindEntityByName("Outer_2");
            Assert.IsType<ArrayRepeaterEntity>(last);
            // Outer_2 takes two outer steps of (0, 3, 0) from the outer repeater at the origin,
            // giving (0, 6, 0); Outer_0 stays at the origin.
            Assert.Equal(new Vector3(0, 6, 0), SceneTest.Origin(last.GetAbsoluteTransform()));
            Assert.Equal(new Vector3(0, 0, 0), SceneTest.Origin(outer.FindEntityByName("Outer_0").GetAbsoluteTransform()));
        }
    }
}
