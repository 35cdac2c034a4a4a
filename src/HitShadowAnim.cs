/*
 * Shows the object and fades its sprite's alpha from 1 to 0 over time seconds, then hides the
 * object again.
 */
using System.Collections;
using UnityEngine;

public class HitShadowAnim : MonoBehaviour
{
    public float time = 0.3f;

    public void ActiveAnim()
    {
        gameObject.SetActive(true);
        StartCoroutine(Fade());
    }

    IEnumerator Fade()
    {
        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        Color c = sr.color;
        float t = 0;
        while (t < time)
        {
            t += Time.deltaTime;
            // Alpha falls linearly: with time 0.3, at t = 0.15 it is 0.5.
            c.a = 1 - t / time;
            sr.color = c;
            yield return null;
        }
        gameObject.SetActive(false);
    }
}
