/*
 * Base of the scene tree. It keeps children, sets their Parent when they are added or removed, and
 * passes update and draw to each child in insertion order. The rooted and unrooted hooks and
 * Dispose do nothing here.
 */
using System;
using System.Collections.Generic;

namespace Archimedes.Scenes
{
    public abstract class Node : INode, IDisposable
    {
        private readonly List<INode> _children = new List<INode>();

        public INode Parent { get; set; }

        public IEnumerable<INode> Children
        {
            get { return _children; }
        }

        public string Name { get; protected set; }

        public virtual void AddChild(INode child)
        {
            child.Parent = this;
            _children.Add(child);
            // Parent is set before OnRooted, so the hook sees its new parent; RemoveChild calls
            // OnUnrooted while the parent is still set.
            child.OnRooted();
        }
        public virtual void RemoveChild(INode child)
        {
            child.OnUnrooted();
            child.Parent = null;
            _children.Remove(child);
        }

        public virtual void OnUpdate(double dt)
        {
            foreach (var child in _children)
                child.OnUpdate(dt);
        }

        public virtual void OnDraw(DrawArgs drawArgs)
        {
            foreach (var child in _children)
                child.OnDraw(new DrawArgs(drawArgs));
        }

        public virtual void OnRooted()
        {
        }

        public virtual void OnUnrooted()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
