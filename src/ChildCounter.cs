using UnityEngine;

/// <summary>
/// Runs in the editor too, so the count updates without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class ChildCounter : MonoBehaviour
{
    public Transform trans;
    public int childs;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Shows 0 when no transform is assigned.
        if(trans != null)
        {
            childs = trans.childCount;
        }
        else
        {
            childs = 0;
        }
    }
}
