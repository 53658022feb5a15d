/*
 * A string-keyed event hub. Listeners taking an object array register under an event name, and
 * TriggerEvent passes its arguments to every listener of that name. The instance is found in the
 * scene on first use and cached, and every static method goes through it. Triggering a name with
 * no listeners does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public class EventManager : MonoBehaviour
{
    private Dictionary<string, MyUnityEvent> eventDictionary;

    #region Notification Constants
    public const string NodeClicked = "nodeClicked";
    public const string NodeRightClicked = "nodeRightClicked";
    public const string TrainStopped = "trainStopped";
    public const string TrainInfoShown = "trainInfoShown";
    public const string ContractInfoShown = "contractInfoShown";
    public const string TrainRightClicked = "trainRightClicked";
    public const string TrainDetached = "trainDetached";
    public const string TrainAttached = "trainAttached";
    public const string TrainDisposed = "trainDisposed";
    public const string PathCreated = "pathCreated";
    public const string TrainStoppedAtSemaphore = "trainStoppedAtSemaphore";
    public const string RoutingExited = "routingDisabled";
    #endregion

    private static EventManager eventManager;

    public static EventManager instance
    {
        get
        {
            // If no EventManager is in the scene, the error is logged and null is returned, and
            // the lookup is tried again on the next access.
            if (!eventManager)
            {
                eventManager = (EventManager)FindObjectOfType(typeof(EventManager));
                if (!eventManager)
                {
                    Debug.LogError("There needs to be one active EventManger script on a GameObject in your scene.");
                }
                else
                {
                    eventManager.Init();
                }
            }

            return eventManager;
        }
    }

    void Init()
    {
        // Init keeps an existing dictionary, so finding the instance again doesn't drop registered
        // listeners.
        if (eventDictionary == null)
        {
            eventDictionary = new Dictionary<string, MyUnityEvent>();
        }
    }

    public static void Clear()
    {
        // Replaces the dictionary, which drops all listeners of every event.
        instance.eventDictionary = new Dictionary<string, MyUnityEvent>();
    }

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
    }

    public static void StopListening(string eventName, UnityAction<object[]> listener)
    {
        // Without a cached instance there is nothing to remove, so this returns instead of
        // searching the scene.
        if (eventManager == null)
        {
            return;
        }

        MyUnityEvent thisEvent = null;
        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.RemoveListener(listener);
        }
    }


    public static void TriggerEvent(string eventName, params object[] args)
    {
        MyUnityEvent thisEvent;
        if (instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.Invoke(args);
        }
    }

    /// <summary>
    /// A concrete subclass of the generic UnityEvent, which Unity needs for serialization.
    /// </summary>
    [System.Serializable]
    public class MyUnityEvent : UnityEvent<object[]> { }
}
