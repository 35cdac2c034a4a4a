/// <summary>
/// Callbacks an object implements to follow the stages of play.
/// </summary>
public interface GameSubscriber
{
    void gamePrepare();
    void gameStart();
    void gameContinue();
    void gameOver();
    void onGame();
    void offGame();
}
