/*
 * Base component holding an inspector-set array of named handles, each with a local position, a
 * rotation and a scale. Lookups by name are cached in a dictionary. A handle's position is mapped
 * to world space through this object's transform. A single static helper transform is moved onto a
 * handle so callers can use it as a Transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonoBehaviourWithHandles : JMonoBehaviour
{
    /// <summary>
    /// Shared by every instance and created on first use; each GetPositionerTransform call moves
    /// it, so a returned Transform holds only until the next call.
    /// </summary>
    static Transform _helper;

    [Serializable]
    public class Positioner
    {
        public string name = "Helper";
        public Vector3 position = Vector3.zero;
        public Quaternion rotation = Quaternion.identity;
        public float scale;

        Transform _transform;

        public void SetTransform(Transform t)
        {
            _transform = t;
        }

        public Vector3 WorldPosition
        {
            get
            {
                if (_transform == null) return position;
                return _transform.TransformPoint(position);
            }
        }
    };

    public Positioner[] handles = new Positioner[7];
    Dictionary<string, Positioner> _positionerFinder = new Dictionary<string, Positioner>();

    public Positioner GetPositioner(string name)
    {
        // On a cache miss the handles are scanned, and when names repeat the last match wins.
        // Misses are not cached, so each one rescans and logs a warning.
        if (_positionerFinder.ContainsKey(name) == false)
        {
            foreach (var p in handles)
            {
                if (p.name == name) _positionerFinder[name] = p;
            }

            if (_positionerFinder.ContainsKey(name) == false)
            {
                Debug.LogWarning("Can't find positioner: " + name);
                return null;
            }
        }

        // Rebinding on every lookup makes WorldPosition relative to this object's transform.
        _positionerFinder[name].SetTransform(transform);

        return _positionerFinder[name];
    }

    public Transform GetPositionerTransform(string name)
    {
        if (_helper == null)
        {
            _helper = new GameObject("_helperPositioner").transform;
        }

        var p = GetPositioner(name);
        if (p == null) return null;

        _helper.position = p.WorldPosition;
        // Rotation and scale are copied as stored and not combined with this object's transform,
        // unlike the position; a scale left at 0 gives a zero scale.
        _helper.rotation = p.rotation;
        _helper.localScale = p.scale * Vector3.one;

        return _helper;
    }
}

public class PerspectivePositioned : MonoBehaviour
{

}
