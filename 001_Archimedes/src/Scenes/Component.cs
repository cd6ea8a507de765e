namespace Archimedes.Scenes
{
    /// <summary>
    /// All the hooks are empty and virtual, so a derived class overrides those it needs and
    /// the entity's calls through IComponent reach them.
    /// </summary>
    public abstract class Component : IComponent
    {
        public virtual void OnEnter()
        {

        }

        public virtual void OnLeave()
        {

        }

        public virtual void OnUpdate(double dt)
        {

        }

        public virtual void OnDraw(DrawArgs drawArgs)
        {
            
        }

        public Entity Owner { get; set; }
    }

}
