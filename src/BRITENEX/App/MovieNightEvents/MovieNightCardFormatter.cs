/*
 * Holds a single public Button reference on a scene component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.MovieNightEvents {
    public class MovieNightCardFormatter : MonoBehaviour {
        public Button Button;
    }
}
