/*
 * Serializable genre record pairing a numeric ID with a display name.
 */
using UnityEngine;

namespace BRITENEX.DataModel
{
    [System.Serializable]
    public class Genre
    {
        public long ID { get; set; }
        public string Name { get; set; }

    }
}
