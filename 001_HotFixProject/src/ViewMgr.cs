/*
 * Manages UI views. Each view type maps to a prefab path, and the prefab is loaded once and
 * instantiated under one of three canvas layers. The result is wrapped in a ViewBase and cached
 * for reuse. Opening shows the cached or new view and dispatches a UIOpenEvent. Closing dispatches
 * a UICloseEvent, hides the view and, by default, drops it from the cache. A shared dimming mask
 * on the UI layer is moved behind the newest UI view when one opens and moved again when one
 * closes. The constructor needs Canvas and UICamera objects to exist in the scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ViewMgr
{
    private static ViewMgr instance;

    private EventDispatcher _event;

    /// <summary>
    /// One event object is reused for every open, with its ui field overwritten before each
    /// dispatch.
    /// </summary>
    private UIOpenEvent _uiEnterArgs;

    private UICloseEvent _uiExitArgs;

    public static ViewMgr Instance
    {
        get
        {
            if (instance == null)
                instance = new ViewMgr();
            return instance;
        }
    }
    protected static readonly string UIPath = "ui/";

    /// <summary>
    /// Caches created views by asset config. GetAssetConfig hands back the same config object for a
    /// given type, so this holds at most one view per view type.
    /// </summary>
    private readonly Dictionary<AssetConfig, ViewBase> _allUiViews = new Dictionary<AssetConfig, ViewBase>();
    /// <summary>
    /// Keyed by the hash code of the view Type.
    /// </summary>
    private readonly Dictionary<int, AssetConfig> _uiAssetPath = new Dictionary<int, AssetConfig>();

    protected Canvas canvas;

    protected Camera uiCamera;

    public Camera UICamera => uiCamera;

    protected Transform baseLayer;

    protected Transform uiLayer;

    public Transform topLayer;

    protected GameObject mask;

    public ViewMgr()
    {
        // GameObject.Find needs these objects active in the loaded scene when Instance is first
        // read.
        canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
        baseLayer = canvas.transform.Find("BaseLayer");
        uiLayer = canvas.transform.Find("UILayer");
        topLayer = canvas.transform.Find("TopLayer");

        _event = EventMgr.Instance;
        _uiEnterArgs = new UIOpenEvent();
        _uiExitArgs = new UICloseEvent();

        // The mask is a full-screen black Image with alpha 180 of 255 under the UI layer, and it
        // stays hidden until a UI-layer view opens.
        mask = new GameObject("mask");
        mask.transform.parent = uiLayer;
        Image image = mask.AddComponent<Image>();
        image.color = new Color32(0, 0, 0, 180);
        RectTransform rect = mask.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        // Anchors from 0 to 1 with a zero sizeDelta make the mask fill its parent exactly.
        rect.sizeDelta = Vector2.zero;
        mask.SetActive(false);
        mask.transform.localScale = Vector3.one;
        mask.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Always opens on the UI layer, which turns the dimming mask on; OpenViewOnLayer picks another
    /// layer.
    /// </summary>
    public void OpenView<T>(params object[] parameters)
        where T : ViewBase, new()
    {
        var assetConfig = GetAssetConfig(typeof(T));
        // A type whose attribute gives an empty bundle name cannot be opened, and the call returns
        // without any message.
        if (assetConfig == null)
            return;

        this.LoadUIView<T>(assetConfig, view =>
        {
            view.Show(parameters);

            // 发送消息给这个界面，告诉她，她开始被打开了
            _uiEnterArgs.ui = view;
            _event.Dispatch(this, _uiEnterArgs);
        }, ViewLayer.UI);
    }

    public void OpenViewOnLayer<T>(ViewLayer viewLayer = ViewLayer.Base, params object[] parameters)
        where T : ViewBase, new()
    {
        var assetConfig = GetAssetConfig(typeof(T));
        if (assetConfig == null)
            return;

        this.LoadUIView<T>(assetConfig, view =>
        {
            view.Show(parameters);

            // 发送消息给这个界面，告诉她，她开始被打开了
            _uiEnterArgs.ui = view;
            _event.Dispatch(this, _uiEnterArgs);
        }, viewLayer);
    }

    private void LoadUIView<T>(AssetConfig assetConfig, Action<ViewBase> action,ViewLayer viewLayer) where T : ViewBase, new()
    {
        ViewBase uiView;
        // For a cached view the callback runs at once, with no load and no reparenting, so the
        // layer only matters the first time a type is opened.
        if (!_allUiViews.TryGetValue(assetConfig, out uiView))
        {
            var url=UIPath + assetConfig.AssetBundleName+".prefab";
            MonoSingleton<ResLoader>.Instance.Load(url, (uiViewSource) =>
            {
                if (uiViewSource == null)
                {
                    Debug.LogError("View path not found:" + assetConfig.AssetBundleName+" ="+url);
                    return;
                }
                Transform viewParent = null;
                if (viewLayer == ViewLayer.Base)
                    viewParent = baseLayer;
                else if (viewLayer == ViewLayer.UI)
                {
                    viewParent = uiLayer;
                    bool isBtn = typeof(T) == typeof(ButtonsView);
                    int count = uiLayer.childCount;
                    // Worked example: with the mask and three views under the UI layer (count 4),
                    // the mask goes to index 3, the last slot, and the new view is instantiated
                    // after it, in front. For ButtonsView the mask goes one slot lower, so the
                    // previous top view also stays above it.
                    mask.transform.SetSiblingIndex(count-(isBtn?2:1));
                    mask.SetActive(true);
                }
                else
                    viewParent = topLayer;
                GameObject viewObject = UnityEngine.Object.Instantiate(uiViewSource as GameObject,viewParent);
                BaseMonoBehaviour uiMono = viewObject.AddComponent<BaseMonoBehaviour>();
                // Instantiated inactive; showing is left to the Show call in the open callback.
                uiMono.gameObject.SetActive(false);
                // 获取UI组件
                uiView = new T();
                uiView.InitUIMono(uiMono);

                // Cached before the callback runs, so a later open reuses this instance.
                _allUiViews[assetConfig] = uiView;
                action.Invoke(uiView);
            });
        }
        else
        {
            action.Invoke(uiView);
        }
    }

    public void CloseView<T>(bool isDestroy=true)
    {
        // Uses the same Type hash key as GetAssetConfig; a type that was never opened has no
        // entry, and closing it does nothing.
        var key = typeof(T).GetHashCode();
        AssetConfig config = null;
        if (_uiAssetPath.TryGetValue(key, out config))
        {
            ViewBase view;
            if (_allUiViews.TryGetValue(config, out view))
            {
                _uiExitArgs.ui = view;
                _event.Dispatch(this, _uiExitArgs);
                // The parent and child count are read before Hide, because a destroying hide may
                // take the view out of the layer.
                bool isUI = view.transform.parent == uiLayer;
                int count = view.transform.parent.childCount;
                view.Hide(isDestroy);
                if (isDestroy)
                    _allUiViews.Remove(config);
                if (isUI)
                {
                    // The count taken before closing includes the mask and the closing view; for
                    // example, count 4 with no ButtonsView puts the mask at index 1, and with
                    // ButtonsView at index 0. The mask stays visible only when that count was
                    // above 2.
                    mask.transform.SetSiblingIndex(count-(ButtonsView.Instance==null?3:4));
                    mask.SetActive(count>2);
                }
            }
        }
    }

    public void CloseAll()
    {
        // Closes and destroys a fixed list of view types; views of any other type stay open.
        CloseView<GameView>();
        CloseView<GameInView>();
        CloseView<WithdrawView>();
        CloseView<GameWin1>();
        CloseView<GameWin2>();
        CloseView<ShopView>();
        CloseView<LoginView>();
    }

    AssetConfig GetAssetConfig(Type viewType)
    {
        var key = viewType.GetHashCode();
        AssetConfig config = null;
        // The first lookup for a type builds its config and caches it.
        if (!_uiAssetPath.TryGetValue(key, out config))
        {
            string bundleName = null;
            object[] customAttributes = viewType.GetCustomAttributes(typeof(UIViewAttribute), false);

            if (customAttributes.Length > 0)
            {
                UIViewAttribute viewAttribute = customAttributes[0] as UIViewAttribute;

                if (viewAttribute != null)
                    bundleName = viewAttribute.AssetBundleName.ToLower();
            }
            else
            {
                bundleName = viewType.Name;
            }

            if (string.IsNullOrEmpty(bundleName))
                return null;

            config = new AssetConfig(bundleName);
            _uiAssetPath[key] = config;
        }

        return config;
    }

    /// <summary>
    /// Wraps a bundle name. It overrides neither Equals nor GetHashCode, so in the view cache it is
    /// matched by object identity, not by name.
    /// </summary>
    class AssetConfig
    {
        public string AssetBundleName;

        public AssetConfig()
        {
        }

        public AssetConfig(string assetBundleName)
        {
            AssetBundleName = assetBundleName;
        }
    }
}
