// Stand-in only (no such class in Unity): the host loop that runs the behaviours, and what the
// devices report (GPS fix, compass heading, pointer position). Nothing in src/ calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class StandInHost
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static bool quitRequested;

        public static bool QuitRequested { get { return quitRequested; } }

        /// <summary>Drops every scene object and device reading, as a new start of the app does.</summary>
        public static void Reset()
        {
            foreach (var g in GameObject.all) g.destroyed = true;
            GameObject.all.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            quitRequested = false;
            Time.time = 0;
            Input.mousePosition = Vector3.zero;
            Input.compass = new Compass();
            Input.location = new LocationService();
            PlayerPrefs.Reload();
            Prime31.GoogleIABManager.Clear();
            Prime31.GoogleIAB.PaysForTests = false;
        }

        /// <summary>
        /// One frame: advances Time.time, calls Start on behaviours not started yet, Update on all
        /// that are active, then carries out the frame's Destroy calls.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var live = behaviours.Where(b => b.enabled && !b.destroyed && b.gameObject.activeInHierarchy).ToList();
            foreach (var b in live.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in live.Where(b => !b.destroyed)) Call(b, "Update");
            var doomed = pendingDestroy.ToList();
            pendingDestroy.Clear();
            foreach (var obj in doomed) DestroyNow(obj);
        }

        static void Call(MonoBehaviour b, string method)
        {
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
        }

        static void DestroyNow(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject g)
            {
                foreach (Transform child in g.transform) DestroyNow(child.gameObject);
                g.transform.SetParent(null, false);
                GameObject.all.Remove(g);
                foreach (var c in g.components) c.destroyed = true;
                behaviours.RemoveAll(b => b.gameObject == null);
            }
        }

        public static void ReportLocation(float latitude, float longitude)
        {
            Input.location.fix = new LocationInfo { latitude = latitude, longitude = longitude, timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
        }

        /// <summary>The receiver loses its fix: the service goes back to Initializing.</summary>
        public static void LoseLocation() { Input.location.fix = null; }

        public static void ReportHeading(float degrees) { Input.compass.trueHeading = degrees; }

        public static void ReportPointer(Vector2 screenPosition) { Input.mousePosition = screenPosition; }
    }
}
