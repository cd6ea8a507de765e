/*
 * Declares behaviour attached to an owning entity, with enter, leave, update-by-time-step and draw
 * hooks.
 */
namespace Archimedes.Scenes
{
	public interface IComponent
	{
		Entity Owner
		{
			get;
			set;
		}

		void OnEnter();

		void OnLeave();

		void OnUpdate(double dt);

		void OnDraw(DrawArgs drawArgs);
	}
}
