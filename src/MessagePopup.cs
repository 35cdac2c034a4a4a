/*
 * A popup with a text message. When func is 1, closing it also loads the Home scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MessagePopup : PopupUI
{
    public Text message;
    int func;

    public void Set(string msg, int setFunc)
    {
        message.text = msg;
        func = setFunc;
    }

    public new void Close()
    {
        base.Close();
        if (func == 1)
        {
            SceneManager.LoadScene("Home");
        }
    }
}
