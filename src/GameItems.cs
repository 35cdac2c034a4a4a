/*
 * Scene registry of shared effects and objects, reached through the static instance set in Awake.
 */
using UnityEngine;

public class GameItems : MonoBehaviour {
    public StarManager starManager;
    public ParticleSystem trailParticleSystem;
    public ParticleSystem brokenEffect;
    public ParticleSystem brustEffect;
    public ParticleSystem burnedEffect;
    public GameObject shadowBall;
    public GameObject diamond;
    public static GameItems instance;
    void Awake()
    {
        instance = this;
    }
}
