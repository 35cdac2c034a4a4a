/*
 * Base class for sliding popups: enabling the object runs ShowPopup, and Close plays a sound and
 * runs HidePopup, which ends by destroying or deactivating the object. The animate mode chooses
 * between a vertical slide and a plain show with a background fade. The slide moves the child
 * named Window, or the object itself when there is none, and AUTO also closes itself after five
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupUI : MonoBehaviour
{
    public PopUpAnimate animate;

    public Image bg;

    public bool destroyOnClose;

    public float animateTime = 0.3f;

    /// <summary>
    /// Local y the window starts from and returns to; 0 is the on-screen position.
    /// </summary>
    private float moveY = 820;

    void OnEnable()
    {
        StartCoroutine(ShowPopup());
        if (animate == PopUpAnimate.AUTO) StartCoroutine(AutoClose());
    }

    IEnumerator ShowPopup()
    {
        Transform window = transform.Find("Window");

        if (animate == PopUpAnimate.TOP || animate == PopUpAnimate.AUTO)
        {
            if (window != null)
            {
                if (bg != null)
                {
                    // Alpha is reset to 0 first so the fade always starts from transparent; the
                    // non-sliding branch below fades from whatever alpha the image already has.
                    bg.canvasRenderer.SetAlpha(0);
                    bg.CrossFadeAlpha(1f, animateTime, false);
                }

                Vector3 pos = window.transform.localPosition;
                pos.y = moveY;
                window.transform.localPosition = pos;
                // iTween slides in with a fast start and slow finish over animateTime.
                iTween.MoveTo(window.gameObject, iTween.Hash("y", 0, "time", animateTime, "delay", 0f, "easetype", "easeOutExpo", "islocal", true));
            }
            else
            {
                Vector3 pos = this.gameObject.transform.localPosition;
                pos.y = moveY;
                this.gameObject.transform.localPosition = pos;
                iTween.MoveTo(this.gameObject, iTween.Hash("y", 0, "time", animateTime, "delay", 0f, "easetype", "easeOutExpo", "islocal", true));
            }        
        }
        else
        {
            if (window != null) window.gameObject.SetActive(true);
            if (bg != null) bg.CrossFadeAlpha(1f, animateTime, false);
            yield return new WaitForSeconds(animateTime);
        }        

        yield return null;
    }

    public void Close()
    {
        SoundManager.instance.PlayGameButton();
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.POPUP_CLOSE);
        StartCoroutine(HidePopup());
    }

    public IEnumerator AutoClose()
    {
        // Fixed delay of five seconds, independent of animateTime.
        yield return new WaitForSeconds(5f);
        Close();
    }

    public IEnumerator HidePopup()
    {
        Transform window = transform.Find("Window");
        if (animate == PopUpAnimate.TOP || animate == PopUpAnimate.AUTO)
        {
            if (window != null)
            {
                if (bg != null) bg.CrossFadeAlpha(0f, animateTime, false);
                iTween.MoveTo(window.gameObject, iTween.Hash("y", moveY, "time", animateTime, "delay", 0f, "easetype", "easeInExpo", "islocal", true));
                // Waits for the slide so the object is not removed mid-animation.
                yield return new WaitForSeconds(animateTime);
            }
            else
            {
                iTween.MoveTo(this.gameObject, iTween.Hash("y", moveY, "time", animateTime, "delay", 0f, "easetype", "easeInExpo", "islocal", true));
                yield return new WaitForSeconds(animateTime);
            }        
        }
        else
        {
            if (window != null) window.gameObject.SetActive(false);
            if (bg != null) bg.CrossFadeAlpha(0f, animateTime, false);
            yield return new WaitForSeconds(animateTime);
        }

        // destroyOnClose decides whether the next show needs a new instance or can reuse this one
        // by reactivating it, which reruns OnEnable.
        if (destroyOnClose) Destroy(this.gameObject);
        else gameObject.SetActive(false);        
    }
}
