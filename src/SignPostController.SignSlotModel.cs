/*
 * Orders sign slot rules by ascending Priority and sign boards by ascending slot count. These
 * comparers are used to sort the slots to fill and to choose a board.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class SignPostController : MonoBehaviour
{
    public class SlotComparer : IComparer<SignSlotModel>
    {
        public int Compare(SignSlotModel x, SignSlotModel y)
        {
            return x.Priority - y.Priority;
        }
    }

    public class SignPostsSlotHolderComparer : IComparer<SignPostSlotsHolder>
    {
        public int Compare(SignPostSlotsHolder x, SignPostSlotsHolder y)
        {
            return x.Slots.Count - y.Slots.Count;
        }
    }
}
