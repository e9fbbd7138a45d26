/*
 * Base for views driven by a BaseMonoBehaviour: InitUIMono caches its object and hooks the virtual
 * lifecycle methods to the mono's actions, and OnDestroy removes them again. InitUIMono must run
 * before Show or Hide, which use the cached gameObject.
 */
using DG.Tweening;
using System;
using UnityEngine;

/// <summary>
/// View基类
/// </summary>
public class ViewBase : IViewBase
{
    protected BaseMonoBehaviour uiMono;
    protected GameObject gameObject;
    public Transform transform;
    public virtual void InitUIMono(BaseMonoBehaviour uiMono)
    {
        this.uiMono = uiMono;
        this.gameObject = uiMono.gameObject;
        this.transform = gameObject.transform;

        this.uiMono.enableAction += OnEnable;
        this.uiMono.disableAction += OnDisable;
        this.uiMono.destroyAction += OnDestroy;
        this.uiMono.updateAction += Update;
        this.uiMono.lateUpdateAction += LateUpdate;
    }
    protected virtual void OnEnable()
    {

    }

    protected virtual void OnDisable()
    {

    }

    /// <summary>
    /// Overrides must call base, otherwise the five handlers stay attached to the mono.
    /// </summary>
    protected virtual void OnDestroy()
    {
        uiMono.enableAction -= OnEnable;
        uiMono.disableAction -= OnDisable;
        uiMono.destroyAction -= OnDestroy;
        uiMono.updateAction -= Update;
        uiMono.lateUpdateAction -= LateUpdate;
    }

    protected virtual void Update()
    {

    }

    protected virtual void LateUpdate()
    {

    }

    public virtual void Show(params object[] parameters)
    {
        gameObject.SetActive(true);
        // Starting at zero scale makes the view pop open to full size over 0.2 seconds.
        transform.localScale = Vector3.zero;
        transform.DOScale(1, 0.2f);
    }

    public virtual void Hide(bool isDestroy)
    {
        if (isDestroy)
            UnityEngine.Object.DestroyImmediate(gameObject);
        else
            gameObject.SetActive(false);
    }
}
