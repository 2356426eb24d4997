using UnityEngine;

/// <summary>
/// Holds the current screen and whether a game is running. The menu buttons call SetState.
/// </summary>
public class GameBehaviour : MonoBehaviour
{
    public State state = State.MENU;
    public bool gameHasStarted;
    public bool gameHasEnded;

    public void SetState(State newState)
    {
        // Leaving the level once a game has started ends it.
        if (state == State.NIVEAU && newState != State.NIVEAU && gameHasStarted == true)
        {
            gameHasEnded = true;
        }

        // Entering the level starts a game.
        if (newState == State.NIVEAU)
        {
            gameHasStarted = true;
            gameHasEnded = false;
        }

        state = newState;
    }
}
