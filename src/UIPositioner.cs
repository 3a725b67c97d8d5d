/*
 * Moves groups of UI elements into preset layouts. Each PositionData, chosen by id, lists target
 * rects and the rects whose anchoredPosition each target should copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPositioner : MonoBehaviour
{
    public bool testRepos;
    public string testPosStr;
    public List<PositionData> positionDataList = new List<PositionData>();

    [System.Serializable]
    public class PositionData
    {
        public string id;
        public List<PositionModel> positions;
    }

    [System.Serializable]
    public class PositionModel
    {
        public RectTransform targetObj;
        public RectTransform positionObj;
    }

    public void SetPosition(string id)
    {
        //identify PositionData
        int i = 0;
        bool found = false;
        PositionData currentPosData = null;
        // The loop stops after the first match, so with duplicate ids the earliest entry wins; an
        // unknown id changes nothing.
        for (; i < positionDataList.Count && !found; i++)
        {
            currentPosData = positionDataList[i];
            if (currentPosData.id == id)
            {
                found = true;
            }
        }

        if (found)
        {
            //set position
            for (int j = 0; j < currentPosData.positions.Count; j++)
            {
                PositionModel curModel = currentPosData.positions[j];
                curModel.targetObj.anchoredPosition = curModel.positionObj.anchoredPosition;
            }
        }
    }

    void Update()
    {
        // Setting testRepos in the inspector applies testPosStr once, then clears the flag.
        if (testRepos)
        {
            SetPosition(testPosStr);
            testRepos = false;
        }
    }
}
