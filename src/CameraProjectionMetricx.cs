/*
 * Shifts the main camera's projection once at start by editing two projection-matrix entries.
 */
using UnityEngine;

public class CameraProjectionMetricx : MonoBehaviour {

    void Start()
    {
        Camera cam = Camera.main;
        Matrix4x4 matrix = cam.projectionMatrix;
        matrix.m02 = 0;
        matrix.m12 = -0.5f;
        cam.projectionMatrix = matrix;
    }

    void Update()
    {
    }

}
