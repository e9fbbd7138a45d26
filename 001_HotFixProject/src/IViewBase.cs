/*
 * Contract ViewBase implements: bind a BaseMonoBehaviour first, then show with arguments or hide.
 */
using UnityEngine;

/// <summary>
/// View接口
/// </summary>
public interface IViewBase
{
    void Show(params object[] parameters);
    void Hide(bool isDestroy);

    void InitUIMono(BaseMonoBehaviour uiMono);
}
