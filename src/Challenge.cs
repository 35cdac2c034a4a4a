/*
 * Popup whose description is filled on Start with the unlock value from remote config. Awake also
 * sets global physics gravity to -9.8 on the y axis.
 */
using UnityEngine;
using UnityEngine.UI;

public class Challenge : PopupUI
{
    public Text desc;


    public static Challenge instance;

    void Awake()
    {
        instance = this;
        Physics.gravity = new Vector3(0f, -9.8f, 0f);
    }

    void Start()
    {
        desc.text = LocalizationManager.instance.GetLocalizedValue("NEW_CHALLENGE_DESC").Replace("{0}", RemoteCfg.GetInt(RemoteCfg.Key.Unlock_NewChallenge).ToString());
    }

}
