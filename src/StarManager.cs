/*
 * Shows one, two or three collectable stars under a given transform. When they are eaten, it swaps
 * each visible star for its particle effect and reports the count to GameController. stars and
 * effects are indexed left, middle, right, and each needs at least three entries.
 */
using UnityEngine;

public class StarManager : MonoBehaviour {


    public GameObject[] stars; //left mid right
    public ParticleSystem[] effects;
    int count;
    // Use this for initialization
    void Start () {
		
	}
    /// <summary>
    /// Reparenting without keeping world position keeps the local offset under pos. One star shows
    /// only the middle; two show left and right one unit out; any other count, 0 included, shows
    /// all three 1.8 units out.
    /// </summary>
    public void SetStars(int count, Transform pos)
    {
        gameObject.SetActive(true);
        transform.SetParent(pos, false);
        this.count = count;
        if(count == 1)
        {
            stars[0].SetActive(false);
            stars[1].SetActive(true);
            stars[2].SetActive(false);
        }else if(count == 2)
        {
            stars[0].SetActive(true);
            stars[1].SetActive(false);
            stars[2].SetActive(true);
            stars[0].transform.localPosition = Vector3.left;
            stars[2].transform.localPosition = Vector3.right;
        }else
        {
            stars[0].SetActive(true);
            stars[1].SetActive(true);
            stars[2].SetActive(true);
            stars[0].transform.localPosition = Vector3.left*1.8f;
            stars[2].transform.localPosition = Vector3.right * 1.8f;
        }
    }

    public bool IsActive()
    {
        return stars[0].activeSelf || stars[1].activeSelf || stars[2].activeSelf;
    }
    /// <summary>
    /// Records count before hiding the stars. Each side effect moves to its star's position, while
    /// the middle effect keeps its own.
    /// </summary>
    public void Eat()
    {
        GameController.controller.stars = count;
        if (stars[0].activeSelf)
        {
            stars[0].SetActive(false);
            effects[0].gameObject.SetActive(true);
            effects[0].Play();
            effects[0].transform.localPosition = stars[0].transform.localPosition;
        }
        if (stars[1].activeSelf)
        {
            stars[1].SetActive(false);
            effects[1].gameObject.SetActive(true);
            effects[1].Play();
        }
        if (stars[2].activeSelf)
        {
            stars[2].SetActive(false);
            effects[2].gameObject.SetActive(true);
            effects[2].Play();
            effects[2].transform.localPosition = stars[2].transform.localPosition;
        }
    }
    public void Deactive()
    {
        stars[0].SetActive(false);
        stars[1].SetActive(false);
        stars[2].SetActive(false);
    }
}
