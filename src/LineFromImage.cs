/*
 * Draws a straight UI line between two points by stretching and rotating an Image. This object's
 * RectTransform acts as a pivot: it is placed at the source point and rotated toward the
 * destination. The child image's width is set to the distance, and the image is shifted half that
 * width along the pivot's local x. When the image's own pivot is centred, it therefore spans from
 * source to destination. Awake must have cached both RectTransforms before Draw is called.
 */
using UnityEngine;
using UnityEngine.UI;
public class LineFromImage : MonoBehaviour {
    public Image image;

    RectTransform _imageRectTransform;
    RectTransform _pivotRectTransform;
    void Awake(){
        _imageRectTransform = image.GetComponent<RectTransform>();
        _pivotRectTransform = gameObject.GetComponent<RectTransform>();
    }

    public Color Color{
        get{
            return image.color;
        }
        set{
            image.color = value;
        }
    }

    public float Size{ 
        get{
            return _imageRectTransform.sizeDelta.y; 
        }
        set {
            _imageRectTransform.sizeDelta = new Vector2 (_imageRectTransform.sizeDelta.x, value); 
        } 
    }

    float Width{
        set{
            _imageRectTransform.sizeDelta = new Vector2 (value, _imageRectTransform.sizeDelta.y); 
        }
        get{
            return _imageRectTransform.sizeDelta.x; 
        }
    }

    Vector2 ImageLocalPosition{
        get{
            return _imageRectTransform.localPosition; 
        }
        set{
            _imageRectTransform.localPosition = value;
        }
    }


    float ZRotation{
        get{
            return _pivotRectTransform.localRotation.z;
        }
        set{
            _pivotRectTransform.localRotation = Quaternion.Euler (0, 0, value);
        }
    }

    Vector2 PivotLocalPosition{
        get{
            return new Vector2 (_pivotRectTransform.localPosition.x, _pivotRectTransform.localPosition.y); 
        }
        set{
            _pivotRectTransform.localPosition = new Vector3 (value.x, value.y, 0); 
        }
    }

    public void Draw (Vector3 source, Vector3 destination) {
        PivotLocalPosition = new Vector2 (source.x, source.y);;

        Width = 0;
        // Resetting the width and position first makes the half-width offset start from zero
        // rather than adding to the previous Draw.
        ImageLocalPosition = Vector2.zero;

        // Only x and y count, because the points become Vector2; source (0,0) and destination
        // (30,40) give a width of 50.
        Width = Vector2.Distance (destination, source);

        // Continuing the example, the image centre moves to local x 25, so its left end sits on
        // the pivot.
        var newLocalPosition = new Vector2 (ImageLocalPosition.x + Width / 2, ImageLocalPosition.y);
        ImageLocalPosition = newLocalPosition;

        // Atan2 gives radians, and these are converted to degrees; for (30,40) the result is about
        // 53.13.
        float zRot = Mathf.Atan2 (destination.y - source.y, destination.x - source.x) * 180 / Mathf.PI;
        ZRotation = zRot;
    } 
}
