/*
 * Declares a disposable, named scene-graph node with a settable parent and enumerable children,
 * changed through AddChild and RemoveChild. It takes the same update and draw calls as components,
 * plus OnRooted and OnUnrooted hooks.
 */
using System;
using System.Collections.Generic;

namespace Archimedes.Scenes
{
	public interface INode : IDisposable
	{
		INode Parent
		{
			get;
			set;
		}

		IEnumerable<INode> Children
		{
			get;
		}

		string Name
		{
			get;
		}

		void AddChild(INode child);

		void RemoveChild(INode child);

		void OnUpdate(double dt);

		void OnDraw(DrawArgs drawArgs);

		void OnRooted();

		void OnUnrooted();
	}
}
