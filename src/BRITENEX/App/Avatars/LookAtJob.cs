using UnityEngine;
using UnityEngine.Experimental.Animations;

namespace BRITENEX.App.Avatars
{
    /// <summary>
    /// Animation job that turns the head toward the target, its yaw relative to the body kept
    /// between MinAngle and MaxAngle degrees; Axis is the head's aiming axis.
    /// </summary>
    public struct LookAtJob : IAnimationJob
    {
        public TransformStreamHandle Head;
        public TransformStreamHandle Body;
        public TransformSceneHandle Target;
        public Vector3 Axis;
        public float MinAngle;
        public float MaxAngle;

        public void ProcessRootMotion(AnimationStream stream)
        {
        }

        public void ProcessAnimation(AnimationStream stream)
        {
            Quaternion bodyRotation = Body.GetRotation(stream);
            Vector3 toTarget = Quaternion.Inverse(bodyRotation) * (Target.GetPosition(stream) - Head.GetPosition(stream));
            float yaw = Mathf.Clamp(Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg, MinAngle, MaxAngle);
            Head.SetRotation(stream, bodyRotation * Quaternion.AngleAxis(yaw, Vector3.up) * Quaternion.FromToRotation(Axis, Vector3.forward));
        }
    }
}
