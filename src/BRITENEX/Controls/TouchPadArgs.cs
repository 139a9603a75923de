/*
 * Event payload for a touch-pad gesture. The constructor fixes gesture type and position, the
 * latter read-only afterwards; velocity, direction and axis value start at zero or None and stay
 * publicly writable.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BRITENEX.Controls
{
    public class TouchPadArgs : EventArgs
    {
        public TouchPadGestureType gestureType;
        public UnityEngine.EventSystems.MoveDirection direction;
        public Vector3 velocity;
        public float axisValue;
        public Vector3 currentPosition { get; private set; }

        public TouchPadArgs(TouchPadGestureType gestureType, Vector3 currentPos)
        {
            this.gestureType = gestureType;
            this.currentPosition = currentPos;
            this.velocity = Vector3.zero;
            this.direction = MoveDirection.None;
            this.axisValue = 0.0f;
        }
    }
}
