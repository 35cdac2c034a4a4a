/*
 * Lays out a rhythm-game track of platforms timed to a song's beat or note times, recycles a fixed
 * pool of platforms ahead of the ball, and drives the music, backgrounds and hit effects. Awake
 * reads remote tuning values, prunes and pads the note list, and builds a main block pool plus,
 * for new challenges, a clone pool used to fill extra grid lanes. gamePrepare or gameContinue
 * resets counters and calls ResetGame, whose generate call spawns every main block once. After
 * that, HitByColector respawns a collected block further ahead. The shared spawnCount sets each
 * block's distance, lateral offset, milestone labels and stars, while onGame switches layout modes
 * and starts background fades as spawnCount crosses interval boundaries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Spawner : MonoBehaviour, GameSubscriber
{
    /// <summary>
    /// World z distance between consecutive ground segments when ResetGame lays them out end to
    /// end.
    /// </summary>
    public static float groundPathLength = 40;

    public GameObject trees, followCamera;
    /// <summary>
    /// Static instance assigned in Awake so other scripts can reach the spawner.
    /// </summary>
    public static Spawner s;
    /// <summary>
    /// jumpTime is 60 divided by bmp, so a bmp of 120 gives 0.5; it is the default gap between
    /// jumps when no note list is loaded.
    /// </summary>
    [HideInInspector] public float bmp, jumpTime;
    /// <summary>
    /// Song time of the first jump; it is the origin for block z positions and the fresh-start
    /// music position.
    /// </summary>
    private float delayTime;
    /// <summary>
    /// Clone pool size, 2 * blockTotal + 2 (22 for a blockTotal of 10), or zero when no new
    /// challenge is active.
    /// </summary>
    private int cloneTotal;
    public List<Platform> blockList;
    private List<Platform> cloneList;
    /// <summary>
    /// Last lateral offset chosen after the first three spawns; Spawn reads it to mirror the next
    /// offset.
    /// </summary>
    private float prevPosX;
    /// <summary>
    /// Playable music length after delayTime; gamePrepare divides it by jumpTime to estimate the
    /// block count when there are no notes.
    /// </summary>
    [HideInInspector] public float fullTime;
    [HideInInspector] public Vector3 blockPosition;
    /// <summary>
    /// Base tile scale taken from the first block; generate restores it on every reset.
    /// </summary>
    private Vector3 blockScale;
    /// <summary>
    /// Running target scale updated by UpdateBlockSize and reset to blockScale in ResetGame.
    /// </summary>
    [HideInInspector] public Vector3 blockScaleCurrent;
    private GameObject cloneTrees;
    /// <summary>
    /// Its x becomes a width cap in Awake; main blocks whose scale x has reached it are skipped by
    /// UpdateBlockSize.
    /// </summary>
    private Vector3 scaleTextSize = new Vector3(16, 0.6f, 4);


    [HideInInspector]
    public float savedMusicTime = 0;
    public SkinSet[] skinSet;
    /// <summary>
    /// True while BackgroundTransition runs, so onGame does not start a second fade on top of it.
    /// </summary>
    private bool onTransition;
    /// <summary>
    /// Selected theme for the song; ids 4 and 5 tint tree sprites, and 6 and 7 change darkening
    /// amounts and fade speed.
    /// </summary>
    [HideInInspector] public int themeId;
    /// <summary>
    /// Index into skinSet and colorSub for the background currently shown or being faded to.
    /// </summary>
    private int currentBg;
    /// <summary>
    /// z of the most recently hit block; during a fade, only blocks beyond it are recolored, so
    /// blocks already landed on keep their darkened color.
    /// </summary>
    private float burnPosition;
    public Item song;
    public Color[] colorSub;
    public Image coloryImage;
    /// <summary>
    /// Tree sprites that follow the colorSub tint, collected only for themes 4 and 5.
    /// </summary>
    private List<SpriteRenderer> colorySprites = new List<SpriteRenderer>();
    /// <summary>
    /// Handle to the running fade so ResetBlock can stop it part way through.
    /// </summary>
    private Coroutine bgCoroutine;
    /// <summary>
    /// When true, onGame can enter the GRID2 and GRID3 modes and Awake builds the clone pool.
    /// </summary>
    private bool isNewChallenge;

    /// <summary>
    /// Layout mode chosen by onGame and read by Spawn and GetMapPositions.
    /// </summary>
    private GAME_PLAY gamePlay;
    int blockTotal;
    private List<int> parts = new List<int>();
    public List<MeshRenderer> groundParts;
    /// <summary>
    /// Index in the note list of the note that the current jump ends on.
    /// </summary>
    [HideInInspector] public int currentJumpNote;
    /// <summary>
    /// Gap between the first two kept notes; used as the jump time for index 0 and as a z offset in
    /// Spawn.
    /// </summary>
    private float firstJumpTime;
    /// <summary>
    /// spawnCount at which the new-highscore label appears; it starts at the stored best score.
    /// </summary>
    int highScoreTrigger;
    /// <summary>
    /// Estimated spawn count of the song's end; each of its multiples marks a new round.
    /// </summary>
    int endlessTrigger;
    /// <summary>
    /// Four spawn counts for the 20%, 40%, 60% and 80% labels, matched by index to percentStrings.
    /// </summary>
    List<int> percentTrigger;
    private Vector3 textPosition = new Vector3(0, 2f, 0.5f);
    /// <summary>
    /// Three spawn counts at which stars one, two and three are placed.
    /// </summary>
    private List<int> starsTrigger;
    /// <summary>
    /// Black fire tint whose alpha is set on each hit, 0.3 normally and 0.7 in endless mode.
    /// </summary>
    private Color fireColor = Color.black;
    private string[] percentStrings = new string[]{ "20%", "40%", "60%", "80%" };
    /// <summary>
    /// Min and max lateral offsets, stored as [min, max], for the four difficulty stages used by
    /// GetMapPositions.
    /// </summary>
    private float[] distance_MinMax1;
    private float[] distance_MinMax2;
    private float[] distance_MinMax3;
    private float[] distance_MinMax4;
    /// <summary>
    /// Number of spawns so far minus one; -1 means nothing has been spawned, so the first Spawn
    /// places block 0.
    /// </summary>
    int spawnCount = -1;
    public SpriteRenderer roadOverlay;
    private bool isLocalSong;
    /// <summary>
    /// Transforms of spawned blocks in spawn order, filled only in auto-play.
    /// </summary>
    public Queue<Transform> blockQueue = new Queue<Transform>();


    private void Awake()
    {
        s = this;
        // Each remote string is split on ':' into [min, max]; the literal arrays are passed as
        // defaults, so the stages step from 1..2 up to 1..5.
        distance_MinMax1 = RemoteCfg.GetFloatArray(RemoteCfg.Key.Distance_MinMax1, ':', new float[]{1f, 2f});
        distance_MinMax2 = RemoteCfg.GetFloatArray(RemoteCfg.Key.Distance_MinMax2, ':', new float[]{1f, 3f});
        distance_MinMax3 = RemoteCfg.GetFloatArray(RemoteCfg.Key.Distance_MinMax3, ':', new float[]{1f, 4f});
        distance_MinMax4 = RemoteCfg.GetFloatArray(RemoteCfg.Key.Distance_MinMax4, ':', new float[]{1f, 5f});
        song = CoreData.instance.GetCurrentSong();
        themeId = CoreData.GetSelectedTheme(song.path);
        isLocalSong = RemoteFilesData.instance.IsLocalSong(song.path);
        blockTotal = RemoteCfg.GetInt(RemoteCfg.Key.Block_Total);
        // Two clones per main block plus two spare, because a GRID3 spawn takes up to two clones
        // and clones stay active until hidden.
        cloneTotal = blockTotal*2 + 2;
        bmp = song.bmp;
        delayTime = song.startTime;
        isNewChallenge = CoreData.CheckNewChallenge();
        // cloneTotal is set before the OPEN-song check below, so an OPEN non-local song still
        // builds clones but never enters grid modes.
        if (!isNewChallenge) cloneTotal = 0;
        if (song.type == SONGTYPE.OPEN.ToString() && !isLocalSong) isNewChallenge = false;
        jumpTime = 60 / bmp;
        // With a note list, block spacing follows the note times; otherwise it follows a fixed
        // beat.
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            float prevNoteTime = 0;
            for (int i = 0; i < RemoteFilesData.instance.noteDatas.Count; i++)
            {
                // Drops notes closer than 60% of a beat to the last kept note. For example, with
                // jumpTime 0.5, a note 0.25 s after the kept one is removed. i-- re-checks the
                // element that shifted into the slot. Nothing is removed while prevNoteTime is
                // still 0.
                if (prevNoteTime > 0 && (RemoteFilesData.instance.noteDatas[i].timeAppear - prevNoteTime) < jumpTime*0.6f)
                {
                    RemoteFilesData.instance.noteDatas.RemoveAt(i);
                    i--;
                }
                else
                {
                    prevNoteTime = RemoteFilesData.instance.noteDatas[i].timeAppear;
                }
                
            }
            // Gap between the first two surviving notes, reused for the lead-in note and the
            // trailing notes.
            firstJumpTime = RemoteFilesData.instance.noteDatas[1].timeAppear - RemoteFilesData.instance.noteDatas[0].timeAppear;
            // Adds a lead-in note one gap before the first note, only if that time is still
            // positive. nodeID -1 marks added notes, which Spawn keeps centered.
            float startNode = RemoteFilesData.instance.noteDatas[0].timeAppear - firstJumpTime;
            if (startNode > 0)
            {
                Evvezo.Data.NoteData nData = new Evvezo.Data.NoteData();
                nData.timeAppear = startNode;
                nData.nodeID = -1;
                RemoteFilesData.instance.noteDatas.Insert(0, nData);
            }
            // The first note's time, whether real or added, becomes the start time for z positions
            // and music.
            delayTime = RemoteFilesData.instance.noteDatas[0].timeAppear;
            // Appends three centered notes spaced by firstJumpTime after the last one. For
            // example, a last note at 60.0 with a gap of 0.5 adds 60.5, 61.0 and 61.5.
            for (int i = 3; i > 0; i--)
            {
                Evvezo.Data.NoteData nData = new Evvezo.Data.NoteData();
                nData.timeAppear = RemoteFilesData.instance.noteDatas[RemoteFilesData.instance.noteDatas.Count - 1].timeAppear + firstJumpTime;
                nData.nodeID = -1;
                RemoteFilesData.instance.noteDatas.Add(nData);
            }
            
        }
        else
        {
            // Without notes, starts one beat earlier when the song's start time is larger than a
            // beat.
            if (delayTime > jumpTime)
            {
                delayTime -= jumpTime;
            }
        }

        

        GameObject default_obj = Platform.GetDefault();
        
        blockList = new List<Platform>();
        cloneList = new List<Platform>();
        for (int i = 0; i < blockTotal; i++)
        {
            Platform platform = Instantiate(default_obj).transform.GetComponent<Platform>();
            // Make(false) builds a main block and Make(true) a clone; clones also get
            // SetOrdering(true), which Spawn resets to false on main blocks.
            platform.Make(false);
            blockList.Add(platform);
        }
        for (int i = 0; i < cloneTotal; i++)
        {
            Platform platform = Instantiate(default_obj).transform.GetComponent<Platform>();
            platform.Make(true);
	        platform.SetOrdering(true);

            cloneList.Add(platform);
        }

        blockScale = blockList[0].sq.transform.localScale;
        blockPosition = default_obj.transform.position;

        // Width cap is the largest configured distance plus the base tile width.
        scaleTextSize.x = RemoteCfg.GetFloat(RemoteCfg.Key.Block_MaxDistance) + blockList[0].sq.transform.localScale.x;
        scaleTextSize.y = blockList[0].sq.transform.localScale.y;
        // Time covered by blockTotal - 2 beats; each song-third mark below is paired with a mark
        // that much earlier.
        float blocksAheadTime = jumpTime*(blockTotal - 2);
        fullTime = SuperpoweredSDK.instance.musicLength - delayTime;
        parts.Add((int) (SuperpoweredSDK.instance.musicLength/3f - blocksAheadTime));
        parts.Add((int) (SuperpoweredSDK.instance.musicLength/3f));
        parts.Add((int) (SuperpoweredSDK.instance.musicLength*2.0f/3.0f - blocksAheadTime));
        parts.Add((int) (SuperpoweredSDK.instance.musicLength*2.0f/3.0f));
        parts.Add((int) (SuperpoweredSDK.instance.musicLength - blocksAheadTime));
        parts.Add((int) SuperpoweredSDK.instance.musicLength);
    }

    void Start()
    {
        GameController.controller.addSubcriber(this);
    }

    /// <summary>
    /// Returns the duration of the next jump. With count true, it first advances currentJumpNote
    /// and wraps to 0 past the last note. Index 0 uses firstJumpTime because it has no previous
    /// note; otherwise it is the difference of consecutive note times. For example, notes 1.0, 1.5
    /// and 2.2 with the index moving from 1 to 2 give 0.7. Without notes it returns the beat field.
    /// </summary>
    public float GetCurrentJumpTime(bool count = true)
    {
        // This local shadows the field, which is read below as this.jumpTime.
        float jumpTime = 0;
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            if (count)
            {
                currentJumpNote ++;
                if (currentJumpNote >= RemoteFilesData.instance.noteDatas.Count)
                {
                    currentJumpNote = 0;
                }
            }
            if (currentJumpNote == 0)
            {
                jumpTime = firstJumpTime;
            }
            else
            {
                jumpTime = RemoteFilesData.instance.noteDatas[currentJumpNote].timeAppear - RemoteFilesData.instance.noteDatas[currentJumpNote - 1].timeAppear;
            }
            // A wrap back to note 1 after more than Block_Total spawns means the note list has
            // been run through once, so the ball enters endless mode.
            if (count && spawnCount > RemoteCfg.GetInt(RemoteCfg.Key.Block_Total) && currentJumpNote == 1)
            {
                Ball.b.SetEndlessMode();
            }
        }
        else
        {
            jumpTime = this.jumpTime;
        }
        return jumpTime;
    }

    /// <summary>
    /// Steps the note index back one, stopping at 0.
    /// </summary>
    public void DecreaseJumpNote()
    {
        if (currentJumpNote > 0)
        {
            currentJumpNote --;
        }
    }

    /// <summary>
    /// Chooses lateral offsets by difficulty stage, where the stage is spawnCount /
    /// Distance_Interval. Stages 0 to 2 use arrays 1 to 3, and stage 3 or higher, or endless mode,
    /// uses array 4. For example, an interval of 20 and a spawnCount of 45 give stage 2, which uses
    /// distance_MinMax3. Integer division makes spawnCount -1 fall in stage 0.
    /// </summary>
    private float[] GetMapPositions()
    {
        int intervalNum = spawnCount / RemoteCfg.GetInt(RemoteCfg.Key.Distance_Interval);
        float second = 0;
        float first = 0;
        if (intervalNum >= 3 || Ball.b.endlessMode > 0)
        {
            second = distance_MinMax4[1];
            first = distance_MinMax4[0];
        }
        else if (intervalNum == 0)
        {
            second = distance_MinMax1[1];
            first = distance_MinMax1[0];

        }
        else if (intervalNum == 1)
        {
            second = distance_MinMax2[1];
            first = distance_MinMax2[0];
        }
        else if (intervalNum == 2)
        {
            second = distance_MinMax3[1];
            first = distance_MinMax3[0];
        }


        // Normal mode returns 14 values: 0, five steps from min toward max, and then max eight
        // times, so a uniform pick lands on max 8 times in 14. With min 1 and max 5 the steps are
        // 1, 1.8, 2.6, 3.4 and 4.2.
        if(gamePlay == GAME_PLAY.NORMAL)
            return new float[]{0, //relax
                            first,  //L1
                            first + (1f/5f * (second - first)), //L2
                            first + (2f/5f * (second - first)), //L3
                            first + (3f/5f * (second - first)), //L4
                            first + (4f/5f * (second - first)), //L5
                            second, second, second, second, second, second, second, second};
        else
        {
            // Grid mode returns three lanes. The outer lane offset is pushed above Block_MaxSize,
            // the scale cap used in UpdateBlockSize, so lanes are spaced beyond the largest tile
            // width.
            if (second <= RemoteCfg.GetFloat(RemoteCfg.Key.Block_MaxSize))
            {
                second = RemoteCfg.GetFloat(RemoteCfg.Key.Block_MaxSize) + 0.1f;
            }
            return new float[]{-second, 0, second};
        }
        
    }

    /// <summary>
    /// Moves a block to the next track slot. It computes z from the note time or a fixed span,
    /// chooses x from GetMapPositions, and handles milestone labels, stars and the diamond. It then
    /// sets the skin and motion, and in grid modes places clones on the other lanes. Every call
    /// advances spawnCount, so the call order sets the layout.
    /// </summary>
    public void Spawn(Platform bl)
    {
        float[] map_position = GetMapPositions();
        int positionIndex = 0;
        float z = bl.transform.position.z;
        float x = 0;

        spawnCount ++;
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            // Past the end of the note list, the note index wraps with modulo and each full lap
            // adds the distance of the last note. For example, with 100 notes a spawnCount of 105
            // uses note 5 plus one lap.
            if (spawnCount >= RemoteFilesData.instance.noteDatas.Count)
            {
                z = Ball.b.GetBalLSpeed() * (RemoteFilesData.instance.noteDatas[spawnCount % RemoteFilesData.instance.noteDatas.Count].timeAppear + firstJumpTime - delayTime);
                z += (spawnCount / RemoteFilesData.instance.noteDatas.Count) * Ball.b.GetBalLSpeed() * (RemoteFilesData.instance.noteDatas[RemoteFilesData.instance.noteDatas.Count - 1].timeAppear + firstJumpTime - delayTime);
            }
            else
            {
                z = Ball.b.GetBalLSpeed() * (RemoteFilesData.instance.noteDatas[spawnCount].timeAppear + firstJumpTime - delayTime);
            }
           
        }
        else
        {
            // Without notes, blocks are spaced evenly by Block_Span.
            z = RemoteCfg.GetFloat(RemoteCfg.Key.Block_Span) * spawnCount;
        }
        
        // The first three spawns, 0 to 2, stay centered so the run starts straight.
        if (spawnCount <= 2)
        {
            x = 0;
        }
        else
        {
            if (spawnCount == 3)
            {
                // Spawn 3 picks one of the last two entries: max in normal mode, or lanes 0 and
                // second in grid mode.
                positionIndex = Random.Range(map_position.Length - 2, map_position.Length);
            }
            else
            {
                positionIndex = Random.Range(0, map_position.Length);
            }

            // When both the previous and new offsets are to the right, there is a 7 in 8 chance of
            // mirroring to the left, so consecutive blocks tend to zigzag.
            if (prevPosX > 0 && map_position[positionIndex] > 0 && Random.Range(0, 8) != 0)
            {
                x = -map_position[positionIndex];
            }
            else
            {
                x = map_position[positionIndex];
            }
            prevPosX = x;
        }

        // Added notes, marked nodeID -1, are always centered.
        if (RemoteFilesData.instance.noteDatas.Count > 0 && RemoteFilesData.instance.noteDatas[spawnCount % RemoteFilesData.instance.noteDatas.Count].nodeID == -1)
        {
            x = 0;
        }


        // Moving blocks need a non-OPEN or local song and normal mode. They also need either
        // endless mode, or Block_EndlessMovingOnly set to 0. After UpSpeedScore spawns, each block
        // then has a 1 in 10 chance to move.
        bool isMoving = false;
        bool isEaseOut = Random.Range(0, 2) == 0;
        if (song.type != SONGTYPE.OPEN.ToString() || isLocalSong)
        {
            if (gamePlay == GAME_PLAY.NORMAL)
            {
                if (Ball.b.endlessMode > 0 || (Ball.b.endlessMode == 0 && RemoteCfg.GetInt(RemoteCfg.Key.Block_EndlessMovingOnly) == 0))
                {
                    isMoving = (Random.Range(0, 10) == 0 && spawnCount > RemoteCfg.GetInt(RemoteCfg.Key.UpSpeedScore));
                }
            }
        }

        bool notSpawn = false;
        bool isActiveText = false;
        // Labels appear only after the first pass over the pool, so the initial generate places
        // none.
        if (spawnCount > blockList.Count)
        {
            // At each multiple of endlessTrigger, the first shows the localized endless label and
            // later ones show a round number. For example, an endlessTrigger of 200 and a
            // spawnCount of 600 give "Round 3".
            if (spawnCount % endlessTrigger == 0)
            {
                if (spawnCount / endlessTrigger == 1)
                {
                    bl.text.SetText(LocalizationManager.instance.GetLocalizedValue("ENDLESS_MODE"));
                }
                else
                {
                    bl.text.SetText("Round " + (spawnCount / endlessTrigger).ToString());
                }
                bl.text.text.fontSize = 40;
                isActiveText = true;
                notSpawn = true;
            }
            if (spawnCount == highScoreTrigger)
            {
                if (!isActiveText)
                {
                    bl.text.SetText(LocalizationManager.instance.GetLocalizedValue("NEW_HIGHSCORE"));
                    bl.text.text.fontSize = 40;
                    isActiveText = true; 
                    notSpawn = true;
                }
                else
                {
                    // This block already carries a label, so the trigger moves to the next spawn
                    // count and that block shows it instead. The percent and star triggers below
                    // do the same.
                    highScoreTrigger ++;
                }
            }
            
            if (percentTrigger.Contains(spawnCount) && spawnCount < endlessTrigger)
            {
                if (!isActiveText)
                {
                    bl.text.SetText(percentStrings[percentTrigger.IndexOf(spawnCount)]);
                    bl.text.text.fontSize = 48;
                    isActiveText = true; 
                    notSpawn = true;
                }
                else
                {
                    percentTrigger[percentTrigger.IndexOf(spawnCount)] ++;
                }
            }
        }
        
        // Stars are not limited to after the first pool pass. The star number is index + 1, and
        // the star is attached under the block's parent.
        if (starsTrigger.Contains(spawnCount) && spawnCount < endlessTrigger)
        {
            if (!isActiveText)
            {
                GameItems.instance.starManager.SetStars(starsTrigger.IndexOf(spawnCount) + 1, bl.sq.transform.parent);
                isActiveText = true;
            }
            else
            {
                starsTrigger[starsTrigger.IndexOf(spawnCount)] ++;
            }
        }

        // Labelled and star blocks are centered and kept still, but only text labels turn the text
        // object on.
        if (isActiveText)
        {
            if (notSpawn)
            {
                bl.text.gameObject.SetActive(true);
            }
            x = 0;
            isMoving = false;
            bl.text.transform.localPosition = textPosition;
            bl.transform.position = new Vector3(x, bl.transform.position.y, z);
        }
        else
        {
            bl.ClearText();
            bl.transform.position = new Vector3(x, bl.transform.position.y, z);
        }

        if (spawnCount > blockList.Count)
        {
            if (!isActiveText)
            {
                // Only unlabelled blocks after the first pass can carry the diamond, and only
                // while it is hidden. The chance is 1 in N, where N is Diamond_SpawnRate times
                // timeScale truncated. For example, N = 20 gives 1/20; N of 1 or less cannot roll
                // a 1.
                if (!GameItems.instance.diamond.activeSelf && Random.Range(0, (int)(RemoteCfg.GetInt(RemoteCfg.Key.Diamond_SpawnRate) * Ball.b.timeScale)) == 1)
                {
                    GameItems.instance.diamond.SetActive(true);
                    GameItems.instance.diamond.transform.SetParent(bl.sq.transform.parent, false);
                }
            }
        }
        else
        {
            GameItems.instance.diamond.SetActive(false);  
        }

        bl.SetSkin(skinSet[currentBg], 0);
        bl.pj.Moving(isMoving, isEaseOut, gamePlay != GAME_PLAY.NORMAL);

        if (gamePlay == GAME_PLAY.GRID3 && !isActiveText)
        {
            
            // GRID3 puts one idle clone on each lane other than the block's own x, so all three
            // lanes hold a tile at this z.
            for (int i = 0; i < map_position.Length; i++)
            {
                if (Mathf.Approximately(x, map_position[i])) continue;
                for (int j = 0; j < cloneList.Count; j++)
                {
                    if (cloneList[j].gameObject.activeSelf) continue;
                    var position_clone = new Vector3(x, bl.transform.position.y, z);
                    position_clone.x = map_position[i];
                    cloneList[j].transform.position = position_clone;
                    cloneList[j].gameObject.SetActive(true);
                    cloneList[j].pj.Moving(isMoving, isEaseOut, gamePlay != GAME_PLAY.NORMAL);
                    cloneList[j].pj.FlyEffect();
                    break;
                }
            }

        }
        else if (gamePlay == GAME_PLAY.GRID2 && !isActiveText)
        {
            // GRID2 finds the block's lane, defaulting to index 0. An outer lane gets a clone in
            // the center, and the center lane gets a clone on a random outer lane.
            var mapIndex = 0;
            for (int i = 0; i < map_position.Length; i++)
            {
                if (Mathf.Approximately(x, map_position[i]))
                {
                    mapIndex = i;
                    break;
                }
            }
            for (int j = 0; j < cloneList.Count; j++)
            {
                if (cloneList[j].gameObject.activeSelf) continue;
                
                var position_clone = new Vector3(x, bl.transform.position.y, z);
                if (mapIndex == 0 || mapIndex == 2)
                {
                    position_clone.x = map_position[1];
                }
                else
                {
                    if (Random.Range(0, 2) == 0)
                    {
                        position_clone.x = map_position[0];
                    }
                    else
                    {
                        position_clone.x = map_position[2];
                    }    
                    
                }

                // Clones share the block's z, which Hit uses to find and hide them.
                cloneList[j].transform.position = position_clone;
                cloneList[j].gameObject.SetActive(true);
                cloneList[j].pj.Moving(isMoving, isEaseOut, gamePlay != GAME_PLAY.NORMAL);
                cloneList[j].pj.FlyEffect();
                break;
            }
        }
        
        bl.pj.FlyEffect();

        
        // Clears hit visuals left from the block's previous use before it is reused.
        if (bl.topFire != null) bl.topFire.gameObject.SetActive(false);
        bl.hitShadow.gameObject.SetActive(false);
        bl.SetOrdering(false);
        // In auto-play, records blocks in the order the ball will reach them.
        if(Configuration.instance.isAutoPlay) blockQueue.Enqueue(bl.transform);
    }

    /// <summary>
    /// Restores each main block to the base scale and spawns them in pool order, giving consecutive
    /// spawnCounts. Clones are rescaled but not placed here.
    /// </summary>
    public void generate()
    {
        for (int i = 0; i < blockList.Count; i++)
        {
            Platform platform = blockList[i];
            platform.sq.transform.localScale = blockScale;
            this.Spawn(platform);
        }
        for (int i = 0; i < cloneList.Count; i++)
        {
            cloneList[i].sq.transform.localScale = blockScale;
        }
    }

    public void gameStart()
    {
        // After a replay, music resumes from savedMusicTime; otherwise it starts fresh.
        if (GameController.controller.replayCount > 0)
        {
            this.PlayMusic(true);
        }
        else
        {
            this.PlayMusic(false);
        }

        // Drops the first queued block, the one ResetGame places the ball on.
        if(Configuration.instance.isAutoPlay && blockQueue.Count>0) blockQueue.Dequeue();
    }

    /// <summary>
    /// Sets the volume to 0 or 1 from the music setting. A fresh start plays from delayTime plus
    /// FixLatency. When that total is negative, playback waits for the shortfall instead. For
    /// example, a delay of 0.1 with a latency of -0.3 waits 0.2 s.
    /// </summary>
    public void PlayMusic(bool isContinue = false)
    {
        if (!Configuration.instance.MusicIsOn())
        {
            SuperpoweredSDK.instance.SetVolume(0);
        }
        else
        {
            SuperpoweredSDK.instance.SetVolume(1);
        }

        float playTime = 0;
        if (isContinue)
        {
            playTime = savedMusicTime;
        }
        else
        {
            playTime = delayTime + RemoteCfg.GetFloat(RemoteCfg.Key.FixLatency);
        }
        
        
        SuperpoweredSDK.instance.SetPosition(playTime, false);
        if (playTime < 0)
        {
            StartCoroutine(PlayMusicDelay(-playTime));
        }
        else
        {
            SuperpoweredSDK.instance.SmoothPlay(1f);
        }
        
    }

    public IEnumerator PlayMusicDelay(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        SuperpoweredSDK.instance.SmoothPlay(1f);
    }

    /// <summary>
    /// Removes the latency offset so the returned time lines up with note times and delayTime.
    /// </summary>
    public float GetMusicTime()
    {
        return SuperpoweredSDK.instance.GetPosition() - RemoteCfg.GetFloat(RemoteCfg.Key.FixLatency);
    }

    /// <summary>
    /// Resets per-run counters and milestones, rebuilds the tree decoration, and lays out a fresh
    /// track.
    /// </summary>
    public void gamePrepare()
    {
        gamePlay = GAME_PLAY.NORMAL;

        highScoreTrigger = CoreData.GetBestScore(song.path);
        // Estimated block count: fullTime / jumpTime without notes, or the note count with notes.
        // For example, a fullTime of 90 and a jumpTime of 0.5 give 180, so endlessTrigger is 181,
        // the percents fall at 36, 72, 108 and 144, and the stars at 59, 118 and 180.
        float songLength = fullTime / jumpTime;
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            songLength = RemoteFilesData.instance.noteDatas.Count;
        }
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            endlessTrigger = (int)songLength;
        }
        else
        {
            endlessTrigger = (int)songLength + 1;
        }

       
        percentTrigger = new List<int>();
        percentTrigger.Add((int)(songLength * 0.2f));
        percentTrigger.Add((int)(songLength * 0.4f));
        percentTrigger.Add((int)(songLength * 0.6f));
        percentTrigger.Add((int)(songLength * 0.8f));

        starsTrigger = new List<int>();
        starsTrigger.Add((int)(songLength * 0.33f));
        starsTrigger.Add((int)(songLength * 0.66f));
        starsTrigger.Add(endlessTrigger - 1);
        
        GameItems.instance.starManager.Deactive();

        currentJumpNote = 0;
        spawnCount = -1;

        // ResetBlock picks currentBg before ResetGame spawns blocks with that skin.
        ResetBlock();
        

        if (trees != null)
        {
            if (cloneTrees != null)
            {
                Destroy(cloneTrees);
            }
            cloneTrees = Instantiate(trees);
            // Themes 4 and 5 collect the sprites at matching indices under the clone's first two
            // children and tint them with the current colorSub entry.
            if (themeId == 4 || themeId == 5)
            {
                int childCount = cloneTrees.transform.GetChild(0).childCount;
                colorySprites = new List<SpriteRenderer>();
                for (int i = 0; i < childCount; i++)
                {
                    colorySprites.Add(cloneTrees.transform.GetChild(0).GetChild(i).GetComponent<SpriteRenderer>());
                    colorySprites.Add(cloneTrees.transform.GetChild(1).GetChild(i).GetComponent<SpriteRenderer>());
                }
                foreach (SpriteRenderer sr in colorySprites)
                {
                    sr.color = colorSub[currentBg];
                }
            }
        }
        if (coloryImage != null)
        {
            coloryImage.color = colorSub[currentBg];
        }
        

        ResetGame();
    }

    public void gameContinue()
    {
        // Resumes the run after a continue. With notes, it steps the note index back one and
        // rebuilds spawnCount from laps times note count plus index - 1. For example, endlessMode
        // 1 with 100 notes and index 37 becomes index 36, giving a spawnCount of 135. Without
        // notes, it steps back Block_Total spawns.
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            currentJumpNote -= 1;
            spawnCount = (Ball.b.endlessMode * RemoteFilesData.instance.noteDatas.Count) + currentJumpNote - 1;
        }
        else
        {
            spawnCount -= RemoteCfg.GetInt(RemoteCfg.Key.Block_Total);
        }

        ResetGame();
        // The regenerated blocks are centered and stopped, and every clone is hidden. The inner
        // loop repeats for each main block.
        foreach (Platform platform in blockList)
        {
            platform.gameObject.SetActive(true);
            platform.transform.position =  Util.SetPositionX(platform.transform.position, 0f);
            platform.pj.Moving(false, false, false);

            foreach (Platform clone_platform in cloneList)
            {
                clone_platform.gameObject.SetActive(false);
            }
        }
        blockList[0].sq.transform.localScale = blockScale;
        blockList[0].ClearText();
        // A star sitting on the first block is removed, since the ball restarts on that block.
        if (GameItems.instance.starManager.IsActive() && GameItems.instance.starManager.transform.parent != null && GameItems.instance.starManager.transform.parent.parent.gameObject.name == blockList[0].gameObject.name)
        {
            GameItems.instance.starManager.Deactive();
        }
    }

    

    /// <summary>
    /// Respawns the track, puts the ball on the first block, places the camera 7 units behind it at
    /// x 0, and lays the ground segments out from 5 units ahead of the camera, each
    /// groundPathLength further along.
    /// </summary>
    private void ResetGame()
    {
        blockScaleCurrent = blockScale;
        blockQueue.Clear();
        generate();

        if (roadOverlay != null)
        {
            roadOverlay.gameObject.SetActive(false);   
        }
        
        Vector3 position = blockList[0].transform.position;
        Ball.b.EnableBall(position.z);
        position = followCamera.transform.position;
        position.z = Ball.b.transCache.position.z - 7f;
        position.x = 0f;
        followCamera.transform.position = position;

        GameItems.instance.diamond.SetActive(false);
        
        var root_z = followCamera.transform.position.z + 5;
        foreach (var root in groundParts)
        {
            root.transform.localPosition = Util.SetPositionZ(root.transform.localPosition, root_z);
            root_z += groundPathLength;
        }
    }

    /// <summary>
    /// Hides every block and clone, deactivates the ball, and fades the music out over 0.1 s.
    /// </summary>
    public void gameOver()
    {
        foreach (Platform platform in blockList)
        {
            platform.gameObject.SetActive(false);
        }

        foreach (Platform clone_platform in cloneList)
        {
            clone_platform.gameObject.SetActive(false);
        }

        Ball.b.DeactiveBall();
        SuperpoweredSDK.instance.SmoothStop(0.1f);
    }

    public void onGame()
    {
        // The stage number modulo 4 picks the mode: 0 and 2 are normal, 1 is GRID2 and 3 is GRID3,
        // with the grid modes only for new challenges. For example, an interval of 20 and a
        // spawnCount of 65 give stage 3, which is GRID3.
        int intervalNum = spawnCount / RemoteCfg.GetInt(RemoteCfg.Key.Distance_Interval);

        if (intervalNum % 4 == 1)
        {
            gamePlay = isNewChallenge ? GAME_PLAY.GRID2 : GAME_PLAY.NORMAL;
        }
        else if (intervalNum % 4 == 2)
        {
            gamePlay = GAME_PLAY.NORMAL;
        }
        else if (intervalNum % 4 == 3)
        {
            gamePlay = isNewChallenge ? GAME_PLAY.GRID3 : GAME_PLAY.NORMAL;
        }
        else if (intervalNum % 4 == 0)
        {
            gamePlay = GAME_PLAY.NORMAL;
        }
        
        // After the first pool pass, a new fade starts each time spawnCount passes blockTotal by a
        // multiple of Distance_Interval, unless one is already running.
        if (!onTransition && (spawnCount > blockTotal) && (spawnCount - blockTotal) % RemoteCfg.GetInt(RemoteCfg.Key.Distance_Interval) == 0)
        {
            SwitchBackGround();
        }
    }

    public void offGame()
    {
    }
    
    /// <summary>
    /// Reactivates the blocks and picks a random background. It stops any running fade and clears
    /// onTransition so later switches can start again, then shows only the chosen background.
    /// Clones get the neon skin or the block color darkened 30%, and the ground gets the skin's
    /// road texture.
    /// </summary>
    private void ResetBlock()
    {
        if (blockList.Count > 0)
        {
            foreach (Platform ob in blockList)
            {
                ob.gameObject.SetActive(true);
                ob.anim.StopPlayback();
            }

            currentBg = Random.Range(0, skinSet.Length);
            if (bgCoroutine != null)
            {
                StopCoroutine(bgCoroutine);
                onTransition = false;
            }

            for (int i = 0; i < skinSet.Length; i++)
            {
                skinSet[i].bg.transform.gameObject.SetActive(false);
            }
            skinSet[currentBg].bg.transform.gameObject.SetActive(true);
        }
        
        if (cloneList.Count > 0)
        {
            Color clonecolor = Color.Lerp(skinSet[currentBg].blockColor, Color.black, 0.3f);
            for (int i = 0; i < cloneList.Count; i++)
            {
                if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
                {
                    cloneList[i].SetSkin(skinSet[currentBg], 0);
                }
                else
                {
                    cloneList[i].SetColor(clonecolor);
                }
            }
        }
       
        
        for (int i = 0; i < groundParts.Count; i++)
        {
            groundParts[i].material.SetTexture("_MainTex", skinSet[currentBg].road);
        }
    }

    /// <summary>
    /// Called when a block is collected. It respawns the block further ahead and stops its perfect
    /// particles.
    /// </summary>
    public void HitByColector(string name)
    {
        Platform pf = GetBlockByName(name);
        Spawn(pf);

        pf.ps.Stop();
        pf.ps.gameObject.SetActive(false);
    }

    /// <summary>
    /// Applies the effects of landing on bl. It speeds up the ball at the UpSpeedScore spawn, hides
    /// labels and same-z clones, plays the burst or burn effect, and darkens the block. It also
    /// shows perfect particles and collects a star sitting on this block.
    /// </summary>
    public void Hit(Platform bl, int perfectCount)
    {
        if (spawnCount == RemoteCfg.GetInt(RemoteCfg.Key.UpSpeedScore))
        {
            Ball.b.UpSpeed();
        }

        if (bl.sq.transform.localScale.x > 10)
        {
            SoundManager.instance.PlayCheckPoint();
        }

        if (bl.text.gameObject.activeSelf)
        {
            bl.text.StartHide();
        }

        foreach (Platform clone_platform in cloneList)
        {
            if (Mathf.Approximately(clone_platform.transform.position.z, bl.transform.position.z))
            {
                StartCoroutine(clone_platform.Hide());
            }
        }

        if (GameController.controller.score >= 0)
        {
            if (Ball.b.endlessMode == 0)
            {
                GameItems.instance.burnedEffect.gameObject.SetActive(false);
                GameItems.instance.brustEffect.gameObject.SetActive(true);
                GameItems.instance.brustEffect.transform.position = Util.SetPositionY(Ball.b.transCache.position, GameItems.instance.brustEffect.transform.position.y);
                GameItems.instance.brustEffect.Play();
            }
            else
            {
                GameItems.instance.burnedEffect.gameObject.SetActive(true);
                GameItems.instance.brustEffect.gameObject.SetActive(false);
                GameItems.instance.burnedEffect.transform.position = Util.SetPositionY(Ball.b.transCache.position, GameItems.instance.burnedEffect.transform.position.y);
                GameItems.instance.burnedEffect.Play();
            }
            
            if (bl.topFire != null)
            {
                bl.topFire.gameObject.SetActive(true);
                fireColor.a = (Ball.b.endlessMode == 0) ? 0.3f : 0.7f;
                bl.topFire.color = fireColor;
            }

            // Hit blocks darken by 21%, or 45% for themes 6 and 7 and neon tiles. In endless mode
            // they darken by 70%, or 90% for themes 6 and 7.
            if (Ball.b.endlessMode == 0)
            {
                if (themeId == 6 || themeId == 7 || RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
                {
                    bl.SetColor(Color.Lerp(bl.GetColor(), Color.black, 0.45f));
                }
                else
                {
                    bl.SetColor(Color.Lerp(bl.GetColor(), Color.black, 0.21f));
                }
            }
            else
            {
                if (themeId == 6 || themeId == 7)
                {
                    bl.SetColor(Color.Lerp(bl.GetColor(), Color.black, 0.9f));
                }
                else
                {
                    bl.SetColor(Color.Lerp(bl.GetColor(), Color.black, 0.7f));
                }
            }
            
            // Marks this z as burned so a background fade leaves it and earlier blocks unchanged.
            burnPosition = bl.transform.position.z;

            bl.pj.SinkEffect();
            if (!bl.ps.isPlaying)
            {
                bl.hitShadow.ActiveAnim();
            }

        }
        bl.ps.gameObject.SetActive(false);
        if (perfectCount > 0)
        {
            foreach (Platform blockOb in blockList)
            {
                if (blockOb.anim.gameObject.activeSelf)
                {
                    blockOb.anim.Play("FadeInOut", -1, 0f);
                }
            }
        }
        // The particle count is perfectCount minus (Block_PerfectTrigger - 3). For example, a
        // trigger of 5 with a perfectCount of 4 gives 2 particles and a size multiplier of 3.5.
        // Neon tiles force exactly one particle.
        int perfect_min = RemoteCfg.GetInt(RemoteCfg.Key.Block_PerfectTrigger) - 3;
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            perfectCount = 1;
            perfect_min = 0;
        }
        if (perfectCount > perfect_min)
        {
            bl.ps.gameObject.SetActive(true);
            bl.psMain.maxParticles = perfectCount - perfect_min;
            ParticleSystem.MinMaxCurve mm_curve = bl.psSize.size;
            if (bl.psMain.maxParticles == 1)
            {
                mm_curve.curveMultiplier = 3.0f;
            }
            else if (bl.psMain.maxParticles == 2)
            {
                mm_curve.curveMultiplier = 3.5f;
            }
            else
            {
                mm_curve.curveMultiplier = 4.0f;
            }

            bl.psSize.size = mm_curve;
            bl.ps.Play();
        }

        // The star counts as eaten when its grandparent has this block's name, matching how Spawn
        // parents it.
        if (GameItems.instance.starManager.IsActive() && GameItems.instance.starManager.transform.parent != null && GameItems.instance.starManager.transform.parent.parent.gameObject.name == bl.gameObject.name)
        {
            GameItems.instance.starManager.Eat();
            SoundManager.instance.PlayCoins();
        }
    }

    public void ChangeBlockSize(int perfectCount)
    {
        StartCoroutine(UpdateBlockSize(perfectCount));
    }

    /// <summary>
    /// Grows or shrinks every tile by one Block_DeltaSize step in x, keeping each tile's z to x
    /// ratio. The step is spread over frames at delta per frame, which is DeltaSize * deltaTime /
    /// 0.2, so it lasts about 0.2 s at the frame rate when it starts. For example, a deltaTime of
    /// 0.02 gives 10 frames. A perfectCount of 0 does nothing.
    /// </summary>
    IEnumerator UpdateBlockSize(int perfectCount)
    {
        float delta = RemoteCfg.GetFloat(RemoteCfg.Key.Block_DeltaSize) * Time.deltaTime / 0.2f;
        Vector3 increaseDelta = new Vector3(1, 0, blockScaleCurrent.z/blockScaleCurrent.x)*delta;
        float increaseAmount = RemoteCfg.GetFloat(RemoteCfg.Key.Block_DeltaSize);

        // The step only runs when the first block's resulting width stays above Block_MinSize when
        // shrinking, or below Block_MaxSize when growing.
        if (perfectCount < 0 && (blockList[0].sq.transform.localScale.x - RemoteCfg.GetFloat(RemoteCfg.Key.Block_DeltaSize)) > RemoteCfg.GetFloat(RemoteCfg.Key.Block_MinSize)
         || perfectCount > 0 && (blockList[0].sq.transform.localScale.x + RemoteCfg.GetFloat(RemoteCfg.Key.Block_DeltaSize)) < RemoteCfg.GetFloat(RemoteCfg.Key.Block_MaxSize))
        {
            if (perfectCount > 0)
            {
                // Moves the target by the whole step at once, because increaseDelta times 0.2 /
                // deltaTime equals Block_DeltaSize in x.
                blockScaleCurrent += increaseDelta * 0.2f / Time.deltaTime;
            }
            else
            {
                blockScaleCurrent -= increaseDelta * 0.2f / Time.deltaTime;
            }
            while (increaseAmount > 0) 
            {
                increaseAmount -= delta;
                foreach (Platform blockOb in blockList)
                {
                    // Main blocks at or past the width cap are left alone, while clones below are
                    // always resized.
                    if (blockOb.sq.transform.localScale.x < scaleTextSize.x)
                    {
                        if (perfectCount > 0)
                        {
                            blockOb.sq.transform.localScale += increaseDelta;
                        }
                        else
                        {
                            blockOb.sq.transform.localScale -= increaseDelta;
                        }
                    }
                }
                foreach (Platform blockObClone in cloneList)
                {
                    if (perfectCount > 0)
                    {
                        blockObClone.sq.transform.localScale += increaseDelta;
                    }
                    else
                    {
                        blockObClone.sq.transform.localScale -= increaseDelta;
                    }
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Fades from the visible background to the next one in skinSet order, wrapping to 0 after the
    /// last.
    /// </summary>
    public void SwitchBackGround()
    {
        onTransition = true;
        for (int i = 0; i < skinSet.Length; i++)
        {
            if (skinSet[i].bg.transform.gameObject.activeSelf)
            {
                int nextbg = i + 1;
                if (nextbg == skinSet.Length)
                {
                    nextbg = 0;
                }
                bgCoroutine = StartCoroutine(BackgroundTransition(i, nextbg));
                break;
            }
        }
    }

    /// <summary>
    /// Cross-fades the background images over 3 s, or 1 s for neon tiles or theme 6. Each frame it
    /// blends block, clone and colorSub tints and starts the road swap halfway through. currentBg
    /// changes at the start, so blocks spawned during the fade already use the new skin.
    /// </summary>
    private IEnumerator BackgroundTransition(int current, int next)
    {
        skinSet[next].bg.transform.gameObject.SetActive(true);
        float time =  3f;
        if(RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles) || themeId == 6)
        {
            time = 1f;
        }
        currentBg = next;
        
        skinSet[current].bg.CrossFadeAlpha(0,time, false);
        skinSet[next].bg.canvasRenderer.SetAlpha(0);
        skinSet[next].bg.CrossFadeAlpha(1,time, false);
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            for (int i = 0; i < blockList.Count; i++)
            {
                blockList[i].SetSkin(skinSet[next], 1);
            }
        }

        float t = 0f;
        while (t < time)
        {
            t += Time.deltaTime;
            Color color = Color.Lerp(skinSet[current].blockColor, skinSet[next].blockColor, t / time);
            if (roadOverlay != null)
            {
                if (!roadOverlay.gameObject.activeSelf)
                {
                    // roadOverlay is active while RoadTransition runs, so this starts it once per
                    // fade.
                    if (t > time/2)
                    {
                        StartCoroutine(RoadTransition());
                    }
                }
                
            }
            if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
            {
                for (int i = 0; i < blockList.Count; i++)
                {
                    blockList[i].SwitchColor(t / time);
                    
                }
            }
            else
            {
                for (int i = 0; i < blockList.Count; i++)
                {
                    if (blockList[i].transform.position.z > burnPosition)
                    {
                        blockList[i].SetColor(color);
                    }
                }    
            }
            
            Color clonecolor = Color.Lerp(color, Color.black, 0.3f);
            for (int i = 0; i < cloneList.Count; i++)
            {
                if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
                {
                    cloneList[i].SetSkin(skinSet[next], 0);
                }
                else
                {
                    cloneList[i].SetColor(clonecolor);
                }
                
            }
            
            if (colorSub != null && colorSub.Length > 0)
            {
                color = Color.Lerp(colorSub[current], colorSub[next], t / time);
                if (coloryImage != null)
                {
                    coloryImage.color = color;
                }
                if (colorySprites.Count > 0)
                {
                    foreach (SpriteRenderer sr in colorySprites)
                    {
                        sr.color = color;
                    }
                }
                
            }
            yield return null;
        }
        if (roadOverlay != null)
        {
            roadOverlay.gameObject.SetActive(false);    
        }
        
        if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            for (int i = 0; i < blockList.Count; i++)
            {
                blockList[i].Reset();
            }
        }
        
        // The old background is hidden only after the fade finishes, and onTransition is cleared
        // last so onGame can start the next one.
        skinSet[current].bg.transform.gameObject.SetActive(false);
        onTransition = false;
    }

    /// <summary>
    /// Fades the overlay in over 0.15 s in the new road color and swaps the ground textures while
    /// it is opaque. It then fades the overlay out by counting t back down, so the fade-out takes
    /// as long as the fade-in.
    /// </summary>
    IEnumerator RoadTransition()
    {
        roadOverlay.gameObject.SetActive(true); 
        float time =  0.15f;
        float t = 0f;
        while (t < time)
        {
            t += Time.deltaTime;
            Color color = skinSet[currentBg].roadColor;
            color.a = t / time;
            roadOverlay.color = color;
            yield return null;
        }
        for (int i = 0; i < groundParts.Count; i++)
        {
            groundParts[i].material.SetTexture("_MainTex", skinSet[currentBg].road);
        }
        while (t > 0)
        {
            t -= Time.deltaTime;
            Color color = skinSet[currentBg].roadColor;
            color.a = t / time;
            roadOverlay.color = color;
            yield return null;
        }
    }


    /// <summary>
    /// Finds a main block by its GameObject name, returning blockList[0] when the name is null or
    /// matches nothing.
    /// </summary>
    public Platform GetBlockByName(string name)
    {
        Platform pf = blockList[0];
        if (name != null)
        {
            for (int i = 0; i < blockList.Count; i++)
            {
                if (name == blockList[i].gameObject.name)
                {
                    pf = blockList[i];
                    break;
                }
            }
        }

        return pf;
    }
}
