/*
 * Shows placeholder text in the editor, outside play mode, built from the linked SignPostText's
 * portalFrom and a tag for its sign type. Sign placement can be checked this way without running
 * the game.
 */
using TMPro;
using UnityEngine;

[ExecuteInEditMode]
public class SignPostTextPreview : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro text;
    [SerializeField]
    private SignPostText postText;

    void Update()
    {
        if (Application.isPlaying) return;

        UpdatePreview();
    }
    public void UpdatePreview() {
        if (postText.signType == SignPostController.SignType.NEXT_CITY)
        {
            text.text = postText.portalFrom + "<next city>";
        }
        else if (postText.signType == SignPostController.SignType.CURRENT_STATION)
        {
            text.text = postText.portalFrom + "<station>";
        }
    }
}
