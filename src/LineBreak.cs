/*
 * Checkpoint marker. When the ball passes through it, or StartHide is called, it plays a sound and
 * slides backward before hiding. isHiding stops this from running twice, and OnEnable clears it so
 * the marker can be reused.
 */
using UnityEngine;
using System.Collections;

public class LineBreak : MonoBehaviour
{

    public TextMesh text;
    Vector3 originalPosition;
    private bool isHiding;

    void Start()
    {
        originalPosition = transform.localPosition;
        GetComponent<Renderer>().sortingLayerName = "Front";
    }

    void OnEnable()
    {
        isHiding = false;
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.name == "Ball" && !isHiding)
        {
            StartCoroutine(Hide(0.5f));
            SoundManager.instance.PlayCheckPoint();
            isHiding = true;

        }
    }

    public void SetText(string str)
    {
        text.text = str;
    }

    public void StartHide()
    {
        if (!isHiding)
        {
            StartCoroutine(Hide(0.5f));
            SoundManager.instance.PlayCheckPoint();
            isHiding = true;
        }
    }

    /// <summary>
    /// Moves back at 20 units per second for the given time, about 10 units at the default, then
    /// restores the start position and deactivates.
    /// </summary>
    IEnumerator Hide(float time = 0.5f)
    {
        float t = 0;
        while (t < time)
        {
            t += Time.deltaTime;
            transform.position += Vector3.back * Time.deltaTime * 20;
            yield return null;
        }
        transform.localPosition = originalPosition;
        gameObject.SetActive(false);
    }
}
