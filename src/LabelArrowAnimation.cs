/*
 * Keeps an arrow label and an Animator's "reverse" bool in step with a single direction flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LabelArrowAnimation : MonoBehaviour
{
    public Animator animator;

    private bool reverseDirection;
    public Text arrow;

    public bool ReverseDirection
    {
        get
        {
            return this.reverseDirection;
        }
        set
        {
            // Only a real change drives the animator and rewrites the arrow text, so assigning the
            // current value again does nothing.
            if (reverseDirection != value)
            {
                reverseDirection = value;
                animator.SetBool("reverse", reverseDirection);
                SafeSet.SetText(arrow, reverseDirection ? "\uE004 " : " \uE005");
            }
        }
    }

}
