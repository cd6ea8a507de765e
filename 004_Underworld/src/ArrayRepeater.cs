/*
 * Builds a chain of entities under itself, each link a child of the one before, with one link per
 * mesh or a set number of links that each draw a nested repeater. Every link after the first
 * carries the base entity and places that entity's transform in front of its own.
 */
using Archimedes;
using Archimedes.Materials;
using Archimedes.Mesh;
using Archimedes.Primitives;
using Archimedes.Scenes;
using OpenTK;
using OpenTK.Graphics.OpenGL;
namespace Underworld
{
    public sealed class ArrayRepeater : Entity
    {
        private readonly Entity _baseEntity;
        private readonly int _numEntities;

        public ArrayRepeater(string name, Entity baseEntity, MeshRenderer[] meshes) : base(name)
        {
            _baseEntity = baseEntity;
            _numEntities = meshes.Length;
            // Starts at index 0 with no count check, so meshes must hold at least one element.
            // Three meshes give the chain this, then Name_0, then Name_1, then Name_2.
            RecursiveAddEntities(this, meshes, 0);
        }

        public ArrayRepeater(string name, Entity baseEntity, ArrayRepeater repeater, int numEntities) : base(name)
        {
            _baseEntity = baseEntity;
            _numEntities = numEntities;
            // At least one link is added even when numEntities is zero or less.
            RecursiveAddEntitiesArray(this, repeater, 0);
        }

        public void RecursiveAddEntities(Entity lastOne, MeshRenderer[] meshes, int curNum)
        {
            var link = new ArrayEntity(Name + "_" + curNum, curNum == 0 ? null : _baseEntity);
            link.AddComponent(meshes[curNum]);
            lastOne.AddChild(link);
            curNum++;
            if (curNum < _numEntities)
            {
                RecursiveAddEntities(link, meshes, curNum);
            }
        }

        public void RecursiveAddEntitiesArray(Entity lastOne, ArrayRepeater repeater, int curNum)
        {
            var link = new ArrayRepeaterEntity(Name + "_" + curNum, curNum == 0 ? null : _baseEntity, repeater);
            lastOne.AddChild(link);
            curNum++;
            if (curNum < _numEntities)
            {
                RecursiveAddEntitiesArray(link, repeater, curNum);
            }
        }
    }
}
