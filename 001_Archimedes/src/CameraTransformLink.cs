/*
 * Pairs a camera with a CameraTransformNode whose transform Scene.OnDraw copies into the scene
 * camera each frame.
 */
using Archimedes.Scenes;

public class CameraTransformLink
{
    public Camera Camera { get; private set; }
    public CameraTransformNode Transform { get; private set; }
    public CameraTransformLink(Camera camera, CameraTransformNode transform)
    {
        Transform = transform;
        Camera = camera;
    }
}
