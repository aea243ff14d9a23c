/*
 * Spins its object about the world Z axis at rotationSpeed degrees per second while the component
 * is enabled.
 */
using UnityEngine;

public class TotemRotationAnimation : MonoBehaviour
{
    public float rotationSpeed = 50f;
    private bool isRotating;

    void OnEnable()
    {
        isRotating = true;
    }

    void OnDisable()
    {
        isRotating = false;
    }

    void Update()
    {
        if (isRotating)
        {
            transform.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime, Space.World);
        }
    }
}
