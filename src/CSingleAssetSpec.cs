/*
 * Specifies one asset to load by bundle name and asset name, passing both unchanged to the
 * CAssetSpec base.
 */
using UnityEngine;
using System;

/// <summary>
///单资源加载规格描述
/// </summary>
[Serializable]
public class CSingleAssetSpec : CAssetSpec
{
    public CSingleAssetSpec(string bundleName, string assetName)
        : base(bundleName, assetName)
    {
    }
}
