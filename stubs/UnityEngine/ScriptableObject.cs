// Stand-in for the game engine (UnityEngine): ScriptableObject, written from the game's callers.
namespace UnityEngine
{
    // Loaded from a Resources .json file ({"type": ..., "fields": {...}}) or copied by Instantiate;
    // Awake and OnEnable run once its fields are set.
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T so = (T)EngineSerial.NewInstance(typeof(T));
            so.Created();
            return so;
        }

        internal void Created()
        {
            EngineMessages.Call(this, "Awake");
            EngineMessages.Call(this, "OnEnable");
        }
    }
}
