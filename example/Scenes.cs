/*
 * Builds every scene in code. RegisterAll maps scene names to builder methods. Each builder calls
 * Session for the shared objects (session, audio and effects, cameras, menu, and a player for
 * playable levels), then adds level geometry through Layout and Block and places hazards by
 * campaign index. The input asset, the pixel sprite and the inactive prefab holder are created
 * lazily and cached in static fields shared by all scenes. The menu helpers stack each button,
 * toggle or slider below the previous one and add it to the screen's navigation order, so creation
 * order decides both layout and navigation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace EldaVel.Example
{
    /// <summary>The game's scenes, built in code the way Unity would load them from their scene files.</summary>
    public static class Scenes
    {
        /// <summary>
        /// Floor, walls, tile rows and exit derive from this. With 30 the floor is centred at 15
        /// and 34 wide, covering x -2 to 32; the walls sit at -0.5 and 30.5; the exit sits at x 28.
        /// </summary>
        public const int LevelLength = 30;
        /// <summary>
        /// The JSON text is cached apart from the asset, so the file is read only once while the
        /// asset can be rebuilt from the text.
        /// </summary>
        static string inputJson;
        static InputActionAsset inputAsset;
        static Sprite pixel;
        static Transform prefabs;

        /// <summary>The scenes' input actions, read once from EldaVel.inputactions next to the program.</summary>
        public static InputActionAsset InputAsset
        {
            get
            {
                // A missing EldaVel.inputactions file makes this getter throw on first use.
                inputJson ??= File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "EldaVel.inputactions"));
                // A UnityEngine.Object tests false when it is null or destroyed, so a destroyed
                // asset is rebuilt from the cached JSON.
                if (!inputAsset) inputAsset = InputActionAsset.FromJson(inputJson);
                return inputAsset;
            }
        }

        /// <summary>The one white placeholder sprite all art uses.</summary>
        public static Sprite Pixel { get { if (!pixel) pixel = NamedSprite("pixel"); return pixel; } }

        /// <summary>
        /// Every named sprite in the scenes comes from Host.BlankSprite under the given name.
        /// </summary>
        public static Sprite NamedSprite(string name) => Host.BlankSprite(name);

        public static void RegisterAll()
        {
            Host.RegisterScene("MainMenu", BuildMainMenu);
            Host.RegisterScene("MovementLab", BuildMovementLab);
            // The copy into index is needed because a C# for-loop variable is shared by all
            // iterations. Capturing i directly would give every lambda the final value,
            // SceneNames.Length.
            for (int i = 0; i < GameSession.SceneNames.Length; i++) { int index = i; Host.RegisterScene(GameSession.SceneNames[i], () => BuildCampaign(index)); }
        }

        /// <summary>Sets a field the way Unity fills a serialized field, private ones included.</summary>
        public static void Set(object target, string field, object value)
        {
            // Walks from the runtime type up through its base types with DeclaredOnly, because
            // GetField does not return private fields that a base class declares. The most derived
            // match wins; if no type has the field, MissingFieldException is thrown.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null) { info.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        // ---- scenes ----

        public static void BuildMainMenu()
        {
            // Index -1 marks a non-campaign scene, and Session adds no player here because the id
            // is not "movement-lab".
            var level = Session("main-menu", "Main Menu", -1);
            level.menuOnly = true; level.recordRuns = false;
            // Session returns the LevelDefinition, which sits on the same object as GameSession,
            // and the menu has already been built there, so the title art can hang from the
            // main-menu screen.
            var screen = level.GetComponent<GameSession>().Menu.View.main.transform;
            var title = Node("Title", screen, new Vector2(0, 90), new Vector2(480, 64));
            var animation = title.gameObject.AddComponent<TitleAnimation>();
            // Four frames named "title run 0" to "title run 3"; the runner strip reuses the same
            // array.
            animation.runningFrames = Frames("title run", 4); animation.tileSprite = NamedSprite("title tile");
            var strip = Node("Title Runner", screen, new Vector2(0, -110), new Vector2(480, 48));
            var runner = strip.gameObject.AddComponent<TitleRunnerAnimation>();
            runner.runningFrames = animation.runningFrames;
            runner.runner = Img("Runner", strip, null);
            var tiles = new List<RectTransform>(); var dust = new List<Image>();
            // 18 ground tiles and 4 dust images; the dust images get the pixel sprite because Img
            // replaces a null sprite with it.
            for (int i = 0; i < 18; i++) tiles.Add(Img("Tile " + i, strip, animation.tileSprite).rectTransform);
            for (int i = 0; i < 4; i++) dust.Add(Img("Dust " + i, strip, null));
            runner.tiles = tiles.ToArray(); runner.dust = dust.ToArray();
        }

        public static void BuildMovementLab()
        {
            // Session adds a player for this id even though the campaign index is -1.
            var level = Session("movement-lab", "Movement Lab", -1);
            level.recordRuns = false;
            var root = new GameObject("Level").transform;
            Layout(root, false);
            Block("Step", root, 6, new Vector2(14, 1), new Vector2(1, 2));
            var lift = OneWay(Block("Lift", root, 7, new Vector2(24, 1.5f), new Vector2(2, .25f)));
            // The lift is a one-way platform on layer 7 with a two-point path, zero and (0, 3), at
            // speed 2.
            var route = lift.gameObject.AddComponent<MovingPlatformController>(); route.path = new[] { Vector2.zero, new Vector2(0, 3) }; route.speed = 2;
        }

        public static void BuildCampaign(int index)
        {
            string name = GameSession.SceneNames[index];
            var level = Session(name, name, index);
            // Index 16 and above takes the music override and metal tiles.
            if (index >= 16) level.musicWorldOverride = 4;
            var root = new GameObject("Level").transform;
            // Only index 1 has a pit; Hazards puts a kill zone under the gap for the same index.
            bool pit = index == 1;
            Layout(root, pit, index >= 16);
            // Indices 3, 7, 11 and 15 get a secret exit. It is 1 tall at y 2.7, so it spans 2.2 to
            // 3.2, just above the one-way platform, whose top is at 1.875 + 0.125 = 2.0.
            if (index % 4 == 3 && index < 16) Exit(root, new Vector2(19.5f, 2.7f), new Vector2(1, 1), true);
            Hazards(index, root);
            // Only the first campaign level gets the tutorial sign.
            if (index == 0) Sign(root);
        }

        // ---- layout shared by all levels ----

        /// <summary>Floor and walls (layer 6), a one-way platform (7) at x 18-21, the exit (12) at the right end.</summary>
        public static void Layout(Transform root, bool pit, bool metal = false)
        {
            // With a pit, one floor is centred at 3.5 and 11 wide (x -2 to 9) and the other at
            // 21.5 and 21 wide (x 11 to 32), leaving a gap from 9 to 11. That gap matches the tile
            // columns 9 and 10 that Tiles leaves out. The floor top is y 0.
            if (pit) { Block("Floor", root, 6, new Vector2(3.5f, -1), new Vector2(11, 2)); Block("Floor", root, 6, new Vector2(21.5f, -1), new Vector2(21, 2)); }
            else Block("Floor", root, 6, new Vector2(LevelLength / 2f, -1), new Vector2(LevelLength + 4, 2));
            // Each wall is 20 tall and centred at y 9, so it spans y -1 to 19.
            Block("Left Wall", root, 6, new Vector2(-.5f, 9), new Vector2(1, 20));
            Block("Right Wall", root, 6, new Vector2(LevelLength + .5f, 9), new Vector2(1, 20));
            // 3 wide at x 19.5, so it covers x 18 to 21.
            OneWay(Block("One-Way Platform", root, 7, new Vector2(19.5f, 1.875f), new Vector2(3, .25f)));
            // 2 tall and centred at y 1, so it stands on the floor from y 0 to 2.
            Exit(root, new Vector2(LevelLength - 2, 1), new Vector2(1, 2), false);
            Tiles(root, pit, metal);
        }

        static void Tiles(Transform root, bool pit, bool metal)
        {
            var grid = new GameObject("Grid", typeof(Grid)).transform; grid.SetParent(root, false);
            var map = new GameObject("Terrain", typeof(Tilemap)).GetComponent<Tilemap>(); map.transform.SetParent(grid, false);
            TileBase tile;
            // Metal levels share one tile with surface and interior sprites. Others use a
            // TerrainTile with 16 edge sprites, World01_01 to World01_16, since the "00" format
            // pads to two digits.
            if (metal) { var m = ScriptableObject.CreateInstance<SP1MetalTile>(); m.surfaceSprite = NamedSprite("metal surface"); m.interiorSprite = NamedSprite("metal interior"); tile = m; }
            else { var t = ScriptableObject.CreateInstance<TerrainTile>(); for (int i = 0; i < 16; i++) t.edges[i] = NamedSprite("World01_" + (i + 1).ToString("00")); tile = t; }
            // Fills cells x -2 to 31 in the two rows y -2 and -1 under the floor top; with a pit,
            // columns 9 and 10 stay empty.
            for (int x = -2; x < LevelLength + 2; x++)
                for (int y = -2; y < 0; y++)
                    if (!pit || x < 9 || x > 10) map.SetTile(new Vector3Int(x, y, 0), tile);
        }

        /// <summary>Each level's hazard sits around x 9-10, where a player running right without jumping meets it.</summary>
        static void Hazards(int index, Transform root)
        {
            // A 0.8 body centred at y 0.4 spans y 0 to 0.8, so enemies start standing on the
            // floor.
            var at = new Vector2(9.5f, .4f); var body = new Vector2(.8f, .8f);
            // Indices 3 and 11 to 16 build the Hazard component with a kind. Indices 12 and 14
            // reuse the values of the dedicated enemies in cases 4 and 6, for example period 1 and
            // height 0.5 for the jumper. Any index not listed takes the default case.
            switch (index)
            {
                // A spike 0.4 tall centred at y 0.2 lies flat on the floor from 0 to 0.4.
                case 0: Put<GroundSpikes>("Spikes", root, new Vector2(9.5f, .2f), new Vector2(.8f, .4f)); break;
                // Centred at (10, -3) and 2 wide, it spans x 9 to 11 under the pit gap, at y -3.5
                // to -2.5.
                case 1: Put<KillZone>("Kill Zone", root, new Vector2(10, -3), new Vector2(2, 1)); break;
                case 2: { var w = Put<WalkerEnemy>("Walker", root, at, body); w.patrolOffset = new Vector2(1.5f, 0); w.moveSpeed = 1.5f; break; }
                case 3: Legacy(root, EldaVel.Hazard.Kind.Spikes, new Vector2(9.5f, .2f), new Vector2(.8f, .4f)); break;
                case 4: { var j = Put<JumpingEnemy>("Jumper", root, at, body); j.patrolOffset = Vector2.zero; j.jumpDuration = 1; j.jumpHeight = .5f; break; }
                case 5: { var f = Put<FlyingEnemy>("Flyer", root, new Vector2(9.5f, .5f), body); f.patrolOffset = new Vector2(0, .5f); f.moveSpeed = 1; break; }
                case 6: { var p = Put<PitJumperEnemy>("Pit Jumper", root, at, body); p.jumpDuration = 1.2f; p.jumpHeight = .8f; p.gameObject.AddComponent<PitJumperTrail>(); break; }
                case 7: FallingSpike(root); break;
                case 8: Firebar(root); Put<GroundSpikes>("Spikes", root, new Vector2(9.5f, .2f), new Vector2(.8f, .4f)); break;
                case 9: Emitter(root); break;
                // Starts against the left wall, 6 tall over y 0 to 6, and begins moving 0.5 after
                // the level starts.
                case 10: { var s = Put<AdvancingSpikeWall>("Spike Wall", root, new Vector2(.4f, 3), new Vector2(.5f, 6)); s.moveSpeed = 3; s.startDelay = .5f; break; }
                // Legacy returns the Hazard, so the walker's endpoint can be set on the same line;
                // the second hazard is a kill zone at x 14.5.
                case 11: Legacy(root, EldaVel.Hazard.Kind.Walker, at, body).endpoint = new Vector2(1.5f, 0); Legacy(root, EldaVel.Hazard.Kind.KillZone, new Vector2(14.5f, .15f), new Vector2(.8f, .3f)); break;
                case 12:
                    { var l = Legacy(root, EldaVel.Hazard.Kind.Jumper, at, body); l.endpoint = Vector2.zero; l.period = 1; l.height = .5f; }
                    { var m = Block("Moving Block", root, 6, new Vector2(14, 3.5f), new Vector2(2, .5f)).gameObject.AddComponent<MovingPlatform>(); m.path = new[] { Vector2.zero, new Vector2(3, 0) }; m.speed = 2; }
                    break;
                case 13:
                    { var l = Legacy(root, EldaVel.Hazard.Kind.Flyer, new Vector2(9.5f, .5f), body); l.endpoint = new Vector2(0, .5f); l.speed = 1; }
                    { var p = OneWay(Block("Moving Platform", root, 7, new Vector2(14, 2), new Vector2(2, .25f))); var c = p.gameObject.AddComponent<MovingPlatformController>(); c.path = new[] { Vector2.zero, new Vector2(0, 1.5f) }; c.speed = 1.5f; }
                    break;
                case 14:
                    { var l = Legacy(root, EldaVel.Hazard.Kind.PitJumper, at, body); l.period = 1.2f; l.height = .8f; l.gameObject.AddComponent<PitJumperTrail>(); }
                    { var l = Legacy(root, EldaVel.Hazard.Kind.FallingSpike, new Vector2(14.5f, 4.5f), new Vector2(.6f, .8f)); l.triggerWidth = 3; l.delay = .3f; l.speed = 12; }
                    break;
                case 15:
                    { var l = Legacy(root, EldaVel.Hazard.Kind.Firebar, new Vector2(9.5f, 7.5f), new Vector2(.4f, 2.5f)); l.rotationSpeed = 90; }
                    { var l = Legacy(root, EldaVel.Hazard.Kind.ProjectileEmitter, new Vector2(14, 5.5f), new Vector2(.6f, .6f)); l.direction = Vector2.left; l.speed = 6; l.period = 1.5f; l.height = 3; }
                    Legacy(root, EldaVel.Hazard.Kind.Spikes, new Vector2(9.5f, .2f), new Vector2(.8f, .4f));
                    break;
                case 16: { var l = Legacy(root, EldaVel.Hazard.Kind.SpikeWall, new Vector2(.4f, 3), new Vector2(.5f, 6)); l.direction = Vector2.right; l.speed = 3; l.delay = .5f; } break;
                case 17: { var w = Put<WalkerEnemy>("Walker", root, at, body); w.patrolOffset = new Vector2(1.5f, 0); } Put<GroundSpikes>("Spikes", root, new Vector2(14.5f, .2f), new Vector2(.8f, .4f)); break;
                case 18: FallingSpike(root); Legacy(root, EldaVel.Hazard.Kind.Spikes, new Vector2(14.5f, .2f), new Vector2(.8f, .4f)); break;
                // Every index past 18 gets the case 4 jumper plus a second cannon at x 14.5.
                default: { var j = Put<JumpingEnemy>("Jumper", root, at, body); j.patrolOffset = Vector2.zero; j.jumpDuration = 1; j.jumpHeight = .5f; } Emitter(root, 14.5f); break;
            }
        }

        /// <summary>
        /// Every hazard is a layer 11 trigger block with the component added to it; the component
        /// is returned so callers can set its fields.
        /// </summary>
        static T Put<T>(string name, Transform root, Vector2 center, Vector2 size) where T : Component
            => Block(name, root, 11, center, size, true).gameObject.AddComponent<T>();

        static EldaVel.Hazard Legacy(Transform root, EldaVel.Hazard.Kind kind, Vector2 center, Vector2 size)
        {
            // Named after the kind, for example "Hazard Spikes".
            var hazard = Put<EldaVel.Hazard>("Hazard " + kind, root, center, size); hazard.kind = kind; return hazard;
        }

        static void FallingSpike(Transform root)
        {
            // 0.8 tall at y 4.5, so it hangs between 4.1 and 4.9 and watches a strip 3 wide.
            var spike = Put<FallingSpike>("Falling Spike", root, new Vector2(9.5f, 4.5f), new Vector2(.6f, .8f));
            spike.detectionWidth = 3; spike.fallDelay = .3f; spike.fallSpeed = 12;
            spike.gameObject.AddComponent<SpriteVisualPose>(); spike.gameObject.AddComponent<FallingSpikeShake>();
        }

        /// <summary>The flame turns high above the path; its reach never comes down to jump height.</summary>
        static void Firebar(Transform root)
        {
            // The flame box is 0.4 by 2 with offset (0, 1), so it reaches at most 2 units from the
            // pivot at y 7.5. Pointing straight down, it spans y 5.5 to 7.5.
            var block = new GameObject("Firebar", typeof(SpriteRenderer)); block.transform.SetParent(root, false); block.transform.position = new Vector3(14, 7.5f, 0);
            block.GetComponent<SpriteRenderer>().sprite = Pixel;
            var bar = block.AddComponent<RotatingFirebar>();
            var flame = new GameObject("Flame", typeof(SpriteRenderer), typeof(BoxCollider2D)); flame.layer = 11; flame.transform.SetParent(block.transform, false);
            var box = flame.GetComponent<BoxCollider2D>(); box.isTrigger = true; box.size = new Vector2(.4f, 2); box.offset = new Vector2(0, 1);
            bar.rotatingFlame = flame.transform; bar.rotationSpeed = 90;
            var effects = block.AddComponent<FirebarEffects>(); effects.flameHitbox = box;
            // The tip is left at the block's origin, with the embers as its child.
            effects.effectTip = new GameObject("Flame Tip").transform; effects.effectTip.SetParent(block.transform, false);
            effects.embers = new GameObject("Embers", typeof(ParticleSystem)).GetComponent<ParticleSystem>(); effects.embers.transform.SetParent(effects.effectTip, false);
            effects.flameTrail = new GameObject("Flame Trail", typeof(TrailRenderer)).GetComponent<TrailRenderer>(); effects.flameTrail.transform.SetParent(block.transform, false);
        }

        /// <summary>A cannon to jump over, shooting left well above the player's head.</summary>
        static void Emitter(Transform root, float x = 9.5f)
        {
            // The cannon stands on the floor, 0.8 square at y 0.4, at x 9.5 unless another x is
            // given.
            var cannon = Put<ProjectileEmitter>("Cannon", root, new Vector2(x, .4f), new Vector2(.8f, .8f));
            cannon.direction = Vector2.left; cannon.fireInterval = 1.8f; cannon.startDelay = .3f; cannon.projectileSpeed = 7; cannon.projectileLifetime = 3;
            cannon.facingSprite = cannon.GetComponent<SpriteRenderer>();
            // Children inherit the cannon's 0.8 scale, so local (-0.5, 0) lands 0.4 to the left in
            // world units.
            cannon.barrelVisual = new GameObject("Barrel", typeof(SpriteRenderer)).transform; cannon.barrelVisual.SetParent(cannon.transform, false); cannon.barrelVisual.localPosition = new Vector3(-.5f, 0, 0);
            // With the 0.8 scale, local (-0.5, 5.5) puts the fire point at world (x - 0.4, 4.8),
            // far above a standing player.
            cannon.firePoint = new GameObject("Fire Point").transform; cannon.firePoint.SetParent(cannon.transform, false); cannon.firePoint.localPosition = new Vector3(-.5f, 5.5f, 0);
            // Each call makes its own projectile under the inactive prefab holder. Block sets a
            // world position, so the prefab sits at (-1000, -1000).
            var shot = Block("Projectile", Prefabs(), 11, new Vector2(-1000, -1000), new Vector2(.4f, .4f), true);
            shot.gameObject.AddComponent<Projectile>().artworkDirection = Vector2.left;
            cannon.projectilePrefab = shot.GetComponent<Projectile>();
        }

        static void Exit(Transform root, Vector2 center, Vector2 size, bool secret)
        {
            var gate = Block(secret ? "Secret Exit" : "Exit", root, 12, center, size, true);
            // ExitGate and ExitDoor share the gate's trigger, and the door swaps sprites on the
            // gate's own renderer.
            gate.gameObject.AddComponent<ExitGate>().secret = secret;
            var door = gate.gameObject.AddComponent<ExitDoor>();
            door.doorRenderer = gate.GetComponent<SpriteRenderer>(); door.closedSprite = NamedSprite("door closed"); door.openSprite = NamedSprite("door open");
            // Parented to the level root, not the gate, so the gate's scale, which is its size,
            // does not multiply this collider. A 1 by 2 exit gets a 5 by 4 proximity box around
            // the same centre.
            var near = new GameObject("Proximity", typeof(BoxCollider2D)); near.transform.SetParent(root, false); near.transform.position = center;
            door.proximity = near.GetComponent<BoxCollider2D>(); door.proximity.isTrigger = true; door.proximity.size = size + new Vector2(4, 2);
        }

        static void Sign(Transform root)
        {
            var sign = new GameObject("Tutorial Sign").AddComponent<TutorialSign>(); sign.transform.SetParent(root, false); sign.transform.position = new Vector3(5, 2.5f, 0);
            sign.icons = Icons();
            // The local function captures sign. Each prompt is an icon sprite with a TextMeshPro
            // child as its fallback.
            TutorialSign.Prompt Prompt(string action, string direction, float x)
            {
                var icon = new GameObject(action + " Icon", typeof(SpriteRenderer)); icon.transform.SetParent(sign.transform, false); icon.transform.localPosition = new Vector3(x, 0, 0);
                var text = new GameObject(action + " Text").AddComponent<TextMeshPro>(); text.transform.SetParent(icon.transform, false);
                return new TutorialSign.Prompt { actionName = action, direction = direction, icon = icon.GetComponent<SpriteRenderer>(), fallback = text };
            }
            // "Move" carries the direction "right" and sits left of centre; "Jump" has no
            // direction.
            sign.prompts = new[] { Prompt("Move", "right", -1), Prompt("Jump", null, 1) };
        }

        /// <summary>A one-way platform drawn in three tiled pieces.</summary>
        static BoxCollider2D OneWay(BoxCollider2D box)
        {
            // The three pieces are children of the scaled box, so they inherit its size.
            var visual = box.gameObject.AddComponent<OneWayPlatformVisual>();
            SpriteRenderer Piece(string name) { var o = new GameObject(name, typeof(SpriteRenderer)); o.transform.SetParent(box.transform, false); var r = o.GetComponent<SpriteRenderer>(); r.sprite = NamedSprite("platform " + name); return r; }
            visual.left = Piece("left"); visual.center = Piece("center"); visual.right = Piece("right");
            return box;
        }

        /// <summary>A sprite block with a box collider; transform scale gives its size.</summary>
        public static BoxCollider2D Block(string name, Transform parent, int layer, Vector2 center, Vector2 size, bool trigger = false)
        {
            // The layer is set at creation; Layout uses 6 for solid ground, 7 for one-way
            // platforms, 11 for hazards and 12 for exits.
            var o = new GameObject(name, typeof(SpriteRenderer), typeof(BoxCollider2D)) { layer = layer };
            // The size goes into localScale while the collider stays 1 by 1, so the collider
            // covers the whole scaled block. Position is set after parenting as a world position.
            o.transform.SetParent(parent, false); o.transform.position = center; o.transform.localScale = new Vector3(size.x, size.y, 1);
            o.GetComponent<SpriteRenderer>().sprite = Pixel;
            var box = o.GetComponent<BoxCollider2D>(); box.size = Vector2.one; box.isTrigger = trigger;
            return box;
        }

        /// <summary>Prefabs live under an inactive holder: they never run, and Instantiate makes active copies.</summary>
        static Transform Prefabs()
        {
            // Tests false when the holder is null or destroyed, so a new holder is made.
            if (prefabs) return prefabs;
            var holder = new GameObject("Prefabs"); holder.SetActive(false); holder.transform.position = new Vector3(-1000, -1000, 0);
            return prefabs = holder.transform;
        }

        /// <summary>
        /// Names run from 0, for example "player 0" to "player 5".
        /// </summary>
        static Sprite[] Frames(string name, int count)
        {
            var frames = new Sprite[count];
            for (int i = 0; i < count; i++) frames[i] = NamedSprite(name + " " + i);
            return frames;
        }

        static ControlIconSet Icons()
        {
            var icons = ScriptableObject.CreateInstance<ControlIconSet>();
            var entries = new List<ControlIconSet.Entry>();
            // Six pad buttons, each keyed "pad/" plus the button name and given an Xbox and a
            // PlayStation sprite.
            foreach (string b in new[] { "buttonSouth", "buttonEast", "buttonWest", "buttonNorth", "start", "select" })
                entries.Add(new ControlIconSet.Entry { control = "pad/" + b, xbox = NamedSprite("xbox " + b), playstation = NamedSprite("ps " + b) });
            icons.entries = entries.ToArray();
            return icons;
        }

        // ---- the objects every scene holds ----

        /// <summary>Session object, player (when the level is playable), juice, cameras, menu and event system.</summary>
        public static LevelDefinition Session(string levelId, string displayName, int campaignIndex)
        {
            // GameManager, GameSession, CameraController and LevelDefinition share this one
            // object, which is why builders can reach GameSession from the returned level.
            var o = new GameObject("Game Session");
            o.AddComponent<GameManager>();
            var session = o.AddComponent<GameSession>();
            var cameraController = o.AddComponent<CameraController>();
            var level = o.AddComponent<LevelDefinition>();
            level.levelId = levelId; level.displayName = displayName; level.campaignIndex = campaignIndex;
            session.inputAsset = InputAsset;
            session.Level = level;
            session.Juice = Juice();
            var (cam, follow) = Cameras();
            session.virtualCamera = follow; cameraController.followCamera = follow;
            // level.spawn is read here, before the builder gets the level back, so the player
            // starts at LevelDefinition's initial spawn value.
            if (campaignIndex >= 0 || levelId == "movement-lab") session.Player = Player(level.spawn);
            session.Menu = Menu();
            return level;
        }

        public static PlayerMotor Player(Vector2 spawn)
        {
            // Layer 8 for the player; the scale stays 1, so the collider is 0.75 by 0.9 world
            // units.
            var o = new GameObject("Player", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(Animator)) { layer = 8 };
            o.transform.position = spawn;
            o.GetComponent<SpriteRenderer>().sprite = Pixel;
            o.GetComponent<BoxCollider2D>().size = new Vector2(.75f, .9f);
            // The player's controller gets six states, and the death presentation gets a separate
            // controller with one.
            o.GetComponent<Animator>().runtimeAnimatorController = Host.AnimatorController("idle", "run", "jump", "fall", "wallSlide", "dash");
            var motor = o.AddComponent<PlayerMotor>();
            motor.settings = ScriptableObject.CreateInstance<MovementSettings>();
            motor.frames = Frames("player", 6);
            o.AddComponent<SpriteVisualPose>();
            o.AddComponent<PlayerSquashStretch>();
            o.AddComponent<PlayerDeathPresentation>().deathAnimator = Host.AnimatorController("death");
            o.AddComponent<PlayerAnimation>();
            var trail = new GameObject("Trail", typeof(TrailRenderer)); trail.transform.SetParent(o.transform, false); trail.AddComponent<GameplayTrail>();
            return motor;
        }

        static GameJuice Juice()
        {
            var o = new GameObject("Game Juice");
            var juice = o.AddComponent<GameJuice>();
            var library = ScriptableObject.CreateInstance<AudioLibrary>();
            // Array lengths come from AudioLibrary. Music clips are named "World 1" upward, and
            // each effect clip is named after the GameSound value of its index.
            for (int i = 0; i < library.worldMusic.Length; i++) library.worldMusic[i] = Host.BlankClip("World " + (i + 1));
            for (int i = 0; i < library.effects.Length; i++) library.effects[i] = Host.BlankClip(((GameSound)i).ToString());
            juice.pixel = Pixel; juice.audioLibrary = library;
            juice.audioManager = o.AddComponent<AudioManager>(); juice.audioManager.library = library;
            juice.effectsManager = o.AddComponent<EffectsManager>(); juice.effectsManager.pixel = Pixel;
            // Built under the inactive prefab holder, so the effect prefab itself never runs.
            var effect = new GameObject("Transient Effect", typeof(SpriteRenderer)); effect.transform.SetParent(Prefabs(), false);
            juice.effectsManager.effectPrefab = effect.AddComponent<TransientEffect>();
            // Set reaches the field whether or not it is public.
            Set(juice.effectsManager.effectPrefab, "visual", effect.GetComponent<SpriteRenderer>());
            return juice;
        }

        static (Camera, CinemachineCamera) Cameras()
        {
            // Both cameras start at z -10; the follow camera's composer aims 1.5 units above its
            // target.
            var main = new GameObject("Main Camera", typeof(Camera), typeof(CinemachineBrain), typeof(PixelPerfectCamera));
            main.transform.position = new Vector3(0, 0, -10);
            var follow = new GameObject("Follow Camera", typeof(CinemachineCamera), typeof(CinemachinePositionComposer));
            follow.transform.position = new Vector3(0, 0, -10);
            follow.GetComponent<CinemachinePositionComposer>().TargetOffset = new Vector3(0, 1.5f, 0);
            return (main.GetComponent<Camera>(), follow.GetComponent<CinemachineCamera>());
        }

        // ---- menu ----

        public static GameMenu Menu()
        {
            var o = new GameObject("Menu");
            var menu = o.AddComponent<GameMenu>();
            // The canvas root is 480 by 270, and every page is made at that same size.
            var root = Node("EldaVelUI", o.transform, Vector2.zero, new Vector2(480, 270));
            var canvasObject = root.gameObject; canvasObject.AddComponent<Canvas>();
            var view = canvasObject.AddComponent<GameUI>();
            view.scaler = canvasObject.AddComponent<CanvasScaler>();
            // Set writes GameMenu's view field through reflection.
            Set(menu, "view", view);
            // The event system is a separate root object, and the view keeps its input module.
            var events = new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
            view.inputModule = events.GetComponent<InputSystemUIInputModule>();

            view.hud = Node("HUD", root, Vector2.zero, new Vector2(480, 270)).gameObject;
            view.timer = Label("Timer", view.hud.transform); view.levelLabel = Label("Level", view.hud.transform);
            view.status = Label("Status", root);
            view.prompts = Node("Prompts", root, Vector2.zero, new Vector2(480, 20));
            view.promptTexts = new[] { Label("Prompt 0", view.prompts), Label("Prompt 1", view.prompts) };
            view.promptImages = new[] { Img("Prompt Icon 0", view.prompts, null), Img("Prompt Icon 1", view.prompts, null) };
            var prompts = ScriptableObject.CreateInstance<InputPromptIcons>();
            prompts.keyboardBack = NamedSprite("key back"); prompts.controllerNavigation = NamedSprite("pad navigation");
            prompts.south = NamedSprite("xbox A"); prompts.east = NamedSprite("xbox B"); prompts.west = NamedSprite("xbox X"); prompts.north = NamedSprite("xbox Y");
            view.promptIcons = prompts;

            // Btn places controls by how many are already in the navigation order, so PLAY lands
            // at y 60, MOVEMENT LAB at 38, LEADERBOARDS at 16, SETTINGS at -6 and QUIT at -28.
            var main = Page<MainMenuScreen>(view, "Main Menu", "ELDA VEL", "A precision platformer");
            // Labels are not added to the navigation order and do not move later buttons.
            main.versionLabel = Label("Version", main.transform);
            main.play = Btn(main, "PLAY"); main.movementLab = Btn(main, "MOVEMENT LAB"); main.leaderboards = Btn(main, "LEADERBOARDS"); main.settings = Btn(main, "SETTINGS"); main.quit = Btn(main, "QUIT");
            view.main = main;

            var pause = Page<PauseScreen>(view, "Pause", "PAUSED", "");
            pause.resume = Btn(pause, "RESUME"); pause.restart = Btn(pause, "RETRY"); pause.controls = Btn(pause, "CONTROLS"); pause.settings = Btn(pause, "SETTINGS"); pause.levels = Btn(pause, "LEVELS"); pause.mainMenu = Btn(pause, "MAIN MENU");
            view.pause = pause;

            var death = Page<DeathScreen>(view, "Death", "YOU DIED", "");
            death.retry = Btn(death, "RETRY"); death.levels = Btn(death, "LEVELS"); death.mainMenu = Btn(death, "MAIN MENU");
            view.death = death;

            var result = Page<ResultScreen>(view, "Result", "LEVEL CLEAR", "");
            result.next = Btn(result, "NEXT LEVEL"); result.retry = Btn(result, "RETRY"); result.levels = Btn(result, "LEVELS"); result.mainMenu = Btn(result, "MAIN MENU");
            result.records = Node("Records", result.transform, Vector2.zero, new Vector2(200, 60)).gameObject;
            result.finishTime = Label("Time", result.records.transform); result.bestTime = Label("Best", result.records.transform);
            result.recordStatus = Label("Record", result.records.transform); result.previousBest = Label("Previous Best", result.records.transform);
            var celebration = Node("Celebration", result.transform, Vector2.zero, new Vector2(200, 60)).gameObject.AddComponent<RecordCelebration>();
            celebration.card = Img("Card", celebration.transform, null); celebration.recordLabel = result.recordStatus.rectTransform;
            // The six confetti images start hidden.
            celebration.pixels = new Image[6]; for (int i = 0; i < 6; i++) { celebration.pixels[i] = Img("Confetti " + i, celebration.transform, null); celebration.pixels[i].gameObject.SetActive(false); }
            result.celebration = celebration;
            view.result = result;

            var levels = Page<LevelSelectScreen>(view, "Level Select", "WORLD 1", "");
            // Four level buttons, "1-1" to "1-4", each with four labels as children. They come
            // first in navigation, followed by WORLD 2 and BACK.
            levels.levels = new Button[4]; levels.stateLabels = new TextMeshProUGUI[4]; levels.timeLabels = new TextMeshProUGUI[4]; levels.deathLabels = new TextMeshProUGUI[4]; levels.previousLabels = new TextMeshProUGUI[4];
            for (int i = 0; i < 4; i++)
            {
                var b = levels.levels[i] = Btn(levels, "1-" + (i + 1));
                levels.stateLabels[i] = Label("State", b.transform); levels.timeLabels[i] = Label("Best", b.transform); levels.deathLabels[i] = Label("Deaths", b.transform); levels.previousLabels[i] = Label("Previous", b.transform);
            }
            levels.nextWorld = Btn(levels, "WORLD 2  >"); levels.back = Btn(levels, "BACK");
            view.levels = levels;

            var options = Page<LevelMenuScreen>(view, "Level Options", "LEVEL OPTIONS", "");
            options.play = Btn(options, "PLAY LEVEL"); options.leaderboard = Btn(options, "LEADERBOARD"); options.ghostSettings = Btn(options, "GHOST VISIBILITY"); options.removeDownloaded = Btn(options, "REMOVE DOWNLOAD"); options.back = Btn(options, "BACK");
            options.bestValue = Label("Best", options.transform); options.deathsValue = Label("Deaths", options.transform); options.previousValue = Label("Previous", options.transform);
            options.downloadedOwner = Label("Ghost Owner", options.transform); options.downloadedTime = Label("Ghost Time", options.transform); options.visibilityValue = Label("Visibility", options.transform);
            view.levelOptions = options;

            var board = Page<LeaderboardScreen>(view, "Leaderboard", "LEADERBOARD", "");
            board.filter = Btn(board, "SHOWING: GLOBAL");
            board.rows = new Button[5]; board.rankLabels = new TextMeshProUGUI[5]; board.timeLabels = new TextMeshProUGUI[5]; board.replayLabels = new TextMeshProUGUI[5];
            // Five leaderboard rows after the filter button, then the page, test mode and back
            // buttons.
            for (int i = 0; i < 5; i++)
            {
                var row = board.rows[i] = Btn(board, "Row " + (i + 1));
                board.rankLabels[i] = Label("Rank", row.transform); board.timeLabels[i] = Label("Time", row.transform); board.replayLabels[i] = Label("Replay", row.transform);
            }
            board.pageButton = Btn(board, "1 / 1   NEXT"); board.testMode = Btn(board, "TEST MODE"); board.back = Btn(board, "BACK");
            board.emptyMessage = Label("Empty", board.transform);
            view.leaderboardBrowser = board;

            var settings = Page<SettingsScreen>(view, "Settings", "SETTINGS", "");
            settings.audio = Btn(settings, "AUDIO"); settings.video = Btn(settings, "VIDEO"); settings.input = Btn(settings, "CONTROLS"); settings.ghosts = Btn(settings, "GHOSTS"); settings.credits = Btn(settings, "CREDITS"); settings.back = Btn(settings, "BACK");
            view.settings = settings;

            var audio = Page<AudioScreen>(view, "Audio", "AUDIO", "");
            audio.master = Sld(audio, "MASTER", 0, 1); audio.masterValue = Label("Master Value", audio.master.transform);
            audio.music = Sld(audio, "MUSIC", 0, 1); audio.musicValue = Label("Music Value", audio.music.transform);
            audio.sfx = Sld(audio, "SOUND EFFECTS", 0, 1); audio.sfxValue = Label("Effects Value", audio.sfx.transform);
            audio.back = Btn(audio, "BACK");
            view.audio = audio;

            var video = Page<VideoScreen>(view, "Video", "VIDEO", "");
            var dropdown = Node("RESOLUTION", video.transform, Vector2.zero, new Vector2(160, 18)).gameObject;
            var caption = Label("Label", dropdown.transform, "RESOLUTION");
            // The dropdown is placed at the centre instead of through Next, but Append counts it,
            // so the FULLSCREEN toggle after it lands at y 38.
            video.resolution = dropdown.AddComponent<TMP_Dropdown>(); video.resolution.captionText = caption; video.resolution.targetGraphic = dropdown.AddComponent<Image>(); Append(video, video.resolution);
            video.fullscreen = Tog(video, "FULLSCREEN"); video.apply = Btn(video, "APPLY"); video.crt = Btn(video, "SCREEN EFFECT"); video.back = Btn(video, "BACK");
            view.video = video;

            var crt = Page<CRTScreen>(view, "Screen Effect", "SCREEN EFFECT", "Scanlines, curvature, softness and vignette.");
            // Each slider has its own range, for example curvature from 0 to 0.15.
            crt.enabledToggle = Tog(crt, "SCREEN EFFECT"); crt.scanlines = Sld(crt, "SCANLINES", 0, .5f); crt.curvature = Sld(crt, "CURVATURE", 0, .15f);
            crt.softness = Sld(crt, "SOFTNESS", 0, 1); crt.vignette = Sld(crt, "VIGNETTE", 0, .6f);
            crt.back = Btn(crt, "BACK"); crt.restoreDefaults = Btn(crt, "RESTORE DEFAULTS");
            view.crt = crt;

            view.bindings = Bindings(view);

            var ghosts = Page<GhostDataScreen>(view, "Ghosts", "GHOSTS", "");
            ghosts.personal = Tog(ghosts, "YOUR GHOST"); ghosts.downloaded = Tog(ghosts, "DOWNLOADED GHOST"); ghosts.names = Tog(ghosts, "GHOST NAMES");
            ghosts.deleteData = Btn(ghosts, "REMOVE ALL DOWNLOADED GHOSTS"); ghosts.back = Btn(ghosts, "BACK");
            view.ghostData = ghosts;

            view.credits = Information(view, "Credits", "CREDITS", "Elda Vel\nDesign, code and art by the Elda Vel team.");
            view.leaderboards = Information(view, "Leaderboards", "LEADERBOARDS", "");
            view.deleteData = Confirmation(view, "Remove Data");
            view.resetBindings = Confirmation(view, "Reset Bindings");
            view.downloadGhost = Confirmation(view, "Download Ghost");

            var keep = Page<KeepDisplayScreen>(view, "Keep Display", "KEEP DISPLAY?", "");
            keep.revert = Btn(keep, "REVERT"); keep.keep = Btn(keep, "KEEP");
            view.keepDisplay = keep;
            return menu;
        }

        static BindingsScreen Bindings(GameUI view)
        {
            // One cell per rebindable slot, laid out in a grid inside a scrolling list.
            var screen = Page<BindingsScreen>(view, "Controls", "CONTROLS", "");
            screen.icons = Icons();
            // A 300 by 150 scroll area; RectMask2D on the viewport clips cells outside it.
            screen.scroll = Node("Scroll", screen.transform, new Vector2(0, 10), new Vector2(300, 150)).gameObject.AddComponent<ScrollRect>();
            screen.scroll.viewport = Node("Viewport", screen.scroll.transform, Vector2.zero, new Vector2(300, 150));
            screen.scroll.viewport.gameObject.AddComponent<RectMask2D>();
            var content = screen.scroll.content = Node("Content", screen.scroll.viewport, Vector2.zero, new Vector2(300, 150));
            // Anchored and pivoted at the top centre, so rows grow downward from the top of the
            // viewport.
            content.anchorMin = content.anchorMax = content.pivot = new Vector2(.5f, 1);
            var cells = new List<BindingCell>();
            int row = 0;
            foreach (var (action, slots) in GameplayBindings())
            {
                for (int column = 0; column < slots.Count; column++)
                {
                    var (index, label) = slots[column];
                    // Cells step 50 across and 24 down: row 0 column 0 sits at (-100, -12), row 2
                    // column 1 at (-50, -60).
                    var rect = Node(action + " " + label, content, new Vector2(-100 + column * 50, -12 - row * 24), new Vector2(46, 20));
                    var cell = rect.gameObject.AddComponent<BindingCell>();
                    cell.actionName = action; cell.bindingIndex = index;
                    cell.icon = Img("Icon", rect, null);
                    cell.button = rect.gameObject.AddComponent<Button>(); cell.button.targetGraphic = cell.icon;
                    cell.fallback = Label("Text", rect);
                    cells.Add(cell);
                }
                row++;
            }
            // Height is rows × 24 + 4; eight actions give 196, taller than the 150 viewport, so
            // the list scrolls.
            content.sizeDelta = new Vector2(300, row * 24 + 4);
            screen.cells = cells.ToArray();
            // Kept parallel to cells, so bindings[i] is the button of cells[i].
            screen.bindings = cells.ConvertAll(c => c.button).ToArray();
            screen.scrollHint = Label("Scroll Hint", screen.transform);
            screen.reset = Btn(screen, "RESET KEYS"); screen.device = Btn(screen, "RESET PAD"); screen.back = Btn(screen, "BACK"); screen.more = Btn(screen, "MORE");
            // MORE is built but starts hidden.
            screen.more.gameObject.SetActive(false);
            return screen;
        }

        /// <summary>
        /// Every rebindable slot of the Gameplay map (composite parts, not their heads), with the Peek
        /// action that GameInput adds when the asset lacks it.
        /// </summary>
        public static List<(string action, List<(int index, string label)> slots)> GameplayBindings()
        {
            // FindActionMap with true throws if the asset has no Gameplay map.
            var list = new List<(string, List<(int, string)>)>();
            foreach (var action in InputAsset.FindActionMap("Gameplay", true).actions)
            {
                var slots = new List<(int, string)>();
                for (int i = 0; i < action.bindings.Count; i++)
                    if (!action.bindings[i].isComposite) slots.Add((i, action.bindings[i].isPartOfComposite ? action.bindings[i].name : action.bindings[i].path));
                list.Add((action.name, slots));
            }
            if (InputAsset.FindActionMap("Gameplay", true).FindAction("Peek", false) == null)
                list.Add(("Peek", new List<(int, string)> { (0, "rightStick"), (2, "up"), (3, "down"), (4, "left"), (5, "right") }));
            return list;
        }

        static T Page<T>(GameUI view, string name, string heading, string subtitle) where T : MenuScreen
        {
            // Each page fills the 480 by 270 canvas under the view.
            var rect = Node(name, view.transform, Vector2.zero, new Vector2(480, 270));
            var screen = rect.gameObject.AddComponent<T>();
            screen.heading = Label("Heading", rect, heading); screen.subtitle = Label("Subtitle", rect, subtitle);
            // Navigation starts empty; Btn, Tog, Sld and Append grow it in creation order.
            screen.navigationOrder = new Selectable[0];
            return screen;
        }

        static InformationScreen Information(GameUI view, string name, string heading, string subtitle)
        {
            var screen = Page<InformationScreen>(view, name, heading, subtitle);
            screen.back = Btn(screen, "BACK");
            return screen;
        }

        static ConfirmationScreen Confirmation(GameUI view, string name)
        {
            var screen = Page<ConfirmationScreen>(view, name, "ARE YOU SURE?", "");
            screen.cancel = Btn(screen, "CANCEL"); screen.confirm = Btn(screen, "CONFIRM");
            return screen;
        }

        static void Append(MenuScreen screen, Selectable item)
        {
            // Builds a new array one item longer each time.
            var order = new List<Selectable>(screen.navigationOrder) { item }; screen.navigationOrder = order.ToArray();
        }

        public static RectTransform Node(string name, Transform parent, Vector2 position, Vector2 size)
        {
            // A GameObject created with RectTransform has a RectTransform as its transform, so the
            // cast holds.
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false); rect.anchoredPosition = position; rect.sizeDelta = size;
            return rect;
        }

        static TextMeshProUGUI Label(string name, Transform parent, string text = "")
        {
            // Every label is 160 by 14 and placed at its parent's centre.
            var label = Node(name, parent, Vector2.zero, new Vector2(160, 14)).gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text; return label;
        }

        static Image Img(string name, Transform parent, Sprite sprite)
        {
            var image = Node(name, parent, Vector2.zero, new Vector2(16, 16)).gameObject.AddComponent<Image>();
            // A null sprite falls back to the shared pixel.
            image.sprite = sprite ?? Pixel; return image;
        }

        /// <summary>
        /// The first control of a page sits at y 60, and each later one 22 lower.
        /// </summary>
        static Vector2 Next(MenuScreen screen) => new Vector2(0, 60 - screen.navigationOrder.Length * 22);

        static Button Btn(MenuScreen screen, string text)
        {
            // The button's label is a child 160 wide inside a 154 by 20 button.
            var rect = Node(text, screen.transform, Next(screen), new Vector2(154, 20));
            var button = rect.gameObject.AddComponent<Button>();
            var image = rect.gameObject.AddComponent<Image>(); image.sprite = Pixel; button.targetGraphic = image;
            Label("Text", rect, text);
            Append(screen, button);
            return button;
        }

        static Toggle Tog(MenuScreen screen, string text)
        {
            var rect = Node(text, screen.transform, Next(screen), new Vector2(154, 20));
            var toggle = rect.gameObject.AddComponent<Toggle>();
            // The toggle's target graphic is a 16 by 16 child image drawn with the pixel.
            toggle.targetGraphic = Img("Box", rect, null);
            Label("Label", rect, text);
            Append(screen, toggle);
            return toggle;
        }

        static Slider Sld(MenuScreen screen, string text, float min, float max)
        {
            var rect = Node(text, screen.transform, Next(screen), new Vector2(154, 20));
            var slider = rect.gameObject.AddComponent<Slider>();
            slider.targetGraphic = Img("Handle", rect, null);
            // Range comes from the caller, for example 0 to 0.6 for the vignette.
            slider.minValue = min; slider.maxValue = max;
            Append(screen, slider);
            return slider;
        }
    }
}
