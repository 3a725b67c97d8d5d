/*
 * Places a player's name label on a canvas above a target transform. SetTarget parents the label
 * to the canvas and stores the target. LateUpdate projects the target's position to screen space,
 * adds ScreenOffset and hides the label through the canvas group's alpha when the target is
 * inactive or behind the camera. When the target or the camera is gone, the label destroys itself,
 * and OnDestroy passes it to OnDestroyed subscribers.
 */
using UnityEngine;
using TMPro;

public class PlayerStats : MonoBehaviour
{
    [Tooltip("UI Text to display Player's Name")]
    public TextMeshProUGUI PlayerNameText;

    [Tooltip("Pixel offset from the player target")]
    public Vector3 ScreenOffset = new Vector3(0f, 30f, 0f);

    public string UserId;
    public string Nickname;

    float _characterControllerHeight;
    Transform _targetTransform;
    Vector3 _targetPosition;
    CanvasGroup _canvasGroup;
    Camera _mainCamera;

    /// <summary>
    /// Subscribers receive the label that is being destroyed, whatever the reason for its
    /// destruction.
    /// </summary>
    public delegate void _OnDestroyed(PlayerStats stats);
    public _OnDestroyed OnDestroyed;

    #region MonoBehaviour Messages
    void Awake()
    {
        _canvasGroup = this.GetComponent<CanvasGroup>();
    }

    void Start()
    {
        _mainCamera = Camera.main;
    }

    public void SetTarget(Canvas canvasParent, Transform target, string nickname, string userId)
    {
        Nickname = nickname;
        UserId = userId;
        transform.SetParent(canvasParent.transform);
        _targetTransform = target;
        PlayerNameText.text = Nickname;
    }

    void LateUpdate()
    {
        if (_targetTransform != null && _mainCamera != null)
        {
            if (_targetTransform.gameObject.activeInHierarchy)
            {
                var cameraTarget = _targetTransform.position - _mainCamera.transform.position;
                var dotProduct = Vector3.Dot(cameraTarget, _mainCamera.transform.forward);
                // A positive dot product means the target is in front of the camera. For a camera
                // at the origin facing +z, a target at (0, 0, -5) gives -5, so the label is
                // hidden.
                if (dotProduct > 0)
                {
                    _targetPosition = _targetTransform.position;
                    _targetPosition.y += _characterControllerHeight;
                    transform.position = Camera.main.WorldToScreenPoint(_targetPosition) + ScreenOffset;

                    // The alpha is set back to 1 only when the label was hidden, so other alpha
                    // values stay as they are.
                    if (_canvasGroup.alpha <= 0) _canvasGroup.alpha = 1f;
                }
                else
                {
                    _canvasGroup.alpha = 0;
                }
            }
            else
            {
                _canvasGroup.alpha = 0;
            }

        }
        else
        {
            // This also covers a scene with no main camera in Start, where the label is destroyed
            // on its first LateUpdate.
            Destroy(this.gameObject);
        }
    }
    #endregion

    void OnDestroy()
    {
        if (OnDestroyed != null) OnDestroyed(this);
    }
}
