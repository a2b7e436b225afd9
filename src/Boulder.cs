/*
 * Moves a boulder through a rest, shake and fall cycle, with Update running one state per frame.
 * While resting it watches the tile below its Position; once that tile is blank it wobbles for a
 * second, clears its own tile and slides down one row at a time, reporting each move to
 * TileManager. Position holds tile coordinates with rows growing downward, while world y is the
 * negated row. Its collider is enabled only during the fall.
 */
using UnityEngine;

public class Boulder : MonoBehaviour
{
    private const float shakeTime = 1f;
    private const float fallTime = 0.5f;
    private const float shakeMultiplier = 3.14f;
    BoxCollider2D collider;

    enum State { Resting, Shaking, Falling }
    State state;

    float stateTime;
    public Vector2 Position;

    Vector2 startPosition, endPosition;

    void Start()
    {
        collider = GetComponent<BoxCollider2D>();
        collider.enabled = false;
    }

    void Update()
    {
        switch (state)
        {
            case State.Resting:
                Rest();
                break;
            case State.Shaking:
                Shake();
                break;
            case State.Falling:
                Fall();
                break;
        }
    }

    private bool ShouldFall()
    {
        // Both checks are needed: GetTileTypeAt reports Blank for rows that don't exist, so
        // without DepthExists the boulder would drop into ungenerated rows.
        if (LevelManager.Instance.DepthExists((int)Position.y + 1) && LevelManager.Instance.GetTileTypeAt((int)Position.x, (int)Position.y + 1) == TileType.Blank)
        {
            return true;
        }
        return false;
    }

    private void CheckForLadder()
    {
        int x = (int)Position.x;
        int y = (int)Position.y + 1;

        if (LevelManager.Instance.GetTileTypeAt(x, y) == TileType.Ladder)
        {
            LevelManager.Instance.SetTileTypeAt(x, y, TileType.Blank);
            SoundManager.Instance.PlaySound("Boulder");
        }
    }

    private void Rest()
    {
        if (ShouldFall())
        {
            state = State.Shaking;
            stateTime = 0;
        }
    }

    private void Shake()
    {
        // The angle is sin(t × 3.14) / 2 degrees, so over the one-second shake it rises to about
        // 0.5° near t = 0.5 and returns to roughly zero.
        transform.rotation = Quaternion.Euler(0, 0, Mathf.Sin(stateTime * shakeMultiplier) / 2f);

        stateTime += Time.deltaTime;
        if (stateTime > shakeTime)
        {
            transform.rotation = Quaternion.identity;
            LevelManager.Instance.SetTileTypeAt((int)Position.x, (int)Position.y, TileType.Blank);
            collider.enabled = true;
            state = State.Falling;
            stateTime = 0;
            startPosition = Position;
            // Negating turns the tile row into world y; endPosition is then one world unit lower,
            // which is the next row down.
            startPosition.y = -startPosition.y;

            endPosition = startPosition;
            endPosition.y--;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            PlayerController.Instance.Kill();
        }
    }

    private void Fall()
    {
        stateTime += Time.deltaTime;

        transform.position = Vector3.Lerp(startPosition, endPosition, Mathf.Clamp01(stateTime / fallTime));
        if (stateTime > fallTime)
        {
            TileManager.Instance.MoveBoulder(new Vector2(startPosition.x, -startPosition.y), new Vector2(endPosition.x, -endPosition.y));
            Position = new Vector2(endPosition.x, -endPosition.y);
            transform.position = endPosition;
            // Keeping the overshoot instead of zeroing it lets a chained fall carry on smoothly
            // into the next row.
            stateTime -= fallTime;

            // A ladder below is turned blank first, so the following ShouldFall sees a gap and the
            // boulder falls through it.
            CheckForLadder();
            if (ShouldFall())
            {
                startPosition.y--;
                endPosition.y--;
            }
            else
            {
                collider.enabled = false;
                stateTime = 0;
                state = State.Resting;
                SoundManager.Instance.PlaySound("Boulder");
                LevelManager.Instance.SetTileTypeAt((int)Position.x, (int)Position.y, TileType.Dirt);
            }
        }
    }
}
