/*
 * Class-level attribute carrying an asset bundle name, fixed by the constructor since its setter
 * is private.
 */
using System;
using UnityEngine;
/// <summary>
/// UI View标记
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UIViewAttribute : Attribute
{
    public string AssetBundleName { get; private set; }
    public UIViewAttribute(string assetBundleName)
    {
        this.AssetBundleName = assetBundleName;
    }
}
