/*
 * A singleton component, kept across scene loads, that starts coroutines for callers, so those
 * coroutines keep running through scene changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoroutineInstance : MonoSingleton<CoroutineInstance>
{
    protected override void Awake()
    {
        base.Awake();

        DontDestroyOnLoad(gameObject);
    }

    public void DoCoroutine(IEnumerator coroutine)
    {
        StartCoroutine(coroutine);
    }
}
