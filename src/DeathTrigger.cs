/*
 * Ends the run when the ball touches this object. A trigger contact stops the game at once; a
 * solid collision bounces the ball back and stops the game two seconds later. It registers as a
 * game subscriber but ignores every event.
 */
using UnityEngine;
using System.Collections;

public class DeathTrigger : MonoBehaviour, GameSubscriber
{
    public void gameOver()
    {
        
    }

    public void gamePrepare()
    {
        
    }

    public void gameStart()
    {

    }
    public void gameContinue()
    {

    }
    public void offGame()
    {

    }
    public void onGame()
    {

    }
    // Use this for initialization
    void Start ()
    {
        GameController.controller.addSubcriber(this);
    }
	
	void OnTriggerEnter (Collider other)
    {
        if (other.CompareTag("Ball") && GameController.controller.game == GameStatus.LIVE)
        {
            SoundManager.instance.PlayDie();
            GameController.controller.GameStop();
        }
    }

    IEnumerator DelayDie()
    {
        yield return new WaitForSeconds(2.0f);
        GameController.controller.GameStop();
    }
    void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.CompareTag("Ball"))
        {
            Ball.b.rb.velocity = -1 * Ball.b.rb.velocity;
            if (GameController.controller.game == GameStatus.LIVE)
            {
                SoundManager.instance.PlayDie();
                StartCoroutine(DelayDie());
            }
            // Status becomes P_DIE even when it was not LIVE. Because P_DIE is not LIVE, later
            // hits only reverse the velocity and never schedule a second stop.
            GameController.controller.game = GameStatus.P_DIE;
        }
    }
}
