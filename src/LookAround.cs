using UnityEngine;

/// <summary>
/// Turns the 360 camera while a drag is held. Drag deltas are shares of the view: a drag across the
/// whole width turns it by degreesPerView, and up and down stop short of the poles.
/// </summary>
public class LookAround : MonoBehaviour
{
    public float degreesPerView = 90f;
    public float maxPitch = 80f;

    private bool _pressed;
    private float _yaw;
    private float _pitch;

    public void OnPress(bool state)
    {
        _pressed = state;
    }

    public void OnDrag(Vector2 delta)
    {
        if (!_pressed) return;
        // The view follows the hand, as if the image were grabbed.
        _yaw -= delta.x * degreesPerView;
        _pitch = Mathf.Clamp(_pitch + delta.y * degreesPerView, -maxPitch, maxPitch);
        transform.localRotation = Quaternion.Euler(_pitch, _yaw, 0);
    }
}
