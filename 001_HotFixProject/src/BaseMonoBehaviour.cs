/*
 * Forwards Unity's Update, LateUpdate, OnEnable, OnDisable and OnDestroy callbacks to public
 * Action fields, so plain C# objects such as PlayerMono can attach per-frame and teardown logic to
 * a GameObject without deriving from MonoBehaviour. Each callback does nothing while its field is
 * null.
 */
using System;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class BaseMonoBehaviour : MonoBehaviour
{
    // 当物体被Enable时执行的生命周期代码块。
    public Action enableAction;

    // 当物体被Disable时执行的生命周期代码块。
    public Action disableAction;

    // 当物体被销毁调用的生命周期代码块。
    public Action destroyAction;

    // 每帧Update时调用的生命周期代码块。
    public Action updateAction;

    // 每帧LateUpdate时调用的生命周期代码块。
    public Action lateUpdateAction;

    private void Update()
    {
        if (updateAction != null) updateAction();
    }

    private void LateUpdate()
    {
        if (lateUpdateAction != null) lateUpdateAction();
    }

    private void OnEnable()
    {
        if (enableAction != null) enableAction();
    }

    private void OnDisable()
    {
        if (disableAction != null) disableAction();
    }

    //这是Mono器件内部的函数  其它地方无法调用所以无法使用MonoBehaviour基类去调用基类的生命周期函数
    private void OnDestroy()
    {
        if (destroyAction != null) destroyAction();
    }
}
