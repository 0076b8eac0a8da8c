/*
 * Drives the example scene through Program.BuildScene and Program.Play, then checks what the
 * game's behaviours leave behind: the shown facing sprite, Animator values, health and hearts,
 * parents and positions. Each test builds its own scene, because Engine keeps one static world. A
 * Play(1) with no keys often sits between two presses, since Input reports a key down only on the
 * frame it goes from released to held. Client and server roles are imitated by clearing isServer
 * or hasAuthority on a spawned behaviour and calling its Cmd and Rpc methods by hand, through
 * Look.Rpc where they are not public.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The stand-in keeps one world a process, as the engine does: tests run one at a time, each on a
// fresh scene from the example.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Look
{
    /// <summary>
    /// Names of the active facing children in up, right, down, left order; a single entry means
    /// exactly one facing shows.
    /// </summary>
    public static string[] Shown(SimpleCharacterController c) =>
        new[] { c.upObject, c.rightObject, c.downObject, c.leftObject }.Where(o => o.activeSelf).Select(o => o.name).ToArray();

    public static Animator Animator(GameObject sprite) => sprite.GetComponent<Animator>();
    public static Health Health(SimpleCharacterController c) => c.GetComponent<Health>();
    /// <summary>
    /// Material names of the five hearts in order, e.g. "Ok Ok Ok Minus Minus" for health 3.
    /// </summary>
    public static string Hearts(Health health) => string.Join(" ", health.healthHolder.sprites.Select(s => s.material.name));

    /// <summary>Delivers the server's RPC to a client's copy, which the host-only stand-in never holds apart.</summary>
    public static void Rpc(object copy, string name, params object[] args) =>
        copy.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(copy, args);
}

public class WalkingTests
{
    [Fact]
    public void RightArrowWalksThePlayerRightWithTheCameraOverIt()
    {
        var scene = Program.BuildScene();
        Program.Play(30, KeyCode.RightArrow);
        var player = scene.Player;
        Assert.Equal("Player 0", player.gameObject.name);
        Assert.Equal(new[] { "right" }, Look.Shown(player));
        // 30 frames of 0.02 s are 0.6 s, or at most 8.4 units at 14 units a second, so the bound
        // of 5 allows for a slower start.
        Assert.Equal(14, player.GetComponent<Rigidbody2D>().velocity.x, 0.1);
        Assert.True(player.transform.position.x > 5);
        Assert.Equal(new Vector3(player.transform.position.x, 0, -10), scene.Camera.transform.position);
    }

    [Fact]
    public void ACopyWithoutAuthorityFacesItsVelocityOnlyWhileMovingFast()
    {
        var scene = Program.BuildScene();
        var copy = scene.Player;
        // Without authority the copy ignores the held RightArrow and faces by its body's velocity
        // instead.
        copy.hasAuthority = false;
        var body = copy.GetComponent<Rigidbody2D>();
        body.velocity = new Vector2(0, 3);
        Program.Play(1, KeyCode.RightArrow);
        Assert.Equal(new[] { "up" }, Look.Shown(copy));
        // A speed of 0.05 is too slow to turn the copy, so it keeps facing up.
        body.velocity = new Vector2(0.05f, 0);
        Program.Play(1);
        Assert.Equal(new[] { "up" }, Look.Shown(copy));
        body.velocity = new Vector2(-2, 0);
        Program.Play(1);
        Assert.Equal(new[] { "left" }, Look.Shown(copy));
    }
}

public class CombatTests
{
    [Fact]
    public void SpaceSwingsAndHurtsTheCharacterAheadButNeverItself()
    {
        var scene = Program.BuildScene();
        // The player starts facing down and the bot stands 30 units away, so the swing hurts
        // nobody; only the down sprite's Animator records it.
        Program.Play(1, KeyCode.Space);
        Assert.True(Look.Animator(scene.Player.downObject).values.ContainsKey("swing"));
        Assert.Equal(5, Look.Health(scene.Bot).healthCurrent);
        Assert.Equal(5, Look.Health(scene.Player).healthCurrent);

        // 2.4 units straight below the player is within a downward swing's reach. The frame
        // without Space releases the key so the next press counts.
        scene.Bot.transform.position = new Vector3(0, -2.4f, 0);
        Program.Play(1);
        Program.Play(1, KeyCode.Space);
        Assert.True(Look.Animator(scene.Bot.upObject).values.ContainsKey("hurt"));
        Assert.Equal(4, Look.Health(scene.Bot).healthCurrent);
        Assert.Equal(5, Look.Health(scene.Player).healthCurrent);
    }

    [Fact]
    public void HeartsFollowHealthKeptWithinItsBounds()
    {
        var scene = Program.BuildScene();
        // One frame first, so every behaviour's Start has run before health is touched.
        Program.Play(1);
        var health = Look.Health(scene.Player);
        health.DealDamage(2);
        Program.Play(1);
        Assert.Equal(3, health.healthCurrent);
        Assert.Equal("Ok Ok Ok Minus Minus", Look.Hearts(health));
        // Negative damage heals, but health stays capped at 5.
        health.DealDamage(-10);
        Program.Play(1);
        Assert.Equal(5, health.healthCurrent);
        Assert.Equal("Ok Ok Ok Ok Ok", Look.Hearts(health));
    }

    [Fact]
    public void ADeadPlayerStaysDownUntilItRespawnsWhileADeadBotIsDestroyed()
    {
        var scene = Program.BuildScene();
        Program.Play(1);
        var health = Look.Health(scene.Player);
        health.DealDamage(10);
        Assert.Equal(0, health.healthCurrent);
        // Dead, the player neither walks nor swings through 240 frames, 4.8 s, of held keys.
        Program.Play(240, KeyCode.RightArrow, KeyCode.Space);
        var animator = Look.Animator(scene.Player.downObject);
        Assert.Equal(true, animator.values["death"]);
        Assert.False(animator.values.ContainsKey("swing"));
        Assert.Equal(0, scene.Player.transform.position.x);
        // 20 more frames bring it back at full health, so it respawns between 4.8 s and 5.2 s
        // after dying.
        Program.Play(20);
        Assert.Equal(false, animator.values["death"]);
        Assert.Equal(5, health.healthCurrent);
        Assert.Equal("Ok Ok Ok Ok Ok", Look.Hearts(health));
        Program.Play(5, KeyCode.RightArrow);
        // Dying this time while walking, the position measured after 50 frames does not change
        // over 50 more.
        health.DealDamage(10);
        Program.Play(50, KeyCode.RightArrow);
        var stop = scene.Player.transform.position.x;
        Program.Play(50, KeyCode.RightArrow);
        Assert.Equal(stop, scene.Player.transform.position.x, 0.01);

        var bot = scene.Bot;
        // Five damage kills the bot from full health. Unlike the player it is destroyed at once,
        // so its netId finds nothing and no collider answers at (30, 0).
        Look.Health(bot).DealDamage(5);
        Assert.False(bot);
        Assert.Null(NetworkServer.FindLocalObject(bot.netId));
        Assert.Empty(Physics2D.OverlapCircleAll(new Vector2(30, 0), 1));
    }

    [Fact]
    public void ABotChasesANearPlayerAndStrikesEachHitDelayButWaitsLongerOnADeadOne()
    {
        var scene = Program.BuildScene();
        var health = Look.Health(scene.Player);
        // From 30 units away the bot stays put for 50 frames; from 10 it closes in within 10
        // frames.
        Program.Play(50);
        Assert.Equal(30, scene.Bot.transform.position.x);
        scene.Bot.transform.position = new Vector3(10, 0, 0);
        Program.Play(10);
        Assert.True(scene.Bot.transform.position.x < 9);

        // At 1.2 units the first strike has landed after one frame. The next comes 96 to 105
        // frames later, that is 1.92 to 2.10 s.
        scene.Bot.transform.position = new Vector3(1.2f, 0, 0);
        Program.Play(1);
        Assert.Equal(4, health.healthCurrent);
        Program.Play(95);
        Assert.Equal(4, health.healthCurrent);
        Program.Play(10);
        Assert.Equal(3, health.healthCurrent);

        // After this death the player is back at 5 within 400 frames and the bot has not struck
        // again; its next strike falls within the 250 frames after.
        health.DealDamage(10);
        Program.Play(400);
        Assert.Equal(5, health.healthCurrent);
        Program.Play(250);
        Assert.Equal(4, health.healthCurrent);
    }

    [Fact]
    public void ABotsCopyOnAClientLeavesItsSwingsAndHitsToTheServer()
    {
        var scene = Program.BuildScene();
        var bot = scene.Bot;
        // Made into a client's copy without server role or authority, the bot must not hurt the
        // player even 1.2 units away.
        bot.isServer = bot.hasAuthority = false;
        bot.transform.position = new Vector3(1.2f, 0, 0);
        Program.Play(1);
        var health = Look.Health(scene.Player);
        Assert.Equal(5, health.healthCurrent);
        // What the server would send is delivered by hand: the swing RPC animates the copy and
        // RpcSetHurt applies the hit.
        Look.Rpc(bot, "RpcSwing", bot.playerControllerId);
        Assert.True(Look.Animator(bot.downObject).values.ContainsKey("swing"));
        bot.RpcSetHurt(scene.Player.netId, bot.playerControllerId);
        Assert.Equal(4, health.healthCurrent);
    }

    [Fact]
    public void TheServerHurtsOnlyATargetInReachOfAClientsHit()
    {
        var scene = Program.BuildScene();
        Program.Play(1);
        var player = scene.Player;
        var bot = Look.Health(scene.Bot);
        scene.Bot.transform.position = new Vector3(5, 0, 0);
        // 5 units is out of reach and 2 is within it. An unknown netId and the sender's own netId
        // both pass without throwing and leave the player at 5.
        player.CmdSetHurt(scene.Bot.netId, 0);
        Assert.Equal(5, bot.healthCurrent);
        scene.Bot.transform.position = new Vector3(2, 0, 0);
        player.CmdSetHurt(scene.Bot.netId, 0);
        Assert.Equal(4, bot.healthCurrent);
        player.CmdSetHurt(new NetworkInstanceId(uint.MaxValue), 0);
        player.CmdSetHurt(player.netId, 0);
        Assert.Equal(5, Look.Health(player).healthCurrent);
    }
}

public class CarryingTests
{
    static Transform Container(Scene scene) => scene.Player.GetComponent<DoAction>().itemContainer;

    /// <summary>Takes the item where it lies, then drops it with the held position beside the ruin.</summary>
    static void Deliver(Scene scene, Interactable item)
    {
        // Standing on the item puts it in reach. (-7, -1) is about 1.41 from the ruin's centre at
        // (-8, 0), inside its radius of 2.
        scene.Player.transform.position = item.transform.position;
        Program.Play(1, KeyCode.E);
        scene.Player.transform.position = new Vector3(-7, -1, 0);
        // Frames without E between presses, so each E counts as a new press.
        Program.Play(1);
        Program.Play(1, KeyCode.E);
        Program.Play(1);
    }

    [Fact]
    public void EPicksUpAnItemInReachWhichThenGoesWithThePlayer()
    {
        var scene = Program.BuildScene();
        var log = scene.Items[0];
        // 20 units up, nothing is in reach, so E takes nothing.
        scene.Player.transform.position = new Vector3(0, 20, 0);
        Program.Play(1, KeyCode.E);
        Assert.Null(log.transform.parent);

        scene.Player.transform.position = Vector3.zero;
        Program.Play(1);
        Program.Play(1, KeyCode.E);
        Assert.Equal(Container(scene), log.transform.parent);
        Program.Play(10, KeyCode.RightArrow);
        // A carried log stays one unit above the player, the container's offset, as the player
        // moves.
        Assert.Equal(scene.Player.transform.position + new Vector3(0, 1, 0), log.transform.position);
        // While the log is held, its side colliders no longer turn up in overlap queries.
        Assert.DoesNotContain(Physics2D.OverlapCircleAll(log.transform.position, 1), c => c.transform.parent == log.transform);
    }

    [Fact]
    public void AHeldItemShowsTheSideThePlayerFaces()
    {
        var scene = Program.BuildScene();
        var log = scene.Items[0];
        // The player starts 2 units from Log 1 at (2, 0), close enough for E to take it at once.
        Program.Play(1, KeyCode.E);
        Program.Play(5, KeyCode.UpArrow);
        Assert.True(log.objVertical.activeSelf);
        Assert.False(log.objHorizontal.activeSelf);
        Program.Play(5, KeyCode.LeftArrow);
        Assert.True(log.objHorizontal.activeSelf);
        Assert.False(log.objVertical.activeSelf);
    }

    [Fact]
    public void EDropsTheHeldItemAheadOnTheGroundToBeTakenAgain()
    {
        var scene = Program.BuildScene();
        var log = scene.Items[0];
        Program.Play(1, KeyCode.E);
        Program.Play(3, KeyCode.RightArrow);
        Program.Play(1, KeyCode.E);
        Assert.Null(log.transform.parent);
        // Facing right, the log lands two units ahead with its collider on again, and a fresh E
        // takes it back.
        Assert.Equal(scene.Player.transform.position + new Vector3(2, 0, 0), log.transform.position);
        Assert.True(log.objHorizontal.GetComponent<Collider2D>().enabled);
        Program.Play(1);
        Program.Play(1, KeyCode.E);
        Assert.Equal(Container(scene), log.transform.parent);
    }

    [Fact]
    public void ADroppedItemTheRuinNeedsIsAddedThereAndOneItDoesNotNeedLands()
    {
        var scene = Program.BuildScene();
        Deliver(scene, scene.Items[0]);
        // The needed log is destroyed and counted on the sign. The stone is not needed, so it
        // stays on the ground and the stone count stays 0.
        Assert.False(scene.Items[0]);
        Assert.Equal("1", scene.Ruin.Sign.Logs.text);

        var stone = scene.Items[2];
        Deliver(scene, stone);
        Assert.True(stone);
        Assert.Null(stone.transform.parent);
        Assert.Equal("0", scene.Ruin.Sign.Stones.text);
        Assert.True(scene.Ruin.DestroyedBuilding.activeSelf);
    }

    [Fact]
    public void TheLastNeededLogRepairsTheRuinAndRemovesItsSign()
    {
        var scene = Program.BuildScene();
        Deliver(scene, scene.Items[0]);
        // Two logs finish the repair: the ruin swaps buildings and its sign is destroyed.
        Deliver(scene, scene.Items[1]);
        Assert.False(scene.Ruin.DestroyedBuilding.activeSelf);
        Assert.True(scene.Ruin.RepairedBuilding.activeSelf);
        Assert.False(scene.Ruin.Sign);
    }

    [Fact]
    public void AClientsPickUpAndDropGoThroughTheServerAlike()
    {
        var scene = Program.BuildScene();
        var log = scene.Items[0];
        // With DoAction's isServer off, E still picks up and drops the log as on the host. Facing
        // down from the start, the player drops the log two units below.
        scene.Player.GetComponent<DoAction>().isServer = false;
        Program.Play(1, KeyCode.E);
        Assert.Equal(Container(scene), log.transform.parent);
        Program.Play(1);
        Program.Play(1, KeyCode.E);
        Assert.Null(log.transform.parent);
        Assert.Equal(scene.Player.transform.position + new Vector3(0, -2, 0), log.transform.position);
        Program.Play(1);
        Program.Play(1, KeyCode.E);
        // A drop that the server sends to a client's copy puts the held log at the given point.
        Look.Rpc(log, "RpcDrop", new Vector2(4, 4), log.playerControllerId);
        Assert.Null(log.transform.parent);
        Assert.Equal(new Vector3(4, 4, 0), log.transform.position);
    }
}
