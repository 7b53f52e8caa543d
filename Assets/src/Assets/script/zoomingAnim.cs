/*
 * Plays a repeated zoom on its Animator. Once addCount has been called the requested number of
 * times, it resets the Animator and tells TutorialMain the zoom is over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class zoomingAnim : MonoBehaviour
{
    private int count;
    public int number = 1;
    private Coroutine anim;
    /// <summary>
    /// Restarting stops any running loop and resets the count, so StartAnim(3) always waits for
    /// three new addCount calls.
    /// </summary>
    public void StartAnim(int number)
    {
        this.number = number;
        count = 0;
        if (anim!=null)
        {
            StopCoroutine(anim);
        }
        anim = StartCoroutine(CoStartZooming());
    }
    private IEnumerator CoStartZooming()
    {
        Animator animator = this.gameObject.GetComponent<Animator>();
        animator.SetTrigger("zooming");
        while (count < number)
        {
            yield return new WaitForEndOfFrame();
        }
        animator.Rebind();
        TutorialMain.Instance.EndZooming();
    }
    public void addCount()
    {
        this.count += 1;
    }
}
