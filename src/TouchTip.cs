/*
 * Fades the overlay, title and text in from transparent over two seconds. Three seconds after
 * enabling it shows the game-over screen and destroys itself, so each use needs a fresh instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TouchTip : MonoBehaviour {

    public Image overlay;

    public Text title;

    public Text text;

    private void OnEnable()
    {
        overlay.canvasRenderer.SetAlpha(0f);
        title.canvasRenderer.SetAlpha(0f);
        text.canvasRenderer.SetAlpha(0f);

        overlay.CrossFadeAlpha(1f, 2f, false);
        title.CrossFadeAlpha(1f, 2f, false);
        text.CrossFadeAlpha(1f, 2f, false);

        StartCoroutine(FadeCompleted());
    }

    IEnumerator FadeCompleted()
    {
        // Counts from OnEnable, so the finished fade is held for about one second.
        yield return new WaitForSeconds(3f);
        UIController.ui.gameover.SetActive(true);
        Destroy(this.gameObject);
    }
}
