/*
 * Declares one rendering step that draws a given scene with the supplied draw arguments.
 */
using Archimedes.Scenes;

namespace Archimedes.Rendering
{
	public interface IPass
	{
		void Render(Scene scene, DrawArgs drawArgs);
	}
}
