/*
 * Routes named events between components through one scene-wide manager that is found lazily and
 * then cached in a static field. Listeners register under a string name, and each name gets its
 * own UnityEvent taking an object array. A second list records every listener with its name, so
 * StopListening(target) can later remove all methods bound to one object. TriggerEvent hands the
 * params array to every listener of that name, and does nothing for a name nobody registered.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

public class EventManager : MonoBehaviour
{
    [System.Serializable]
    public class MyUnityEvent : UnityEvent<object[]> { }

    /// <summary>
    /// Keyed by event name; an entry is created on the first StartListening for that name.
    /// </summary>
    private Dictionary<string, MyUnityEvent> eventDictionary;
    // Every listener with its event name, so that StopListening(target) finds an object's listeners.
    private readonly List<KeyValuePair<string, UnityAction<object[]>>> listeners = new List<KeyValuePair<string, UnityAction<object[]>>>();

    // ApplicationEvents
    public const string NodeClicked = "nodeClicked";
    public const string NodeRightClicked = "nodeRightClicked";
    public const string TrainSpawned = "trainSpawned";
    public const string TrainStopped = "trainStopped";
    public const string TrainInfoShown = "trainInfoShown";
    public const string ContractInfoShown = "contractInfoShown";
    public const string TrainDirectionChanged = "trainDirectionChanged";
    public const string TrainDetached = "trainDetached";
    public const string TrainAttached = "trainAttached";
    public const string TrainDisposed = "trainDisposed";
    public const string PathCreated = "pathCreated";
    public const string TrainStoppedAtSemaphore = "trainStoppedAtSemaphore";
    public const string RoutingExited = "routingDisabled";
    public const string TrainScheduleFinished = "trainAtTerminus";
    public const string NothingRightClicked = "nothingRightClicked";
    public const string ShortShunting = "shortShunting";
    
    // Ending events
    public const string LevelStarted = "LevelStarted";
    public const string LevelCompleted = "LevelCompleted";
    public const string LevelFailed = "LevelFailed";
    
    private static EventManager eventManager;

    /// <summary>
    /// Looks up the component on first use and calls Init once. If none exists, it logs an error
    /// and returns null, so the static methods that use instance fail on their next member access.
    /// </summary>
    public static EventManager instance {
        get {
            if (!eventManager) {
                eventManager = FindObjectOfType(typeof(EventManager)) as EventManager;

                if (!eventManager) {
                    Debug.LogError("There needs to be one active EventManger script on a GameObject in your scene.");
                }
                else {
                    eventManager.Init();
                }
            }

            return eventManager;
        }
    }

    void Init ()
    {
        if (eventDictionary == null)
        {
            eventDictionary = new Dictionary<string, MyUnityEvent>();
        }
    }

    /// <summary>
    /// Drops every registered event at once by replacing the dictionary; the listeners list is not
    /// touched here.
    /// </summary>
    public static void Clear()
    {
        instance.eventDictionary = new Dictionary<string, MyUnityEvent>();
    }

    /// <summary>
    /// Adding the same listener twice to one name registers it twice, so it then runs twice per
    /// trigger.
    /// </summary>
    public static void StartListening(string eventName, UnityAction<object[]> listener)
    {
        MyUnityEvent thisEvent = null;
        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.AddListener(listener);
        } 
        else
        {
            thisEvent = new MyUnityEvent();
            thisEvent.AddListener(listener);
            instance.eventDictionary.Add(eventName, thisEvent);
        }
        // Recorded even when the listener is a duplicate, so the list holds one entry per
        // StartListening call.
        instance.listeners.Add(new KeyValuePair<string, UnityAction<object[]>>(eventName, listener));
    }

    public static void StopListening(string eventName, UnityAction<object[]> listener)
    {
        // Checks the cached field, not instance, so a call before any lookup returns at once
        // instead of searching the scene or logging an error.
        if (eventManager == null) return;
        // KeyValuePair compares by key and value, and delegates compare by target and method, so
        // this removes the first entry that matches both the name and the bound method.
        instance.listeners.Remove(new KeyValuePair<string, UnityAction<object[]>>(eventName, listener));
        MyUnityEvent thisEvent = null;
        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.RemoveListener(listener);
        }
    }

    /// <summary>
    /// Stops every listener that is a method of the target, such as a level that is replaced.
    /// </summary>
    public static void StopListening(object target)
    {
        if (eventManager == null) return;
        // ToList takes a snapshot because StopListening removes entries from the same list inside
        // the loop. Target is the object a delegate is bound to, so this finds only instance
        // methods of the given object.
        foreach (var listener in instance.listeners.Where(listener => listener.Value.Target == target).ToList())
        {
            StopListening(listener.Key, listener.Value);
        }
    }

    /// <summary>
    /// All args arrive as a single object array, and each listener casts the items it expects by
    /// position.
    /// </summary>
    public static void TriggerEvent(string eventName, params object[] args)
    {
        MyUnityEvent thisEvent = null;
        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.Invoke(args);
        }
    }
}
