/*
 * Load creates a GameObject that survives scene loads and carries the TelemetryExporter component.
 * Unload destroys that object.
 */
using UnityEngine;

namespace TelemetryExporter
{
    public class Loader
    {
        static GameObject gameObject;
        
        public static void Load()
        {
            gameObject = new GameObject();
            
            gameObject.AddComponent<TelemetryExporter>();
            
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
        }

        public static void Unload()
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
