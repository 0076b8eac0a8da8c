/*
 * Drives a networked top-down 2D character through UNET, either steered by a local player or run
 * by the server as a bot that chases the nearest non-bot character. Each Update turns an axis
 * vector into an angle and then one of four facings. The axis comes from keyboard input, from bot
 * chase logic, or from the synced rigidbody velocity on copies without authority. The facing picks
 * which of four child sprite objects is active and which Animator receives the speed, swing, hurt
 * and death parameters. Swings, hits, deaths and names are applied locally first and then mirrored
 * through Command/ClientRpc pairs tagged with playerControllerId. On death, input stops; a player
 * counts down to a respawn, and a bot is destroyed.
 */
using System.Collections;

using UnityEngine.Networking;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class SimpleCharacterController : NetworkBehaviour
{
    /// <summary>
    /// Values reach the Animator as the "Expression" integer through SetExpression: Neutral is 0,
    /// then Angry 1, Smile 2 and Surprised 3.
    /// </summary>
    private enum Expression
    {
        Neutral = 0,
        Angry,
        Smile,
        Surprised
    };

    public float moveSpeed = 70f;
    public float m_MovementSmoothing = 0.1f;   
    public bool normalizedMovement = true;
    /// <summary>
    /// Hit probes a circle of hitRadius centred hitDistance ahead of the character; with the
    /// defaults that is a 1.5 radius circle 0.5 units in front.
    /// </summary>
    public float hitDistance = 0.5f;
    public float hitRadius = 1.5f;
    public float respawnCountdown = 5f;
    /// <summary>
    /// Seconds a bot waits between its own swings, enforced through isDelaying and the HitDelay
    /// coroutine.
    /// </summary>
    public float hitDelay = 2f;
    public bool isBot = false;

    public GameObject upObject, leftObject, rightObject, downObject;

    /// <summary>
    /// Degrees clockwise from up, as produced by Atan2(x, y). It starts at 180 (Down) and keeps its
    /// last value while there is no input, so the character holds its facing.
    /// </summary>
    private float angle = 180;
    public float deathTime = 0;
    
    

    private Rigidbody2D rb;
    private Animator currentAnimator;
    
    private Direction currentDirection;
    private Vector2 axisVector = Vector2.zero;
    private Vector2 currentDirectionV2;
    private Direction previousDirection = Direction.Down;
    private Vector3 currentVelocity = Vector3.zero;

    private float speed = 0;
    DoAction doAction;
    bool isDead = false;
    SimpleCharacterController botTarget;
    /// <summary>
    /// True while a bot's swing cooldown runs; it is set before HitDelay starts and cleared when
    /// the coroutine ends.
    /// </summary>
    bool isDelaying = false;

    void Start()
    {  
        rb = GetComponent<Rigidbody2D>();

        // Showing only the down sprite matches previousDirection starting as Down, so the first
        // Update swaps sprites only if the facing differs.
        upObject.SetActive(false);
        leftObject.SetActive(false);
        rightObject.SetActive(false);
        downObject.SetActive(true);
        
        currentAnimator = downObject.GetComponent<Animator>();

        if (!isBot)
            doAction = GetComponent<DoAction>();
        
        if (hasAuthority)
        {
            if (!isBot)
            {
                Camera.main.GetComponent<CameraManager>().Init(transform);
                gameObject.name = "Player " + this.playerControllerId;
                
                // The host calls the Rpc directly; a client instead sends a Command, and the
                // server renames its own copy and then broadcasts the Rpc.
                if (isServer)
                    RpcRenameGo(playerControllerId);
                else
                    CmdRenameGo(playerControllerId);


            }
            else
            {
                // A bot picks its first target here and then refreshes it every Update.
                FindTargets();
            }
        }
    }

    [ClientRpc]
    private void RpcSetDeath(bool isDeath)
    {
        // The copy with authority already set the bool in SetDeath, so only the other copies apply
        // it.
        if (!hasAuthority)
            currentAnimator.SetBool("death", isDeath);
    }

    [Command]
    private void CmdSetDeath(bool isDeath)
    {
        currentAnimator.SetBool("death", isDeath);
        RpcSetDeath(isDeath);
    }
    

    [Command]
    public void CmdSetHurt(NetworkInstanceId netid, short senderId)
    {
        Debug.Log("CmdSetHurt");
        // Before applying anything, the server checks that the target exists, has a controller, is
        // not the attacker itself, and is close to the attacker's server-side position.
        GameObject target = NetworkServer.FindLocalObject(netid);
        if (target == null)
            return;
        SimpleCharacterController obj = target.GetComponent<SimpleCharacterController>();
        if (obj == null || obj.netId == this.netId || !IsWithinHitReach(obj))
            return;
        
        obj.SetHurt();                
        // Damage is dealt only where the target has authority; on the server, that covers bots and
        // the host's own player.
        if (obj.hasAuthority) 
        {
            
            Health health = obj.gameObject.GetComponent<Health>();
            if (health)
                health.DealDamage(1);
        }
        
        RpcSetHurt(netid, senderId);
    }

    private bool IsWithinHitReach(SimpleCharacterController target)
    {
        // This circle of hitDistance plus hitRadius around the attacker contains the whole forward
        // probe circle used by Hit, so any collider the probe touched also touches it.
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, hitDistance + hitRadius);
        foreach (Collider2D item in hitColliders)
        {
            if (item.gameObject == target.gameObject)
                return true;
        }
        return false;
    }

    [ClientRpc]
    public void RpcSetHurt(NetworkInstanceId netid, short senderId)
    {
        Debug.Log("RpcSetHurt");
        // The sender already played the hurt locally in Hit, so it skips the replay; a bot's hit
        // comes from the server, so every client copy applies it.
        if (senderId != playerControllerId || (isBot && !isServer))
        {
            SimpleCharacterController obj = ClientScene.FindLocalObject(netid).GetComponent<SimpleCharacterController>();
            
            obj.SetHurt();            
            if (obj.hasAuthority)
            {
                Health health = obj.gameObject.GetComponent<Health>();
                if (health)
                    health.DealDamage(1);
            }
        }
    }

    [Command]
    private void CmdSwing(short senderId)
    {
        currentAnimator.SetTrigger("swing");
        RpcSwing(senderId);
    }
    [ClientRpc]
    private void RpcSwing(short senderId)
    {
        // Skips the client that started the swing, which already triggered the animation locally;
        // a bot swings on the server, so every client copy plays it.
        if (senderId != playerControllerId || (isBot && !isServer))
        {
            currentAnimator.SetTrigger("swing");
        }
    }
    [Command]
    private void CmdRenameGo(short senderId)
    {
        gameObject.name = "Player " + senderId;
        RpcRenameGo(senderId);
    }
    [ClientRpc]
    private void RpcRenameGo(short senderId)
    {
        gameObject.name = "Player " + senderId;
    }

    public override void OnSetLocalVisibility(bool vis)
    {
        base.OnSetLocalVisibility(vis);
        

        Debug.Log("OnSetLocalVisibility");
        FindTargets();
    }

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
        Debug.Log("OnStartAuthority");

        FindTargets();
    }

    void FindTargets()
    {
        // This scans a fixed radius of 20. Each non-bot character found overwrites the previous
        // one, so the last in collider order wins. Colliders without a controller throw on c.isBot
        // and are skipped by the empty catch. If nothing is found, botTarget keeps its old value.
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position, 20);

        for (int i = 0; i < hitColliders.Length; i++)
        {
            try
            {
                SimpleCharacterController c = hitColliders[i].gameObject.GetComponent<SimpleCharacterController>();
                if (!c.isBot)
                    botTarget = c;
            }
            catch
            {
            }



        }

    }

    // Update is called once per frame
    void Update()
    {
        // A dead character skips all movement, facing updates and input until RespawnCountdown
        // clears isDead.
        if (isDead)
            return;
        
        // Only the server, which owns the bot, runs its AI; client copies follow its RPCs.
        if (isBot && hasAuthority)
        {
            FindTargets();

            if (botTarget)
            {
                float[] dist = new float[1];
                bool didHit = false;
                for (int i = 0; i < 1; i++)
                {


                    dist[i] = Vector2.Distance(botTarget.transform.position, transform.position);

                    // Once the target is within hitRadius, the bot swings at most once per
                    // cooldown; if the target is dead, the bot only starts a 10 second wait.
                    if (dist[i] < hitRadius && !didHit)
                    {
                        if (!isDelaying)
                        {
                            if (botTarget.isDead)
                            {
                                isDelaying = true;
                                StartCoroutine(HitDelay(10));
                            }
                            else
                            {
                                isDelaying = true;

                                StartCoroutine(HitDelay(hitDelay));
                                currentAnimator.SetTrigger("swing");
                                // The bot runs on the server, so it broadcasts with the Rpc rather
                                // than a Command.
                                RpcSwing(playerControllerId);
                                Hit();
                            }
                        }

                        didHit = true;
                    }

                }


        
            

                // While in range, the bot stops dead; otherwise it steers along the unit vector
                // toward its target.
                if (didHit)
                {
                    rb.velocity = Vector2.zero;
                    axisVector = Vector2.zero;
                }
                else
                {
                    if (botTarget != null)
                        axisVector = (botTarget.transform.position - transform.position).normalized;
                }
            }
        }


        // Speed is read from the real velocity and feeds the Animator's "speed" float.
        speed = rb.velocity.magnitude;

        if (hasAuthority)
        {
            if (!isBot) {
                axisVector = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
            }
        } else { 
            // Remote copies get no input, so their facing is derived from the synced velocity
            // instead.
            axisVector = rb.velocity;
        }
        

        

        if (normalizedMovement)
        {
            axisVector.Normalize();
        }
        
        if (axisVector.x != 0 || axisVector.y != 0)
        {
            // Examples: an axis of (1,0) gives 90 and faces Right; (0,-1) gives 180 and faces
            // Down; a normalised (-1,-1) gives -135 and faces Left. An exact diagonal of 45 falls
            // into Right.
            angle = Mathf.Atan2(axisVector.x, axisVector.y) * Mathf.Rad2Deg;
            angle = Mathf.RoundToInt(angle);
        }



        if (angle > -45 && angle < 45) //Up
        {
            currentDirection = Direction.Up;
            currentDirectionV2 = Vector2.up;
        }
        else if (angle < -135 || angle > 135) //Down
        {
            currentDirection = Direction.Down;
            currentDirectionV2 = Vector2.down;
        }
        else if (angle >= 45 && angle <= 135) //Right
        {
            currentDirection = Direction.Right;
            currentDirectionV2 = Vector2.right;
        }
        else if (angle <= -45 && angle >= -135) //Left
        {
            currentDirection = Direction.Left;
            currentDirectionV2 = Vector2.left;
        }


        // Remote copies switch sprites only when moving faster than 0.1, so a copy at rest does
        // not flip facing on velocity noise.
        if (previousDirection != currentDirection && (hasAuthority || speed > 0.1f))
        {
            if (currentDirection == Direction.Up)
            {
                upObject.SetActive(true);
                rightObject.SetActive(false);
                leftObject.SetActive(false);
                downObject.SetActive(false);
                currentAnimator = upObject.GetComponent<Animator>();
            }

            else if (currentDirection == Direction.Down)
            {
                upObject.SetActive(false);
                rightObject.SetActive(false);
                leftObject.SetActive(false);
                downObject.SetActive(true);
                currentAnimator = downObject.GetComponent<Animator>();
            }

            else if (currentDirection == Direction.Right)
            {
                upObject.SetActive(false);
                rightObject.SetActive(true);
                leftObject.SetActive(false);
                downObject.SetActive(false);
                currentAnimator = rightObject.GetComponent<Animator>();
            }

            else if (currentDirection == Direction.Left)
            {
                upObject.SetActive(false);
                rightObject.SetActive(false);
                leftObject.SetActive(true);
                downObject.SetActive(false);

                currentAnimator = leftObject.GetComponent<Animator>();
            }

            // Bots never fetch a DoAction in Start, so only players forward the facing.
            if (!isBot)
                doAction.SwitchSide(currentDirection);

                }

        currentAnimator.SetFloat("speed", speed);
        previousDirection = currentDirection;





        if (hasAuthority && !isBot)
        {
            // The swing animation and the hit test run immediately on the local copy, and the
            // swing is then mirrored to the others.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                currentAnimator.SetTrigger("swing");
                Hit();
                if (isServer)
                    RpcSwing(playerControllerId);
                else
                    CmdSwing(playerControllerId);

            }
            else if (Input.GetKeyDown(KeyCode.E))
            {
                doAction.Action(currentDirectionV2);
            }
        }
    }

    void FixedUpdate()
    {
        // Only the copy with authority writes velocity.
        if (hasAuthority)
        {
            Move();            
        }
    }

    private void PlayAnimation(string animationName)
    {
        currentAnimator.Play(animationName, 0);
    }

    private void SetExpression(Expression expressionToSet)
    {
        // The expression is not set while facing up.
        if (currentDirection != Direction.Up)
        {
            currentAnimator.SetInteger("Expression", (int)expressionToSet);
        }


    }

    private void Move()
    {
        // For example, with the defaults of speed 70 and Unity's default fixed step of 0.02, the
        // full-axis target is 70*10*0.02 = 14 units per second.
        Vector2 targetVelocity = new Vector2(axisVector.x * moveSpeed * 10, axisVector.y * moveSpeed * 10) * Time.fixedDeltaTime;
        // SmoothDamp eases toward the target over about m_MovementSmoothing seconds, and
        // currentVelocity carries its damping state between calls.
        this.rb.velocity = Vector3.SmoothDamp(rb.velocity, targetVelocity, ref currentVelocity, m_MovementSmoothing);
    }

    private void Hit()
    { 
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll((Vector2)transform.position + currentDirectionV2 * hitDistance, hitRadius);

        Debug.Log("Hit " + hitColliders.Length);
        foreach (Collider2D item in hitColliders)
        {
            Debug.Log("go name " + item.gameObject.name);
            if (item.gameObject != this) {
                Debug.Log("item.gameObject [ " + item.gameObject.name + " ]");
                SimpleCharacterController c = item.gameObject.GetComponent<SimpleCharacterController>();
            // Matching netId excludes the attacker's own collider.
            if (c != null && c.netId != this.netId)
                {
                c.SetHurt();                    
                    if (c.hasAuthority)
                    {
                        Health health = c.gameObject.GetComponent<Health>();
                        if (health)
                            health.DealDamage(1);
                    }
                    // The attacker's playerControllerId travels with the report so that the
                    // attacker's own client can skip the replay in RpcSetHurt.
                    if (isServer)
                        RpcSetHurt(c.netId, playerControllerId);
                    else
                        CmdSetHurt(c.netId, playerControllerId);

            }
            }


        }
    }


    /// <summary>
    /// The trigger goes to whichever facing Animator is current at the time of the call.
    /// </summary>
    public void SetHurt()
    {
        currentAnimator.SetTrigger("hurt");
    }

    /// <summary>
    /// Zeroing the axis stops the next Move from pushing the body.
    /// </summary>
    public void SetDeath()
    {
        currentAnimator.SetBool("death", true);
        isDead = true;
        axisVector = Vector2.zero;
        if (hasAuthority)
        {
            deathTime = Time.time;

            if (!isBot)
                StartCoroutine(RespawnCountdown());
            else
                NetworkServer.Destroy(gameObject);
        }
        
        if (isServer)
            RpcSetDeath(true);
        else
            CmdSetDeath(true);
    }

    IEnumerator RespawnCountdown()
    {
        // This waits until respawnCountdown seconds have passed since deathTime; for example, a
        // death at 12.0 with 5 revives at the first frame end after 17.0.
        while (Time.time - deathTime < respawnCountdown)
        {
            yield return new WaitForEndOfFrame();
        }

        isDead = false;
        currentAnimator.SetBool("death", false);
        if (isServer)
            RpcSetDeath(false);
        else
            CmdSetDeath(false);
        Health h = gameObject.GetComponent<Health>();
        if (h)
            h.DealDamage(-h.healthMax);
    }


    IEnumerator HitDelay(float delay)
    {
        float timeLeft = delay;
        // The countdown subtracts each frame's deltaTime, so a 2 second delay at 60 fps lasts
        // about 120 frames before isDelaying is cleared.
        while (timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        isDelaying = false;

    }


}
