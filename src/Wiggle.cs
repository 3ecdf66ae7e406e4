using UnityEngine;

/// <summary>
/// Makes an item drift in small random steps of up to radius around the place it stood when the
/// wiggle began, never farther than distanceLimit from it.
/// </summary>
public class Wiggle : MonoBehaviour
{
    public float radius;
    public float distanceLimit;

    private Vector3 _origin;

    void Start()
    {
        _origin = transform.localPosition;
    }

    void Update()
    {
        Vector3 next = transform.localPosition + new Vector3(Random.Range(-radius, radius), Random.Range(-radius, radius), 0);
        Vector3 offset = next - _origin;
        if (offset.magnitude > distanceLimit)
        {
            next = _origin + offset.normalized * distanceLimit;
        }
        transform.localPosition = next;
    }
}
