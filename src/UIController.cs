/*
 * Gives other scripts static access, through ui, to the game's panels set in the scene.
 */
using UnityEngine;

public class UIController : MonoBehaviour
{
    public static UIController ui;
    public GameObject gameui;
    public GameObject continueui;
    public GameObject gameover;
    public GameObject touchTip;
    public PauseUI pauseui;

    void Awake()
    {
        ui = this;
    }
}
