/*
 * Serializable holder that wraps a list of Vector4 values as one object.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

[System.Serializable]
public class UvSetListWrapper
{
    public System.Collections.Generic.List<Vector4> hairTexturesUvs;
}
