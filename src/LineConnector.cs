/*
 * Draws a line from a target to an anchor as a stretched quad, with optional short branches that
 * fan out from the target end and can be grown and then faded away. Start clones the material,
 * builds the main quad and spawns branches. After that, LateUpdate repositions and rescales
 * everything each frame from the current target and anchor and pushes colour and end opacities
 * into the cloned materials. Anchor and target can be swapped temporarily and restored, and a
 * destroyed replacement falls back to the saved one. Tweens only change lineOpacity, branchOpacity
 * and _branchesLength, which LateUpdate reads.
 */
using UnityEngine;

using DG.Tweening;

public class LineConnector : MonoBehaviour
{

    public Transform anchor;
    public Transform target;

    public float depthOffset;

    public Material mat;
    
    public float thickness = .1f;

    public float lineOpacity = 1;

    public Vector3 startEndOpacity = Vector3.one;
    
    public bool includeBranches = true;
    
    public float targetLength = 1;
    
    public Vector2 randomFactor = new Vector2(.8f, 1.2f);
    
    public float branchExtensionTime = .5f;
    public float branchFadeOutTime = 1f;
    public float branchOpacity = 1;

    Transform _mainLine;
    Transform[] _branches;
    float[] _branchLengthFactor;

    float _branchesLength;
    Material _lineMat;
    
    Material _branchMat;

    [SerializeField]
    Color _defaultColor;

    /// <summary>
    /// One mesh is shared by every line and branch of every instance; all quads are identical and
    /// only their transforms differ.
    /// </summary>
    static Mesh _mesh = null;

    static Transform NewSimpleQuad(Material mat)
    {
        if (_mesh == null)
        {
            _mesh = new Mesh();
        }
        
        // The quad spans x from -0.5 to 0.5 and z from 0 to 1, so its pivot sits at one end.
        // Scaling x by thickness and z by length gives a strip that starts at the transform and
        // runs along its forward axis, e.g. scale (0.1, 1, 3) is 0.1 wide and 3 long.
        Vector3[] v = new Vector3[4];

        v[0] = new Vector3(-0.5f, 0, 0);
        v[1] = new Vector3(-0.5f, 0, 1);
        v[2] = new Vector3(0.5f, 0, 1);
        v[3] = new Vector3(0.5f, 0, 0);

        _mesh.vertices = v;

        _mesh.uv = new Vector2[4]
        {
            Vector2.zero,
            Vector2.up,
            Vector2.one,
            Vector2.right
        };

        _mesh.triangles = new int[6]
        {
            0,1,3,1,2,3
        };

        _mesh.RecalculateBounds();
        _mesh.RecalculateNormals();

        Transform t = new GameObject("_line").transform;

        t.gameObject.AddComponent<MeshRenderer>().sharedMaterial = mat;
        t.gameObject.AddComponent<MeshFilter>().sharedMesh = _mesh;

        return t;
    }

    Transform _oldAnchor;

    public void ChangeAnchor(Transform t)
    {
        // Only one previous value is kept: calling ChangeAnchor twice before RestoreAnchor saves
        // the second anchor, not the first. The target methods work the same way.
        _oldAnchor = anchor;
        anchor = t;
    }

    public void RestoreAnchor()
    {
        anchor = _oldAnchor;
    }

    Transform _oldTarget;

    public void ChangeTarget(Transform t)
    {
        _oldTarget = target;
        target = t;
    }

    public void RestoreTarget()
    {
        target = _oldTarget;
    }

    private void OnDestroy()
    {
        Destroy(_lineMat);
        Destroy(_branchMat);
    }

    /// <summary>
    /// Branches start collapsed each time the object is enabled, until ExpandArrows grows them.
    /// </summary>
    private void OnEnable()
    {
        _branchesLength = 0;
    }

    static int _matIndex;

    public void Start()
    {
        // Each line gets its own material copy so it can set its own colour and opacities;
        // OnDestroy destroys these copies.
        _lineMat = Instantiate(mat);
        _mainLine = NewSimpleQuad(_lineMat);

        _defaultColor = _lineMat.color;

        _lineMat.name = "LineMat_" + _matIndex++;

        SpawnBranches();

        _mainLine.parent = transform;
        _mainLine.localPosition = Vector3.zero;
        _mainLine.localScale = Vector3.one;
    }

