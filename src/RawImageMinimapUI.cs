/*
 * Slides a minimap panel off-screen and back with DOTween, and fades or toggles it. HideMinimap
 * records the current position, then tweens to the same point with y negated over two seconds;
 * ShowMinimap tweens back to the recorded point and hides the show button.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using DG.Tweening;

public class RawImageMinimapUI : MonoBehaviour
{
    private Vector3 minimapStartPos;
    [SerializeField] private Transform minimapParent;
    private bool isHidden = false;
    [SerializeField] private Image _ButtonShowImage;
    [SerializeField] private RawImage _MapImage;
    // Start is called before the first frame update
    void Start()
    {
        minimapStartPos = minimapParent.position;
    }

    public void ShowMinimap(){
        minimapParent.DOMove(minimapStartPos, 2f).SetEase(Ease.OutQuart);
        _ButtonShowImage.gameObject.SetActive(false);
        isHidden = false;
    }

    public void HideMinimap(){
        // Example: a panel at y 100 moves to y -100. Because the position is recorded on each
        // call, a second call while hidden records -100, moves the panel back to 100, and
        // ShowMinimap then returns it to -100.
        minimapStartPos = minimapParent.position;
        minimapParent.transform.DOMove(new Vector3(minimapStartPos.x, minimapStartPos.y * -1, minimapStartPos.z), 2f).SetEase(Ease.InQuart);
        _ButtonShowImage.gameObject.SetActive(true);
        isHidden = true;
    }

   public void SetOpacity(float value){
        // Unassigned images are skipped, so either reference may be left empty.
        if (_MapImage != null){
            Color c = _MapImage.color;
            c.a = value;
            _MapImage.color = c;
        }

        if(_ButtonShowImage != null){
            Color c = _ButtonShowImage.color;
            c.a = value;
            _ButtonShowImage.color = c;
        }
   }


    public void EnableSelf(bool on){
        minimapParent.gameObject.SetActive(on);
        if(isHidden){
            _ButtonShowImage.gameObject.SetActive(on);
        }
    }

}
