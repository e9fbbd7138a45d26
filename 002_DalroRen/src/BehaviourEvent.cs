/*
 * Lets plain code hook Unity lifecycle messages by assigning Action fields on a component instead
 * of subclassing MonoBehaviour. Each field is invoked only if set. The focus and pause actions get
 * no argument, so a handler cannot tell gaining from losing. BehaviourUpdateEvent adds a per-frame
 * UpdateAction and a lazily created shared instance.
 */
using UnityEngine;
using System;

public class BehaviourEvent : MonoBehaviour
{
    public Action StartAction;
    public Action OnDestoryAction;
    public Action OnEnableAction;
    public Action OnDisableAction;
    public Action OnApplicationFocusAction;
    public Action OnApplicationPauseAction;

    void Start()
    {
        if(null != StartAction)
        {
            StartAction();
        }
    }

    void OnDestroy()
    {
        if(null != OnDestoryAction)
        {
            OnDestoryAction();
        }

        // Release runs after OnDestoryAction, so overrides clean up last.
        Release();
    }

    void OnEnable()
    {
        if(null != OnEnableAction)
        {
            OnEnableAction();
        }
    }

    void OnDisable()
    {
        if(null != OnDisableAction)
        {
            OnDisableAction();
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if(null != OnApplicationFocusAction)
        {
            OnApplicationFocusAction();
        }
    }

    void OnApplicationPause(bool pause)
    {
        if(null != OnApplicationPauseAction)
        {
            OnApplicationPauseAction();
        }
    }

    public virtual void Release()
    {
    }
}

public class BehaviourUpdateEvent : BehaviourEvent
{
    public Action UpdateAction;

    void Awake()
    {
        // A second component of this type destroys itself and keeps the first as the shared
        // instance; only the component is removed, not its GameObject.
        if(null != _Instance)
        {
            GameObject.Destroy(this);
            return;
        }

        _Instance = this;
    }

    void Update()
    {
        if(null != UpdateAction)
        {
            UpdateAction();
        }
    }

    public override void Release()
    {
        base.Release();
    }

    void OnDestory()
    {
        Release();
    }

   static BehaviourUpdateEvent _Instance;
    public static BehaviourUpdateEvent Instance
    {
        get
        {
            // AddComponent runs Awake immediately, which stores the new component in _Instance
            // before the getter returns it; the new GameObject is not kept across scene loads.
            if(null == _Instance)
            {
                GameObject new_obj = new GameObject();
                new_obj.AddComponent<BehaviourUpdateEvent>();
            }

            return _Instance;
        }
    }
}