    void SpawnBranches()
    {
        if (includeBranches && _branches == null)
        {
            // Random.Range with ints excludes the maximum, so there are 3 or 4 branches.
            int l = Random.Range(3, 5);
            _branches = new Transform[l];

            _branchLengthFactor = new float[l];

            _branchMat = Instantiate(mat);
            _branchMat.name = "BranchMat_" + _matIndex++;

            for (int i = 0; i < l; i++)
            {
                _branches[i] = NewSimpleQuad(_branchMat);

                // Branches are spread evenly with up to 30 degrees of jitter. With 4 branches the
                // base angles are 0, 90, 180 and 270 degrees; i * 360 / l uses integer division.
                float a = (i * 360 / l + 30 * Random.Range(-1.0f, 1.0f)) * Mathf.Deg2Rad;
                
                _branchLengthFactor[i] = Random.Range(randomFactor.x , randomFactor.y);
                
                // The new branch still sits at the world origin, so looking at (cos a, sin a, 0)
                // points it in that direction. Assigning the parent afterwards keeps this world
                // rotation.
                _branches[i].LookAt(new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0), Vector3.back);

                _branches[i].parent = transform;
                _branches[i].localPosition = Vector3.zero;
                _branches[i].localScale = Vector3.one;
            }
        }

        // Runs on every call, so clearing includeBranches hides existing branches on the next
        // LateUpdate.
        if (_branches != null)
        {
            for (int i = 0; i < _branches.Length; i++)
            {
                _branches[i].gameObject.SetActive(includeBranches);
            }
        }
    }

    public void LateUpdate()
    {
        // A destroyed or cleared replacement falls back to the saved transform.
        if (anchor == null && _oldAnchor != null)
        {
            anchor = _oldAnchor;
        }

        if (target == null && _oldTarget != null)
        {
            target = _oldTarget;
        }

        if (target == null || anchor == null)
        {
            return;
        }

        SpawnBranches();

        // depthOffset moves the line along -z from the target. The end point takes the anchor's x
        // and y but this z, so the whole line lies in one depth plane.
        transform.position = target.position + depthOffset * Vector3.back;

        _start = transform.position;

        _end = new Vector3(anchor.position.x , anchor.position.y, transform.position.z);

        _mainLine.LookAt(_end, Vector3.back);
        // The length is the distance to that end, in the line's own depth plane.
        _mainLine.localScale = new Vector3(thickness, 1.0f, (_end - transform.position).magnitude);

        Color c = _defaultColor;
        c.a = _defaultColor.a * lineOpacity;
        _lineMat.color = c;

        // The main line goes from startEndOpacity.x to y, and the branches continue from y to z.
        _lineMat.SetFloat("_StartOpacity", startEndOpacity.x);
        _lineMat.SetFloat("_EndOpacity", startEndOpacity.y);

        if (_branches != null && includeBranches)
        {
            for (int i = 0; i < _branches.Length; i++)
            {
                // Each branch length is _branchesLength times that branch's own random factor,
                // e.g. targetLength 1 with randomFactor (0.8, 1.2) gives final lengths between 0.8
                // and 1.2.
                _branches[i].localScale = new Vector3(thickness, 1.0f, _branchesLength * _branchLengthFactor[i]);
            }
            
            c.a = _defaultColor.a * branchOpacity;
            _branchMat.color = c;
            _branchMat.SetFloat("_StartOpacity", startEndOpacity.y);
            _branchMat.SetFloat("_EndOpacity", startEndOpacity.z);
        }
    }

    Vector3 _start, _end;

    public void RefreshBgLine()
    {
        Color c = _defaultColor;
        c.a = _defaultColor.a * lineOpacity;
        _lineMat.color = c;

        // Each end takes screenBgLinesOpacity.x when its x is negative and .y otherwise, scaled by
        // a startEndOpacity component. LateUpdate rewrites these material values whenever both
        // transforms are set.
        float opaOffEnd = (_end.x < 0 ? LineManager.Instance.screenBgLinesOpacity.x : LineManager.Instance.screenBgLinesOpacity.y) * startEndOpacity.x;
        float opaOffStart = (_start.x < 0 ? LineManager.Instance.screenBgLinesOpacity.x : LineManager.Instance.screenBgLinesOpacity.y) * startEndOpacity.y;

   
        _lineMat.SetFloat("_StartOpacity", opaOffEnd);
        _lineMat.SetFloat("_EndOpacity", opaOffStart);
    }

    public void ExpandArrows()
    {
        branchOpacity = 1;

        Sequence s = DOTween.Sequence();
        // Branches grow from their current length to targetLength and then fade out. The fade's
        // completion resets the length and clears includeBranches, which hides them.
        s.Append(DOTween.To(() => { return _branchesLength; }, x => _branchesLength = x, targetLength, branchExtensionTime));

        s.Append(FadeOutBranches(branchFadeOutTime));
    }

    public Tweener FadeLine(float value, float time)
    {
        return DOTween.To(() => { return lineOpacity; }, x => lineOpacity = x, value, time);
    }

    public Tweener FadeOutBranches(float time)
    {
        return DOTween.To(() => { return branchOpacity; }, x => branchOpacity = x, 0, time).OnComplete(()=> {
            _branchesLength = 0;
            includeBranches = false;
        });
    }
}
