/*
 * Keeps one persistent sound player that loads the named effects at start and plays them through
 * AudioPlayer. Each play passes an index with the name; diamond and coins share 2, and checkpoint
 * and die share 3.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;
    static string[] sounds = { "button", "impact", "diamond", "checkpoint", "coins", "die" };

    void Awake()
    {
        // The first instance survives scene loads; a later copy destroys itself.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        foreach (string sound in sounds)
        {
            AudioPlayer.Load(sound);
        }
    }

    public void PlayGameButton()
    {
        AudioPlayer.Play(0, "button");
    }

    public void PlayImpactExtend()
    {
        AudioPlayer.Play(1, "impact");
    }

    public void PlayDiamond()
    {
        AudioPlayer.Play(2, "diamond");
    }

    public void PlayCheckPoint()
    {
        AudioPlayer.Play(3, "checkpoint");
    }

    public void PlayCoins()
    {
        AudioPlayer.Play(2, "coins");
    }

    public void PlayDie()
    {
        AudioPlayer.Play(3, "die");
    }
}
