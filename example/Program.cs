// The start: does the engine's part and no more. It builds from the real classes of src/ the scene that
// a scene file and prefabs would hold (art is left out), spawns its networked objects as the host, then
// reads lines of "<frames> [KeyCode ...]" from standard input, runs those frames with the keys held and
// prints what a player would see.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>The objects of the scene that the start and the tests look at.</summary>
public class Scene
{
    /// <summary>
    /// The two characters built by Character. Only the player is spawned as the host's local
    /// player; the bot keeps no player id.
    /// </summary>
    public SimpleCharacterController Player, Bot;
    /// <summary>
    /// The three pickups in build order: two logs, then the stone. The tests index into this array.
    /// </summary>
    public Interactable[] Items;
    public Build Ruin;
    public CameraManager Camera;
}

public static class Program
{
    public static void Main()
    {
        // One scene serves every input line, so positions, health and held items carry over from
        // line to line until the input ends.
        var scene = BuildScene();
        // Reads until standard input ends, when ReadLine gives null.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Each word after the count must be a KeyCode name spelled exactly as in the enum,
            // case included. An unknown word becomes null so the check below can reject the whole
            // line. For "30 RightArrow E" this gives [RightArrow, E].
            var keys = words.Skip(1).Select(w => Enum.IsDefined(typeof(KeyCode), w) ? Enum.Parse<KeyCode>(w) : (KeyCode?)null).ToArray();
            // Rejects a blank line, a count that is not a whole number, a negative count or any
            // unknown key. A count of 0 is accepted: it sets the keys and runs no frames.
            if (words.Length == 0 || !int.TryParse(words[0], out int frames) || frames < 0 || keys.Contains(null))
            {
                Console.Error.WriteLine($"skipped \"{line}\": give a number of frames, then the KeyCode names of the keys held");
                continue;
            }
            Play(frames, keys.Select(k => k.Value).ToArray());
            Show(scene);
        }
    }

    /// <summary>Runs the frames with these keys held, as a line of input does.</summary>
    public static void Play(int frames, params KeyCode[] keys)
    {
        // The held set is replaced, not added to, so keys left off a line count as released. Input
        // reports a key as pressed only on the frame it goes from released to held. A key named on
        // two lines in a row is therefore pressed once, and pressing it again needs a line without
        // it in between.
        Input.held.Clear();
        Input.held.UnionWith(keys);
        for (int i = 0; i < frames; i++)
            Engine.Frame();
    }

    /// <summary>Builds a fresh scene and spawns it as the host.</summary>
    public static Scene BuildScene()
    {
        // Empties the scene, clock and input so a run or a test starts from nothing; objects of an
        // earlier scene are no longer found by Live or FindLocalObject.
        Engine.Reset();
        var camera = Child(null, "Main Camera");
        // The camera sits at depth -10 while everything else lies at z 0; Show prints this depth.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        var scene = new Scene
        {
            Camera = camera.AddComponent<CameraManager>(),
            Player = Character("Player", 0, false),
            Bot = Character("Bot", 30, true),
            Items = new[] { Item("Log 1", ResType.Log, 2, 0), Item("Log 2", ResType.Log, 0, -5), Item("Stone", ResType.Stone, -3, 4) },
            Ruin = Ruin(),
        };
        // Spawning numbers netIds in this order, counting on from any earlier scene because
        // NetworkServer's counter survives Engine.Reset. Only the player passes 0, the host's
        // local player id; the others keep -1.
        NetworkServer.Spawn(scene.Player.gameObject, 0);
        NetworkServer.Spawn(scene.Bot.gameObject);
        foreach (var item in scene.Items)
            NetworkServer.Spawn(item.gameObject);
        NetworkServer.Spawn(scene.Ruin.gameObject);
        return scene;
    }

    /// <summary>The character prefab; a bot has no DoAction.</summary>
    static SimpleCharacterController Character(string name, float x, bool isBot)
    {
        var character = Child(null, name, x);
        character.AddComponent<Rigidbody2D>();
        character.AddComponent<Collider2D>().radius = 0.5f;
        var controller = character.AddComponent<SimpleCharacterController>();
        controller.isBot = isBot;
        // Four facing children, each with its own Animator. Show and the tests take the active one
        // as the direction faced.
        controller.upObject = Sprite(character, "up");
        controller.leftObject = Sprite(character, "left");
        controller.rightObject = Sprite(character, "right");
        controller.downObject = Sprite(character, "down");
        // Only the player gets DoAction, and its itemContainer hangs one unit above the character.
        if (!isBot)
            character.AddComponent<DoAction>().itemContainer = Child(character, "itemContainer", 0, 1).transform;
        var hearts = Child(character, "HealthHolder").AddComponent<HealthHolder>();
        // Five hearts, Heart 1 to Heart 5. Show compares each heart's material against these two
        // named materials to print + or -.
        hearts.sprites = Enumerable.Range(1, 5).Select(i => Child(hearts.gameObject, "Heart " + i).AddComponent<SpriteRenderer>()).ToArray();
        hearts.material_Ok = new Material { name = "Ok" };
        hearts.material_Minus = new Material { name = "Minus" };
        character.AddComponent<Health>().healthHolder = hearts;
        return controller;
    }

    static GameObject Sprite(GameObject character, string name)
    {
        var sprite = Child(character, name);
        sprite.AddComponent<Animator>();
        return sprite;
    }

    static Interactable Item(string name, ResType resType, float x, float y)
    {
        // Items start as top-level objects, so having a parent later is what marks one as held in
        // Show.
        var item = Child(null, name, x, y).AddComponent<Interactable>();
        item.ResType = resType;
        item.dropRadius = 1;
        item.objHorizontal = Side(item.gameObject, "horizontal");
        item.objVertical = Side(item.gameObject, "vertical");
        item.objVertical.SetActive(false);
        return item;
    }

    static GameObject Side(GameObject item, string name)
    {
        var side = Child(item, name);
        // Each side carries its own collider of radius 0.5. OverlapCircleAll skips inactive
        // objects, so an item is found only through the side that is shown.
        side.AddComponent<Collider2D>().radius = 0.5f;
        side.AddComponent<InteractHolder>();
        return side;
    }

    static Build Ruin()
    {
        // The ruin stands at (-8, 0) with a collider of radius 2, so an overlap query finds it
        // from points within 2 units plus the query's radius.
        var ruin = Child(null, "Ruin", -8);
        ruin.AddComponent<Collider2D>().radius = 2;
        var build = ruin.AddComponent<Build>();
        build.DestroyedBuilding = Child(ruin, "DestroyedBuilding");
        build.RepairedBuilding = Child(ruin, "RepairedBuilding");
        // Starts as a ruin: the repaired building is hidden at first.
        build.RepairedBuilding.SetActive(false);
        build.Sign = Child(ruin, "Sign").AddComponent<Sign>();
        build.Sign.Logs = Child(build.Sign.gameObject, "Logs").AddComponent<TMP_Text>();
        build.Sign.Stones = Child(build.Sign.gameObject, "Stones").AddComponent<TMP_Text>();
        return build;
    }

    static GameObject Child(GameObject parent, string name, float x = 0, float y = 0)
    {
        var child = new GameObject(name);
        // SetParent keeps the world position, so localPosition is set after it to make x and y
        // offsets from the parent; with no parent they are world coordinates.
        child.transform.SetParent(parent?.transform);
        child.transform.localPosition = new Vector3(x, y, 0);
        return child;
    }

    static void Show(Scene scene)
    {
        Console.WriteLine($"== time {Time.time:0.00} s");
        foreach (var character in new[] { scene.Player, scene.Bot })
        {
            // A destroyed character tests false through Object's bool operator, yet its C# object
            // and name stay readable for this line.
            if (!character)
            {
                Console.WriteLine($"  {character.gameObject.name}: gone");
                continue;
            }
            // The first active facing child, checked in the order up, right, down, left.
            var facing = new[] { character.upObject, character.rightObject, character.downObject, character.leftObject }.First(o => o.activeSelf);
            var health = character.GetComponent<Health>();
            var hearts = string.Concat(health.healthHolder.sprites.Select(s => s.material == health.healthHolder.material_Ok ? '+' : '-'));
            // A character counts as dead when its active facing Animator holds death set to true;
            // a missing key means it was never set.
            var dead = facing.GetComponent<Animator>().values.TryGetValue("death", out var death) && (bool)death;
            Console.WriteLine($"  {character.gameObject.name} at {At(character.transform.position)} facing {facing.name}, health {health.healthCurrent}, hearts [{hearts}]{(dead ? ", dead" : "")}");
        }
        // Items are built without a parent, so one with a parent is the one being carried;
        // destroyed items test false and are skipped.
        var held = scene.Items.FirstOrDefault(i => i && i.transform.parent);
        Console.WriteLine($"  {scene.Player.gameObject.name} holds {(held ? held.gameObject.name : "nothing")}");
        foreach (var item in scene.Items)
            Console.WriteLine($"  {item.gameObject.name}: {(!item ? "gone" : item.transform.parent ? "held" : "on the ground at " + At(item.transform.position))}");
        var sign = scene.Ruin.Sign;
        // The sign can be destroyed when the ruin is repaired, so it is tested before its texts
        // are read.
        Console.WriteLine($"  Ruin shows {(scene.Ruin.RepairedBuilding.activeSelf ? "RepairedBuilding" : "DestroyedBuilding")}; sign: {(sign ? $"{sign.Logs.text} logs, {sign.Stones.text} stones" : "gone")}");
        Console.WriteLine($"  camera at {At(scene.Camera.transform.position)}, depth {scene.Camera.transform.position.z}");
    }

    static string At(Vector3 position) => $"({position.x:0.00}, {position.y:0.00})";
}
