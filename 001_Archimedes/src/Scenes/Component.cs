namespace Archimedes.Scenes
{
    /// <summary>
    /// All the hooks are empty and not virtual, so a derived class can only hide them with new.
    /// Calls made through the base type will still run these empty versions.
    /// </summary>
    public abstract class Component : IComponent
    {
        public void OnEnter()
        {

        }

        public void OnLeave()
        {

        }

        public void OnUpdate(double dt)
        {

        }

        public void OnDraw(DrawArgs drawArgs)
        {
            
        }

        public Entity Owner { get; set; }
    }

}
