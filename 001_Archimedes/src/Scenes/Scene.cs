/*
 * Scene root that keeps lookups beside the node tree. Direct light children go into a name-keyed
 * dictionary as AddChild and RemoveChild pass through. Node animators are grouped by their name.
 * OnDraw refreshes the camera from the CameraTransformLink, rebuilds the perspective when the
 * aspect ratio changes, and publishes cameraPos and vpMat to the common shader variables before
 * base drawing. Animate runs every registered animator at a given time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Archimedes.Animation;
using Archimedes.Lightning;
using Archimedes.Math;

namespace Archimedes.Scenes
{
    public class Scene : Entity
    {
        /// <summary>
        /// Live view over the dictionary values, not a snapshot.
        /// </summary>
        public IEnumerable<BaseLight> Lights { get { return _lights.Values; } }

        public IEnumerable<List<NodeAnimator>> NodeAnimators { get { return _nodeAnimators.Values; } }

        /// <summary>
        /// Keyed by node name; only lights added directly to this scene through AddChild appear
        /// here.
        /// </summary>
        private readonly Dictionary<string, BaseLight> _lights = new Dictionary<string, BaseLight>();
        /// <summary>
        /// Several animators may share one name; each name maps to a list in insertion order.
        /// </summary>
        private readonly Dictionary<string, List<NodeAnimator>> _nodeAnimators = new Dictionary<string, List<NodeAnimator>>();
        #region camera

        public Camera Camera { get; set; }
        private float _currentScreenRatio;
        #endregion

        public CameraTransformLink CameraTransformLink { get; set; }


        public Scene(string name)
            : base(name)
        {

        }

        public void AddNodeAnimator(NodeAnimator nodeAnimator)
        {
            List<NodeAnimator> nodeAnimators;
            if (_nodeAnimators.TryGetValue(nodeAnimator.Name, out nodeAnimators))
            {
                nodeAnimators.Add(nodeAnimator);
                return;
            }
            _nodeAnimators.Add(nodeAnimator.Name, new List<NodeAnimator> { nodeAnimator });
        }

        /// <summary>
        /// Matches the first light whose name the given text contains, such as a node named after
        /// the light with a suffix, so results depend on dictionary order when several match.
        /// </summary>
        public bool TryGetLight(string name, out BaseLight light)
        {
            KeyValuePair<string, BaseLight> keyValPair = _lights.FirstOrDefault(l => name.Contains(l.Key));

            light = keyValPair.Value;
            // When nothing matches, FirstOrDefault yields a default pair whose Value is null, so
            // the method returns false with light null.
            return keyValPair.Value != null;
        }

        #region overriden methods

        public override void AddChild(Archimedes.Scenes.INode child)
        {
            // Indexing happens first: a duplicate light name makes Dictionary.Add throw, and then
            // the child is not added to the tree either.
            AddToOptimizedList(child);
            base.AddChild(child);
        }

        private void AddToOptimizedList(INode child)
        {
            var light = child as BaseLight;

            if (light != null)
            {
                _lights.Add(child.Name, light);
            }

            // if neither a mesh or a light 
            // that's ok we don't want them into our optimized list
        }

        public override void RemoveChild(Archimedes.Scenes.INode child)
        {
            var light = child as BaseLight;

            if (light != null)
            {
                // Removal is by name; a name that is not present is ignored without throwing.
                _lights.Remove(child.Name);
            }

            // if neither a mesh or a light 
            // that's ok we don't want them into our optimized list

            base.RemoveChild(child);
        }

        public override void OnDraw(DrawArgs drawArgs)
        {
            // Camera must be non-null whenever the link is set, since it is dereferenced right
            // below.
            if (CameraTransformLink != null)
            {
                UpdatePerspectiveIfRatioChanged(drawArgs.ClientSize);

                // Overwrites the scene camera's transform every frame, so direct edits to
                // Camera.Transform do not survive a draw.
                Camera.Transform.Matrix = CameraTransformLink.Transform.GetTransform();

                var camPos = Camera.Transform.Position;
                drawArgs.CommonShaderVars.SetShaderVar3("cameraPos", ref camPos);

                var vpMat = Camera.ViewProjMatrix;
                drawArgs.CommonShaderVars.SetShaderVarMatrix4("vpMat", ref vpMat);
            }

            base.OnDraw(drawArgs);
        }

        private void UpdatePerspectiveIfRatioChanged(Size2 clientSize)
        {

            // For example, 1920x1080 gives 1.7778. Because _currentScreenRatio starts at 0, the
            // first draw always builds the perspective, and later changes below 0.001 are ignored.
            float ratio = (float)clientSize.Width / clientSize.Height;
            if (System.Math.Abs(ratio - _currentScreenRatio) > 0.001f)
            {
                _currentScreenRatio = ratio;
                Camera.CreatePerspective(Camera.Fov, _currentScreenRatio, Camera.NearPlane, Camera.FarPlane);
            }
        }

        #endregion

        public void Animate(double time)
        {
            // Runs animators name group by name group in dictionary order, and in insertion order
            // within each group.
            foreach (NodeAnimator nodeAnimator in _nodeAnimators.SelectMany(nodeAnimators => nodeAnimators.Value))
            {
                nodeAnimator.AnimateWithCurrentTime(this, time);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
