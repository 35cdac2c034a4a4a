/*
 * Drives one game tile: it picks the tile's prefab, caches its child components, applies skins or
 * colors, and animates the tile every frame. A remote config flag switches between two paths. The
 * neon path uses two stacked sprites that are crossfaded and depth-sorted; the other path tints
 * mesh materials. Make must run before SetOrdering, SetSkin, SetColor, Reset or ClearText, since
 * those read the references it caches, and Start caches the sag value and container that Update
 * uses. Update merges fly-in, side-to-side motion and a sink bounce into one position written each
 * frame.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Firebase.RemoteConfig;
using Random = System.Random;

public class Platform : MonoBehaviour
{
    bool forward;
    bool isMoving;
    float sinkTime;
    public AnimationCurve curve;
    public AnimationCurve curve_moving;
    float flyTime;
    Vector3 flyStartPosition;
    Vector3 flyEndPosition;
    [HideInInspector]
    public float center;
    [HideInInspector]
    public float distance;
    Vector3 move = new Vector3(0.1f, 0, 0);
    float currentTime;
    float movingTime;
    float sag;

    Transform container;

    public static int currentOrder = 100;

    [HideInInspector]
    public GameObject sq;
    [HideInInspector]
    public Material[] ma;
    [HideInInspector]
    public SpriteRenderer[] sr;
    [HideInInspector]
    public Platform pj;
    [HideInInspector]
    public Animator anim;
    [HideInInspector]
    public ParticleSystem ps;
    [HideInInspector]
    public ParticleSystem.EmissionModule psEmi;
    [HideInInspector]
    public ParticleSystem.MainModule psMain;
    [HideInInspector]
    public ParticleSystem.SizeOverLifetimeModule psSize;
    [HideInInspector]
    public LineBreak text;
    [HideInInspector]
    public SpriteRenderer topFire;
    [HideInInspector]
    public HitShadowAnim hitShadow;
    [HideInInspector]
    public SpriteRenderer hitShadowSprite;
    [HideInInspector]
    public ParticleSystemRenderer psRenderer;

    /// <summary>
    /// The neon flag takes priority over the theme; themes 6 and 7 share one variant and every
    /// other theme gets the default prefab.
    /// </summary>
    public static GameObject GetDefault()
    {
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            return Resources.Load<GameObject>("Platform/PlatformNew");
        }
        else if (Spawner.s.themeId == 6 || Spawner.s.themeId == 7)
        {
            return Resources.Load<GameObject>("Platform/Platform7");
        }
        else
        {
            return Resources.Load<GameObject>("Platform/Platform");
        }
    }

    /// <summary>
    /// Children are found by fixed hierarchy paths, and a missing Container/Square, PS, Perfect,
    /// Text or HitShadow makes the chained calls throw. An original tile is named after the current
    /// block count and keeps its particle modules. A clone is tagged, loses its text, particles,
    /// animator and shadow, has its collider depth cut by 0.4, and starts inactive.
    /// </summary>
    public void Make(bool isClone = false)
    {
        pj = transform.GetComponent<Platform>();
        sq = transform.Find("Container/Square").gameObject;
        ps = sq.transform.Find("PS").GetComponent<ParticleSystem>();
        psRenderer = ps.transform.GetComponent<ParticleSystemRenderer>();
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            ma = new Material[2];
            // Reading .material gives this renderer its own material instance, so later color
            // changes stay on this tile.
            ma[0] = sq.transform.Find("TOP1").GetComponent<SpriteRenderer>().material;
            ma[1] = sq.transform.Find("TOP2").GetComponent<SpriteRenderer>().material;
            sr = new SpriteRenderer[2];
            sr[0] = sq.transform.Find("TOP1").GetComponent<SpriteRenderer>();
            sr[1] = sq.transform.Find("TOP2").GetComponent<SpriteRenderer>();
        }
        else if (sq.transform.Find("Obj/Stroke") != null)
        {
            ma = sq.transform.Find("Obj/Color").GetComponent<MeshRenderer>().materials;
        }
        else
        {
            ma = sq.GetComponent<MeshRenderer>().materials;
        }
        anim = sq.transform.Find("Perfect").GetComponent<Animator>();
        text = transform.Find("Container/Text").GetComponent<LineBreak>();
        hitShadow = sq.transform.Find("HitShadow").GetComponent<HitShadowAnim>();
        hitShadowSprite = hitShadow.transform.GetComponent<SpriteRenderer>();
        if (sq.transform.Find("TOP-FIRE") != null)
        {
            topFire = sq.transform.Find("TOP-FIRE").GetComponent<SpriteRenderer>();
        }
        if (!isClone)
        {
            name = Spawner.s.blockList.Count.ToString();
            psMain = ps.main;
            psSize = ps.sizeOverLifetime;
            psEmi = ps.emission;
        }
        else
        {
            sq.tag = "BlockClone";
            if (topFire != null)
            {
                topFire.gameObject.SetActive(true);
            }
            sq.GetComponent<BoxCollider>().size -= Vector3.forward * 0.4f;
            Destroy(text.gameObject);
            Destroy(ps.gameObject);
            Destroy(anim.gameObject);
            Destroy(hitShadow.gameObject);
            // In the non-neon stroke layout, a clone's Color mesh takes the stroke material with
            // emission turned off. The array is then re-read so that SetColor tints this new
            // material.
            if (sq.transform.Find("Obj/Stroke") != null && !RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
            {
                sq.transform.Find("Obj/Stroke").gameObject.SetActive(false);
                sq.transform.Find("Obj/Color").GetComponent<MeshRenderer>().material = sq.transform.Find("Obj/Stroke").GetComponent<MeshRenderer>().material;
                sq.transform.Find("Obj/Color").GetComponent<MeshRenderer>().material.DisableKeyword("_EMISSION");
                ma = sq.transform.Find("Obj/Color").GetComponent<MeshRenderer>().materials;
            }
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each neon call steps the shared static order down by 2 and wraps to 100 once it drops below
    /// 50; TOP2 always sits one above TOP1. Example: from 52 the tile gets 50/51, and the next call
    /// wraps to 100/101. A clone's base sprite is pinned at 49, below that range.
    /// </summary>
    public void SetOrdering(bool isClone = false)
    {
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            currentOrder -= 2;
            if (currentOrder < 50)
            {
                currentOrder = 100;
            }
            sr[0].sortingOrder = currentOrder;
            sr[1].sortingOrder = currentOrder + 1;
            if (isClone) sr[0].sortingOrder = 49;
        }
    }

    /// <summary>
    /// With id 0, the base sprite changes only while the overlay sprite is hidden; any other id
    /// loads the overlay and shows it, ready for SwitchColor.
    /// </summary>
    public void SetSkin(SkinSet skin, int id = 0)
    {
        if (!RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            for (int i = 0; i < ma.Length; i++)
            {
                ma[i].color = skin.blockColor;
            }
        }
        else
        {
            if (id == 0)
            {
                if (!sr[1].gameObject.activeSelf)
                {
                    sr[0].sprite = skin.blockSprite;
                }
            }
            else
            {
                sr[1].sprite = skin.blockSprite;
                sr[1].gameObject.SetActive(true);
            }
            if (hitShadowSprite != null) hitShadowSprite.sprite = skin.shadowSprite;
            if (psRenderer != null) psRenderer.material.SetTexture("_MainTex", skin.psTexture);
        }
    }

    /// <summary>
    /// Ends a crossfade by promoting the overlay sprite to the base, restoring full opacity and
    /// hiding the overlay; sr is only filled in neon mode.
    /// </summary>
    public void Reset()
    {
        sr[0].sprite = sr[1].sprite;
        Color c = Color.white;
        c.a = 1;
        sr[0].color = c;
        sr[1].gameObject.SetActive(false);
    }

    /// <summary>
    /// At t=0 only the base sprite shows and at t=1 only the overlay; t=0.25 gives alphas of 0.75
    /// and 0.25.
    /// </summary>
    public void SwitchColor(float t)
    {
        Color c = Color.white;
        c.a = 1 - t;
        sr[0].color = c;
        c.a = t;
        sr[1].color = c;
    }

    public void SetColor(Color c)
    {
        if (!RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            for (int i = 0; i < ma.Length; i++)
            {
                ma[i].color = c;
            }
        }
    }

    /// <summary>
    /// Returns black when the material array is empty.
    /// </summary>
    public Color GetColor()
    {
        if (ma.Length > 0)
        {
            return ma[0].color;
        }
        return Color.black;
    }

    void Start()
    {
        sag = RemoteCfg.GetFloat(RemoteCfg.Key.Block_Sag);
        container = transform.Find("Container");
    }

    /// <summary>
    /// The phase starts at a random point in [0,1]. The sweep time is divided by the ball's time
    /// scale, so a higher scale gives faster sweeps. When the tile is moving, x is placed on the
    /// curve at that phase at once rather than on the next frame.
    /// </summary>
    public void Moving(bool isMoving, bool forward = false, bool isPingPong = false)
    {
        this.isMoving = isMoving;
        this.forward = forward;
        currentTime = UnityEngine.Random.Range(0f, 100f) / 100f;
        movingTime = RemoteCfg.GetFloat(RemoteCfg.Key.Block_MovingTime) / Ball.b.timeScale;
        center = 0f;
        distance = RemoteCfg.GetFloat(RemoteCfg.Key.Block_MaxDistance);
        if (isMoving)
        {
            Vector3 tempPos = transform.position;
            tempPos.x = curve_moving.Evaluate(currentTime) * distance + center;
            transform.position = tempPos;
        }
    }

    void Update()
    {
        // Animation stops whenever Time.timeScale is not exactly 1.
        if (!Mathf.Approximately(Time.timeScale, 1f)) return;
        Vector3 realMove = transform.position;
        // Fly takes priority: flyTime counts down at 3 per second for theme 77 and 5 otherwise,
        // offsetting the tile 10 down or 40 forward scaled by the default curve. On the frame it
        // goes negative, the tile snaps exactly to flyEndPosition.
        if (flyTime > 0f)
        {
            if (Spawner.s.themeId == 77)
            {
                flyTime -= Time.deltaTime * 3f;
                realMove = flyEndPosition + Vector3.down * 10 * Configuration.instance.defaultCurve.Evaluate(flyTime);
            }
            else
            {
                flyTime -= Time.deltaTime * 5f;
                realMove = flyEndPosition + Vector3.forward * 40 * Configuration.instance.defaultCurve.Evaluate(flyTime);
            }
        }
        else if (flyTime < 0f)
        {
            realMove = flyEndPosition;
            flyTime = 0f;
        }
        else
        {
            if (isMoving)
            {
                // Direction flips only after the phase has passed 1 or 0, so it can overshoot by
                // one frame's step. The backward leg uses the mirrored curve: at phase 0.75, x =
                // -curve(0.25)*distance + center.
                if (forward && currentTime > 1f)
                {
                    forward = false;
                }
                else if (!forward && currentTime < 0f)
                {
                    forward = true;
                }
                if (forward)
                {
                    currentTime += Time.deltaTime / movingTime;
                    realMove.x = curve_moving.Evaluate(currentTime) * distance + center;
                }
                else
                {
                    currentTime -= Time.deltaTime / movingTime;
                    realMove.x = -1 * curve_moving.Evaluate(1 - currentTime) * distance + center;
                }
            }
            // The sink counts down at 7 per second, about 1/7 s in all, with y set to curve times
            // sag; y is not restored afterwards, so it keeps its last evaluated value.
            if (sinkTime > 0f)
            {
                sinkTime -= Time.deltaTime * 7f;
                realMove.y = curve.Evaluate(sinkTime) * sag;
            }
        }
        // Lerp clamps its t, so z scale runs from 1 to 2 as the tile goes from 10 to 55 units
        // ahead of the camera; at 32.5 ahead, t=0.5 gives 1.5. The container z offset runs from 0
        // to 5 the same way, but uses the new position.
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            transform.localScale = Util.SetPositionZ(transform.localScale, Mathf.Lerp(1f, 2f, (transform.position.z - 10 - Camera.main.transform.position.z) / 45));
            container.localPosition = Util.SetPositionZ(container.localPosition, Mathf.Lerp(0, 5, (realMove.z - 10 - Camera.main.transform.position.z) / 45));
        }
        transform.position = realMove;
    }

    public void SinkEffect()
    {
        sinkTime = 1;
    }

    /// <summary>
    /// Only during live play: the current position is stored as the target, and the tile jumps 10
    /// down for theme 77 or 50 forward otherwise, so that Update can fly it back.
    /// </summary>
    public void FlyEffect()
    {
        if (GameController.controller.game == GameStatus.LIVE)
        {
            flyTime = 1;
            flyEndPosition = transform.position;
            if (Spawner.s.themeId == 77)
            {
                transform.position += Vector3.down * 10;
            }
            else
            {
                transform.position += Vector3.forward * 50;
            }
        }
    }

    public void ClearText()
    {
        text.gameObject.SetActive(false);
        // The square takes the spawner's current block scale.
        sq.transform.localScale = Spawner.s.blockScaleCurrent;
        anim.gameObject.SetActive(true);
    }

    /// <summary>
    /// For 0.3 s the tile moves 40 units per second downward in theme 0, or 30 per second backward
    /// otherwise, and is then deactivated.
    /// </summary>
    public IEnumerator Hide()
    {
        float t = 0;
        float time = 0.3f;
        while(t < time)
        {
            t += Time.deltaTime;
            if (Spawner.s.themeId == 0)
            {
                transform.position += Vector3.down * Time.deltaTime * 40;
            }
            else
            {
                transform.position += Vector3.back * Time.deltaTime * 30;
            }
            yield return null;
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Clearing both timers stops a re-enabled tile from resuming a fly or sink.
    /// </summary>
    void OnDisable()
    {
        sinkTime = 0;
        flyTime = 0;
    }
}
