using UnityEngine;

/// <summary>A loading indicator: turns its object round while it is active.</summary>
public class LoadingAnim : MonoBehaviour
{
    public float degreesPerSecond = -360f;

    void Update()
    {
        Vector3 angles = transform.localEulerAngles;
        angles.z = (angles.z + degreesPerSecond * Time.deltaTime) % 360f;
        transform.localEulerAngles = angles;
    }
}
