/*
 * A scene node with components keyed by type and a cached world matrix. Update and draw run each
 * component before the children. The world matrix is the local transform times the parent's world
 * matrix. It is rebuilt only when the local transform changed, or an ancestor is dirty or has
 * rebuilt since it was last read. Version counters record what each cache was built from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;

namespace Archimedes.Scenes
{
    public class Entity : Node
    {
        private Matrix4 _cachedMatrix;
        private readonly Transform _transform = new Transform();
        /// <summary>
        /// A parent's rebuild count starts at 0 and only grows, so -1 never matches it; an entity
        /// with a parent therefore rebuilds on its first read.
        /// </summary>
        private int _parentTransformVersion = -1;
        private int _lastTransformVersion = -1;
        /// <summary>
        /// Counts rebuilds of _cachedMatrix; children compare it with their stored copy to tell
        /// that the parent changed.
        /// </summary>
        private int _cachedMatrixVersion;
        private readonly Dictionary<Type, IComponent> _components = new Dictionary<Type, IComponent>();

        public Transform Transform
        {
            get { return _transform; }
        }

        public Entity(string name = "")
        {
            Name = name;
        }

        public void AddComponent(IComponent component)
        {
            // Dictionary.Add throws if a component of the same concrete type is already present,
            // so there is one component per type.
            _components.Add(component.GetType(), component);
            component.Owner = this;
            component.OnEnter();
        }

        public void RemoveComponent(IComponent component)
        {
            _components.Remove(component.GetType());
            component.OnLeave();
            component.Owner = null;
        }

        public T GetComponent<T>() where T : class
        {
            IComponent component;
            var type = typeof(T);

            if (_components.TryGetValue(type, out component))
                return (T)component;

            // Falls back to the first component whose type implements T as an interface. A base
            // class of a stored component is not matched, so asking for one returns null.
            foreach (var kv in _components)
            {
                if (kv.Key.BaseType != null && kv.Key.GetInterfaces().Any(i => i == type))
                    return (T)kv.Value;
            }

            return default(T);
        }

        public override void OnUnrooted()
        {
            // Resets both versions so the next GetAbsoluteTransform rebuilds against whatever
            // parent the entity gets next.
            _lastTransformVersion = -1;
            _parentTransformVersion = -1;
            base.OnUnrooted();
        }

        public override void OnUpdate(double dt)
        {
            foreach (var kv in _components)
                kv.Value.OnUpdate(dt);

            base.OnUpdate(dt);
        }

        public override void OnDraw(DrawArgs drawArgs)
        {
            foreach (var kv in _components)
                kv.Value.OnDraw(drawArgs);

            base.OnDraw(drawArgs);
        }

        public Entity FindEntityByName(string name)
        {
            var children = Children.OfType<Entity>().ToArray();
            // Checks all direct children first, then recurses into each child in order; the entity
            // itself is never matched.
            var match = children.FirstOrDefault(e => e.Name == name);
            if (match != null)
                return match;

            foreach (var child in children)
            {
                var found = child.FindEntityByName(name);
                if (found != null)
                    return found;
            }

            return null;
        }

        public IEnumerable<Entity> FindEntityThatContainsName(string name)
        {
            var children = Children.OfType<Entity>().ToArray();

            // Contains is case-sensitive, and results are yielded lazily, so the tree is walked
            // only as the sequence is enumerated.
            foreach (var entity in children.Where(e => e.Name.Contains(name)))
                yield return entity;

            foreach (var child in children)
            {
                foreach (var entity in child.FindEntityThatContainsName(name))
                    yield return entity;
            }
        }

        public virtual Matrix4 GetAbsoluteTransform()
        {
            if (IsAbsoluteTransformDirty(_lastTransformVersion))
                UpdateCachedMatrix();

            return _cachedMatrix;
        }

        public virtual bool IsAbsoluteTransformDirty(int version)
        {
            var parent = Parent as Entity;
            // Recurses up the parent chain. It is dirty if the local transform changed since
            // version, if any ancestor is dirty, or if the parent has rebuilt since this entity
            // last read it.
            return _transform.IsDirty(version) || (parent != null && (parent.IsAbsoluteTransformDirty(parent._lastTransformVersion) || parent._cachedMatrixVersion != _parentTransformVersion));
        }

        private void UpdateCachedMatrix()
        {
            var parent = Parent as Entity;
            _cachedMatrix = parent != null ? _transform.Matrix * parent.GetAbsoluteTransform() : _transform.Matrix;
            _lastTransformVersion = _transform.Version;
            _cachedMatrixVersion++;
            // The parent's rebuild count is stored, so a change anywhere above shows; with no
            // parent, 0 is stored.
            _parentTransformVersion = parent != null ? parent._cachedMatrixVersion : 0;
        }
    }
}
