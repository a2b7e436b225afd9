/*
 * Drives the single player character every frame. Update runs ground raycasts and ladder
 * detection, then one of three input handlers (ladder, grounded, airborne), then steps the current
 * sprite animation by elapsed milliseconds. Animation wrap-around also triggers game events: a
 * finished swing cracks the neighbouring tile through LevelManager, and a finished death animation
 * starts the respawn, which disables the collider and glides the player to a fixed point over
 * three seconds. Tile columns follow x, while rows are derived from negated y, so row numbers grow
 * downward. Falls are measured from the highest point since leaving ground, and dropping more than
 * five tiles kills the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controller for the player. The current animation is stored, along with the animation frame and frame index. All animations are stored. There are raycast checks for whether or not the player is grounded at the centre and at both sides of the player's collider.
/// </summary>
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Searched by AnimationName in SetAnimation; the first entry with a matching name wins, and
    /// names not in the list are ignored.
    /// </summary>
    public List<PlayerAnimation> Animations;

    /// <summary>
    /// Tiles per second for walking and for all four ladder directions.
    /// </summary>
    public float walkTilesPerSecond;
    [SerializeField]
    private float jumpForce = 100;
    /// <summary>
    /// Horizontal speed while airborne; the vertical part of a jump comes from jumpForce instead.
    /// </summary>
    public float jumpTilesPerSecond = 2;
    /// <summary>
    /// When false, Update returns at once, freezing movement, animation and respawn.
    /// </summary>
    public bool IsActive = true;
    /// <summary>
    /// True while y is zero or higher; recomputed only on Updates where the player is neither dead
    /// nor respawning.
    /// </summary>
    public bool AboveGround = true;

    public bool IsDead;
    public bool IsRespawning;

    private static PlayerController _instance;
    /// <summary>
    /// Singleton instance of player.
    /// </summary>
    public static PlayerController Instance
    {
        get { return _instance; }
    }

    private CapsuleCollider2D capsule;
    private Rigidbody2D rigidBody;

    private PlayerAnimation currentAnimation;
    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// Start point of the respawn glide, captured in Respawn.
    /// </summary>
    private Vector3 deathPoint;

    // Be lazy and remember the last input made (left or right) to use as fallback for what to face to when idle.
    private bool lastDirectionLeft;

    // Grounded state comes from three raycasts from bottom of gameobject.
    // Also remember when going from grounded to ungrounded.
    // The highest y height before being ungrounded is stored. In case the player is close to the edge, and falls and becomes ungrounded, if the player is hit by the third raycast, the last know ground height would be slightly above what the player just fell from. This prevents UpdateGrounded() from saying the player fell from an incorrect height and instantly dying.
    [SerializeField]
    private float yposUngrounded;

    [SerializeField]
    private LayerMask layerMask;

    /// <summary>
    /// Largest rounded drop in tiles that is survivable; a drop rounding to 6 or more kills,
    /// whether it ends on ground or on a ladder.
    /// </summary>
    private const float maxFallDistance = 5;

    /// <summary>
    /// Seconds since the respawn glide began, compared with respawnTime in HandleRespawn.
    /// </summary>
    public float respawnElapsed;
    private const float respawnTime = 3;

    void Awake()
    {
        // A second controller destroys its own GameObject, and disabling it keeps its Start and
        // Update from running before the destroy takes effect.
        if (_instance != null)
        {
            Destroy(gameObject);
            enabled = false;
        }
        else
        {
            _instance = this;
        }
    }

    void OnDestroy()
    {
        // Only the registered instance clears the singleton, so destroying a duplicate leaves the
        // live player reachable.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        capsule = GetComponent<CapsuleCollider2D>();

        // A missing renderer is added here because SetAnimation below writes its flipX.
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }

        SetAnimation("IdleLeft");

        rigidBody = GetComponent<Rigidbody2D>();
    }

    [SerializeField]
    private int frameIndex;

    /// <summary>
    /// Current position of the player.
    /// </summary>
    public Vector3 Location
    {
        get { return transform.position; }
    }

    /// <summary>
    /// Elapsed milliseconds since the previous animation frame changed. When this elapsed time is greater than the current animation's frame time, the frame advances and it is decreased by the frame time.
    /// </summary>
    [SerializeField]
    private float elapsedFrame;

    [SerializeField]
    private bool isGrounded;

    [SerializeField]
    private bool onLadder;

    void Update()
    {
        if (!IsActive) return;

        if (!IsDead && !IsRespawning)
        {
            // Row just under the player, passed to LevelManager.CheckGenerate; for example y =
            // -3.2 gives -(int)(-3.7) = 3.
            LevelManager.Instance.CheckGenerate(-(int)(transform.position.y - 0.5f));
            // Runs first because it can call Kill; the IsDead check below then skips ladder and
            // input handling for the rest of this frame.
            UpdateGrounded();

            if (!IsDead)
            {
                UpdateOnLadder();
                AboveGround = transform.position.y >= 0;
                // Gravity is off on ladders, so the player stays in place unless the climb keys
                // move the transform.
                rigidBody.gravityScale = onLadder ? 0 : 1;
                if (onLadder)
                {
                    // UpdateOnLadder may have just called Kill; ladder input would replace Dead.
                    if (!IsDead) CheckLadderInput();
                }
                else if (isGrounded) CheckGroundedInput();
                else CheckUngroundedInput();
            }
        }
        else if (IsRespawning)
        {
            HandleRespawn();
            return;
        }

        // Frame timing is in milliseconds, matching FrameTime.
        elapsedFrame += Time.deltaTime * 1000;

        // A loop, so a long frame can skip several animation frames; FrameTime must be above zero
        // and Frames non-empty for this loop and the modulo to work.
        while (elapsedFrame > currentAnimation.FrameTime)
        {
            frameIndex++;
            frameIndex %= currentAnimation.Frames.Count;
            elapsedFrame -= currentAnimation.FrameTime;

            // Index 0 after the increment means the animation has just wrapped, so each effect
            // fires once per full cycle, such as one crack per complete swing.
            if (frameIndex == 0 && currentAnimation.AnimationName.Contains("Swing"))
            {
                CrackBlock();
            }
            else if (frameIndex == 0 && currentAnimation.AnimationName == "Dead")
            {
                // Dead keeps advancing because the dead state skips only movement, so its
                // completion starts the respawn glide.
                Respawn();
            }
            else if (frameIndex == 0 || frameIndex == 2)
            {
                // Footsteps play on frames 0 and 2 of any animation whose name contains Walk.
                if (currentAnimation.AnimationName.Contains("Walk"))
                {
                    SoundManager.Instance.PlaySound("Footstep");
                }
            }
        }

        spriteRenderer.sprite = currentAnimation.Frames[frameIndex];
    }

    void HandleRespawn()
    {
        respawnElapsed += Time.deltaTime;
        // Vector3.Slerp interpolates around the origin, so the glide from deathPoint to (31, 1)
        // curves; Clamp01 holds the target once three seconds have passed.
        transform.position = Vector3.Slerp(deathPoint, new Vector2(31, 1), Mathf.Clamp01(respawnElapsed / respawnTime));
        // The collider comes back only after the glide, so the player hits nothing along the way.
        if (respawnElapsed > respawnTime)
        {
            capsule.enabled = true;
            IsRespawning = false;

            SetAnimation("IdleRight");
        }
    }

    public void Kill()
    {
        // Movement input stops while IsDead; the Dead animation runs from frame 0 until its wrap
        // calls Respawn.
        SetAnimation("Dead");
        SoundManager.Instance.PlaySound("Boulder");
        IsDead = true;
        InventoryManager.Instance.RemoveAllMinerals();
    }

    void Respawn()
    {
        // Blank stays on its first frame, since Update returns before advancing frames while
        // respawning.
        SetAnimation("Blank");
        IsRespawning = true;
        IsDead = false;

        respawnElapsed = 0;

        capsule.enabled = false;

        deathPoint = transform.position;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Only colliders tagged Ground count; UpdateGrounded recomputes isGrounded from raycasts
        // on the next living Update.
        if (collision.tag != "Ground") return;

        isGrounded = true;
    }

    //This is used as Raycasts were trying to hit the player, OnTriggerExit2D makes a lot more sense than checking if the raycast collided with collider2D.tag == Player
    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag != "Ground") return;

        isGrounded = false;
    }

    void CheckLadderInput()
    {
        // Keys are checked in priority order, so only one action runs per frame: sideways, climb
        // up, climb down, ladder placement, then swings.
        if (Input.GetKey(SettingsManager.CurrentKeyset.Left))
        {
            lastDirectionLeft = true;
            // Sideways motion on a ladder keeps whatever animation is playing.
            transform.Translate(-walkTilesPerSecond * Time.deltaTime, 0, 0);
        } 
        else if (Input.GetKey(SettingsManager.CurrentKeyset.Right))
        {
            lastDirectionLeft = false;
            transform.Translate(walkTilesPerSecond * Time.deltaTime, 0, 0);
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.Up))
        {
            if (currentAnimation.AnimationName != "Climb") SetAnimation("Climb");
            transform.Translate(0, walkTilesPerSecond * Time.deltaTime, 0);
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.Down))
        {
            if (currentAnimation.AnimationName != "Climb") SetAnimation("Climb");
            transform.Translate(0, -walkTilesPerSecond * Time.deltaTime, 0);
        }
        else if (Input.GetKeyDown(SettingsManager.CurrentKeyset.Ladder))
        {
            // GetKeyDown places at most one ladder per press, unlike the held movement keys.
            PlaceLadder();
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.SwingLeft))
        {
            lastDirectionLeft = true;
            // A held swing key leaves the running swing alone instead of restarting it, so it can
            // reach its wrap and crack a block.
            if (currentAnimation.AnimationName != "SwingLeft") SetAnimation("SwingLeft");
            else return;
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.SwingRight))
        {
            lastDirectionLeft = false;
            if (currentAnimation.AnimationName != "SwingRight") SetAnimation("SwingRight");
            else return;
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.SwingUp))
        {
            // Up and down swings set later idle poses to face right.
            lastDirectionLeft = false;
            if (currentAnimation.AnimationName != "SwingUp") SetAnimation("SwingUp");
            else return;
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.SwingDown))
        {
            lastDirectionLeft = false;
            if (currentAnimation.AnimationName != "SwingDown") SetAnimation("SwingDown");
            else return;
        }
        else
        {
            // Cancels the increment Update adds right after this, freezing the climb animation
            // while no key is held.
            elapsedFrame -= Time.deltaTime * 1000;
        }
    }

    void CheckUngroundedInput()
    {
        if (Input.GetKey(SettingsManager.CurrentKeyset.Left))
        {
            lastDirectionLeft = true;
            // SetAnimation resets frameIndex and elapsedFrame on every call, so while airborne the
            // jump pose stays on its first frame unless a single frame lasts longer than
            // FrameTime.
            SetAnimation("JumpLeft");
            transform.Translate(-jumpTilesPerSecond * Time.deltaTime, 0, 0);
        } 
        else if (Input.GetKey(SettingsManager.CurrentKeyset.Right))
        {
            lastDirectionLeft = false;
            SetAnimation("JumpRight");
            transform.Translate(jumpTilesPerSecond * Time.deltaTime, 0, 0);
        }
        else
        {
            // With no horizontal key held, facing falls back to the last direction pressed.
            if (lastDirectionLeft) SetAnimation("JumpLeft");
            else SetAnimation("JumpRight");
        }
    }

    void CheckGroundedInput()
    {
        // Jump is checked before every other key, on the press frame only.
        if (Input.GetKeyDown(SettingsManager.CurrentKeyset.Jump))
        {
            if (lastDirectionLeft) SetAnimation("JumpLeft");
            else SetAnimation("JumpRight");

            // A single AddForce on the press frame with the default force mode; jumpForce is
            // serialized with a default of 100.
            GetComponent<Rigidbody2D>().AddForce(new Vector2(0, jumpForce));
        }
        else if (Input.GetKeyDown(SettingsManager.CurrentKeyset.Ladder))
        {
            PlaceLadder();
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.SwingLeft))
        {
            lastDirectionLeft = true;
            if (currentAnimation.AnimationName != "SwingLeft") SetAnimation("SwingLeft");
            else return;
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.SwingRight))
        {
            lastDirectionLeft = false;
            if (currentAnimation.AnimationName != "SwingRight") SetAnimation("SwingRight");
            else return;
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.SwingUp))
        {
            lastDirectionLeft = false;
            if (currentAnimation.AnimationName != "SwingUp") SetAnimation("SwingUp");
            else return;
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.SwingDown))
        {
            lastDirectionLeft = false;
            if (currentAnimation.AnimationName != "SwingDown") SetAnimation("SwingDown");
            else return;
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.Left))
        {
            lastDirectionLeft = true;
            if (currentAnimation.AnimationName != "WalkLeft") SetAnimation("WalkLeft");
            transform.Translate(-walkTilesPerSecond * Time.deltaTime, 0, 0);
        }
        else if (Input.GetKey(SettingsManager.CurrentKeyset.Right))
        {
            lastDirectionLeft = false;
            if (currentAnimation.AnimationName != "WalkRight") SetAnimation("WalkRight");
            transform.Translate(walkTilesPerSecond * Time.deltaTime, 0, 0);
        }
        else
        {
            // Idle is set only when it is not already showing, so its frames keep cycling instead
            // of restarting each Update.
            if (lastDirectionLeft)
            {
                if (currentAnimation.AnimationName != "IdleLeft") SetAnimation("IdleLeft");
            }
            else if (currentAnimation.AnimationName != "IdleRight") SetAnimation("IdleRight");
        }
    }

    void PlaceLadder()
    {
        // Without at least one Ladder item nothing is placed and nothing is spent.
        if (InventoryManager.Instance.ItemCount(ItemType.Ladder) < 1) return;

        // Adding 0.5 and truncating rounds to the nearest column for non-negative x: 3.6 gives 4,
        // 3.4 gives 3.
        int xPosition = (int)(transform.position.x + 0.5f);
        // The ±0.5 offset makes truncation round to nearest on both sides of zero, and negation
        // turns the result into a downward row: y = -2.7 gives row 3, y = 1.2 gives row -1.
        int y = -(int)(transform.position.y + (transform.position.y > 0 ? 0.5f : -0.5f));

        int yPosition = y;

        // A ladder already on the player's tile moves placement one row up, so ladders can be
        // stacked while climbing.
        if (LevelManager.Instance.GetTileTypeAt(xPosition, yPosition) == TileType.Ladder) yPosition--;

        // Negative rows never get a ladder; inventory is spent only when LevelManager reports that
        // placement succeeded.
        if (yPosition > 0)
        {
            if (LevelManager.Instance.PlaceLadderAt(xPosition, yPosition))
            {
                InventoryManager.Instance.RemoveItems(ItemType.Ladder, 1);
            }
        }
        else if (yPosition == 0)
        {
            // Row 0 is accepted only when it was reached by stepping up from a ladder in row 1,
            // not when the player stands in row 0.
            if (y == 1)
            {
                if (LevelManager.Instance.PlaceLadderAt(xPosition, yPosition))
                {
                    InventoryManager.Instance.RemoveItems(ItemType.Ladder, 1);
                }
            }
        }
    }

    void CrackBlock()
    {
        // Same column and row rounding as PlaceLadder.
        int xPosition = (int)(transform.position.x + 0.5f);
        int yPosition = -(int)(transform.position.y + (transform.position.y > 0 ? 0.5f : -0.5f));

        // The target is the neighbouring tile in the swing direction; any other animation name
        // cracks nothing.
        switch (currentAnimation.AnimationName)
        {
            case "SwingLeft":
                xPosition--;
                break;
            case "SwingRight":
                xPosition++;
                break;
            case "SwingUp":
                yPosition--;
                break;
            case "SwingDown":
                yPosition++;
                break;
            default:
                return;
        }

        // Rows above row 0 are never cracked, for example SwingUp from row 0.
        if (yPosition < 0) return;

        LevelManager.Instance.CrackBlock(xPosition, yPosition);
    }

    void SetAnimation(string name)
    {
        PlayerAnimation animation = null;

        foreach (var anim in Animations)
        {
            if (anim.AnimationName == name)
            {
                animation = anim;
                break;
            }
        }

        // An unknown name leaves the current animation, frame and timer untouched.
        if (animation == null) return;

        currentAnimation = animation;
        // Every successful call restarts from frame 0, which is why callers compare names before
        // switching.
        frameIndex = 0;
        elapsedFrame = 0;

        // Mirroring comes from the animation's Flipped flag.
        spriteRenderer.flipX = currentAnimation.Flipped;
    }

    void UpdateGrounded()
    {
        bool previousGrounded = isGrounded;
        bool[] grounded = new bool[3];
        RaycastHit2D hit;
        // Three rays go straight down from the capsule's centre and its left and right edges, each
        // reaching 0.1 below the bounds and hitting only layerMask; a single hit counts as
        // grounded, so standing over an edge still counts.
        Vector2 point = capsule.bounds.center;

        hit = Physics2D.Raycast(point, -Vector2.up, capsule.bounds.extents.y + 0.1f, layerMask);
        if (hit.collider != null)
        {
            grounded[0] = true;
        }

        point = capsule.bounds.center;
        point.x -= capsule.bounds.extents.x;
        hit = Physics2D.Raycast(point, -Vector2.up, capsule.bounds.extents.y + 0.1f, layerMask);
        if (hit.collider != null)
        {
            grounded[1] = true;
        }

        point = capsule.bounds.center;
        point.x += capsule.bounds.extents.x;
        hit = Physics2D.Raycast(point, -Vector2.up, capsule.bounds.extents.y + 0.1f, layerMask);
        if (hit.collider != null)
        {
            grounded[2] = true;
        }

        isGrounded = grounded[0] || grounded[1] || grounded[2];

        // Leaving ground records the height; landing compares it with the current height. Falling
        // from 2 to -3.6 is 5.6, which rounds to 6 > 5, so Kill runs; landing at -3.4 gives 5.4,
        // which rounds to 5 and survives. While airborne the stored height only rises, so a jump
        // is measured from its apex.
        if (previousGrounded == true && isGrounded == false)
        {
            //Start falling
            yposUngrounded = transform.position.y;
        }
        else if (previousGrounded == false && isGrounded == true)
        {
            //Done falling
            if (Mathf.Round(yposUngrounded - transform.position.y) > maxFallDistance)
            {
                //Die
                Kill();
            }
        }
        else if (previousGrounded == false && isGrounded == false)
        {
            //Keep falling
            yposUngrounded = Mathf.Max(yposUngrounded, transform.position.y);
        }

        // On a ladder the reference height follows the player, so climbing down never counts as a
        // fall.
        if (onLadder) yposUngrounded = transform.position.y;
    }

    void UpdateOnLadder()
    {

        bool previousOnLadder = onLadder;
        onLadder = false;

        // Column via Mathf.Round; row from y + 0.5, rounded and negated: y = -2.3 gives -2, so row
        // 2.
        int xPosition = (int)Mathf.Round(transform.position.x);
        int yPosition = -(int)Mathf.Round(transform.position.y + 0.5f);

        // A ladder in either the player's row or the row below sets onLadder.
        onLadder = LevelManager.Instance.GetTileTypeAt(xPosition, yPosition) == TileType.Ladder || LevelManager.Instance.GetTileTypeAt(xPosition, yPosition + 1) == TileType.Ladder;

        if (onLadder)
        {
            // Grabbing a ladder mid-fall uses the same rounded distance check as landing, so a
            // long fall still kills without reaching ground.
            if (!previousOnLadder && !isGrounded && Mathf.Round(yposUngrounded - transform.position.y) > maxFallDistance)
            {
                Kill();
                return;
            }

            // Any vertical motion is cancelled on the ladder, stopping a fall or a jump and
            // switching to Climb.
            if (rigidBody.velocity.y != 0)
            {
                rigidBody.velocity = Vector2.zero;
                SetAnimation("Climb");
            }
        }
    }
}
