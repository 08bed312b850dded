/*
 * Keeps the first PersistentObjects as a static singleton that survives scene loads. Lazily finds
 * and caches the scene's EventSystem and its InControl input module for other code.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using InControl;

public class PersistentObjects : MonoBehaviour
{
    public static PersistentObjects instance;

    static EventSystem _eventSystem;
    public static EventSystem eventSystem
    {
        get
        {
            // Unity's destroyed-object check makes a destroyed cached system fall through to
            // EventSystem.current, then to a scene search.
            if(_eventSystem)
            {
                return _eventSystem;
            }
            else if(EventSystem.current)
            {
                _eventSystem = EventSystem.current;
                return _eventSystem;
            }
            else
            {
                _eventSystem = GameObject.FindObjectOfType<EventSystem>();
                return _eventSystem;
            }
        }
    }

    static InControlInputModule _inputModule;
    public static InControlInputModule inputModule
    {
        get
        {
            if(!_inputModule)
            {
                _inputModule = eventSystem.GetComponent<InControlInputModule>();
            }

            return _inputModule;
        }
    }

    void Awake()
    {
        // Only the first instance becomes the singleton, but every instance is kept across scene
        // loads.
        if(!instance)
        {
            instance = this;
        }
        GameObject.DontDestroyOnLoad(this);
    }

    void OnDestroy()
    {
        if(instance == this)
        {
            instance = null;
        }
    }
}
