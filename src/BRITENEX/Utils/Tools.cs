/*
 * Helpers that find a component by tag or name, format a TimeSpan as hours:minutes:seconds, and
 * fade a CanvasGroup's alpha as a coroutine.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BRITENEX.Utils
{
    public static class Tools
    {
        /// <summary>
        /// The component T on the object tagged or named tagOrName, else the first live T.
        /// </summary>
        public static T FindInstanceOf<T>(string tagOrName) where T : Component
        {
            GameObject go = null;
            // FindWithTag throws UnityException when the string is not a defined tag; catching it
            // lets the lookup fall back to the name.
            try
            {
                go = GameObject.FindWithTag(tagOrName);
            }
            catch (UnityException)
            {
            }

            if (go == null)
                go = GameObject.Find(tagOrName);

            T found = go != null ? go.GetComponent<T>() : null;
            return found != null ? found : UnityEngine.Object.FindObjectOfType<T>();
        }

        public static string TimeSpanToString(TimeSpan time)
        {
            // TotalHours is not wrapped at 24, so 26 h 5 m 3 s gives "26:05:03".
            return string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Moves the group's alpha to targetAlpha over FADE_DURATION seconds.
        /// </summary>
        public static IEnumerator FadeCanvasGroup(float targetAlpha, CanvasGroup group)
        {
            const float FADE_DURATION = 0.25f;
            float startAlpha = group.alpha;
            for (float t = 0f; t < FADE_DURATION; t += Time.deltaTime)
            {
                group.alpha = Mathf.Lerp(startAlpha, targetAlpha, t / FADE_DURATION);
                yield return null;
            }

            // The loop ends before t reaches the duration, so this sets the exact target.
            group.alpha = targetAlpha;
        }
    }
}
