/*
 * Orbits a camera rig from ControlFreak2 axis input and shifts the camera's perspective centre. In
 * each LateUpdate while StartRotation is set, horizontal input yaws rotatingObject around world
 * up. Vertical input moves this transform's local height within m_TiltMin..m_TiltMax, and then the
 * main camera is aimed at lookAt. At Start the projection matrix is rebuilt once, off-centre by
 * offsetX and offsetY.
 */
using UnityEngine;
using ControlFreak2;

public class CameraPanRotation : MonoBehaviour
{
    public Transform lookAt;
    public GameObject rotatingObject;
    public float RotationSpeed = 0.2f;
    public float m_TiltMax = 4;
    public float m_TiltMin = -1;

    string horizontalAxis = "Mouse X";
    string verticalAxis = "Mouse Y";

    Camera cam;
    float m_orbitX, m_orbitY;

    public float offsetX = 0.25f;
    public float offsetY;

    public bool StartRotation { get; set; }
    private void Awake()
    {
        cam = GetComponent<Camera>();
    }
    // Use this for initialization
    void Start()
    {
        StartRotation = true;
        SetVanishingPoint(cam, new Vector2(offsetX, offsetY));
    }

    private void LateUpdate()
    {
        if(StartRotation)
        {
            m_orbitX = GetInputForAxis(horizontalAxis) * RotationSpeed;
            // Vertical input is scaled to a quarter of the horizontal rate: axis 1 with speed 0.2
            // moves the height by 0.05 per frame.
            m_orbitY = GetInputForAxis(verticalAxis) * RotationSpeed * 0.25f;
            float y = Mathf.Clamp(transform.localPosition.y + m_orbitY, m_TiltMin, m_TiltMax);
            // Negated, so positive horizontal input turns the rig the opposite way around world Y.
            rotatingObject.transform.Rotate(0f, -m_orbitX, 0f, Space.World);
            transform.localPosition = new Vector3(
                transform.localPosition.x,
                y,
                transform.localPosition.z);
            Camera.main.transform.LookAt(lookAt);
        }
    }

    public float GetInputForAxis(string axisName)
    {
        return string.IsNullOrEmpty(axisName) ? 0f : CF2Input.GetAxis(axisName);
    }

    void SetVanishingPoint(Camera cam, Vector2 perspectiveOffset)
    {
        Matrix4x4 p = cam.projectionMatrix;
        // Recovers the near-plane view width from the current matrix, since m00 = 2*near/width;
        // prtNear likewise gets the height from m11.
        float przNear = 2 * cam.nearClipPlane / p.m00;
        float prtNear = 2 * cam.nearClipPlane / p.m11;
        // Centres the rectangle on the origin and then slides it by the offset; offsetX 0.25 moves
        // both edges 0.25 units left while keeping the width.
        float vpLeft = -przNear / 2 - perspectiveOffset.x;
        float vpRight = vpLeft + przNear;
        float vpBottom = -prtNear / 2 - perspectiveOffset.y;
        float vpTop = vpBottom + prtNear;
        cam.projectionMatrix = PerspectiveOffCenter(vpLeft, vpRight, vpBottom, vpTop, cam.nearClipPlane, cam.farClipPlane);
    }

    /// <summary>
    /// Builds an OpenGL-style off-centre perspective matrix: a and b place the centre, c and d map
    /// near..far depth, and e copies -z into w for the perspective divide.
    /// </summary>
    Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
    {
        float x = 2.0F * near / (right - left);
        float y = 2.0F * near / (top - bottom);
        float a = (right + left) / (right - left);
        float b = (top + bottom) / (top - bottom);
        float c = -(far + near) / (far - near);
        float d = -(2.0F * far * near) / (far - near);
        float e = -1.0F;
        Matrix4x4 m = new Matrix4x4();
        m[0, 0] = x;
        m[0, 1] = 0;
        m[0, 2] = a;
        m[0, 3] = 0;
        m[1, 0] = 0;
        m[1, 1] = y;
        m[1, 2] = b;
        m[1, 3] = 0;
        m[2, 0] = 0;
        m[2, 1] = 0;
        m[2, 2] = c;
        m[2, 3] = d;
        m[3, 0] = 0;
        m[3, 1] = 0;
        m[3, 2] = e;
        m[3, 3] = 0;
        return m;
    }
}
