/*
 * Holds five seat level-of-detail thresholds, each kept between 0 and 1 by the inspector's Range
 * slider. TheaterSceneryBehaviour overwrites them at start depending on the platform.
 */
using UnityEngine;
using BRITENEX.App.SeatManagement;

namespace BRITENEX.App.SeatManagement
{
    public class SeatLODManager : MonoBehaviour
    {
        private Transform cameraTransform;
        [Range(0, 1)]
        public float lod0 = 0.8f;
        [Range(0, 1)]
        public float lod0_back = 0.96f;

        [Range(0, 1)]
        public float lod1 = 0.51f;
        [Range(0, 1)]
        public float lod1_back = 0.49f;

        [Range(0, 1)]
        public float lod2 = 0.23f;
    }
}
