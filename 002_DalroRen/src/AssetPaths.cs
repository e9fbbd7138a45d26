/*
 * Supplies fixed lowercase path prefixes for game assets, data tables and UI prefabs through a
 * shared singleton.
 */
using UnityEngine;

public class AssetPaths : Singleton<AssetPaths>
{
    /// <summary>
    /// 资源根路径
    /// </summary>
    public string AssetRootPath
    { get { return "assets/gameasset/"; } }

    /// <summary>
    /// 数据表格路径
    /// </summary>
    public string DataTabel { get { return "gamedata/datatable/"; } }

    public string UIPrefab { get { return "prefab/ui/"; } }
}
