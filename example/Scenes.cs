// The scenes and prefabs of the game, built in code as the engine would load them from its scene files.
// Art is a blank placeholder: textures are named 1x1 images. The track scenes and SandBoxDev are
// registered in build order; their objects come with the race.
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Holds a builder method per scene. Start registers the builders with Host, builds the shared
    /// prefabs once, and then loads Boot. The scene builders read the prefabs from the static
    /// fields.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Set only in Start. MainMenu and Track read s_game, Car reads s_carAudio, and SandBoxDev
        /// reads s_oldCarAudio.
        /// </summary>
        static GameObject s_game, s_carAudio, s_oldCarAudio;

        // A new start: the engine is reset, the scenes registered, the prefabs built and Boot loaded.
        public static void Start()
        {
            Host.Reset();
            Host.AddLevel("Boot", Boot);
            Host.AddLevel("MainMenu", MainMenu);
            Host.AddLevel("MenuGame", MenuGame);
            Host.AddLevel("Options", Options);
            Host.AddLevel("SandBoxDev", SandBoxDev);
            // All four tracks use the same builder, so they have the same layout.
            foreach (string track in new[] { "Track01", "Track02", "Track03", "Track04" })
                Host.AddLevel(track, Track);
            // Both audio prefabs are built before Game, because Game builds the cars and Car
            // stores s_carAudio on each of them.
            s_carAudio = CarAudio(typeof(VehicleAudio));
            s_oldCarAudio = CarAudio(typeof(caraudiomgr));
            s_game = Game();
            // Boot loads last, once every prefab it and the later scenes need exists.
            Host.LoadLevel("Boot");
        }

        static GameObject Make(string name, GameObject parent = null)
        {
            var g = new GameObject(name);
            // The implicit bool of a Unity object treats a null parent as no parent, so the object
            // stays at the root.
            if (parent) g.transform.parent = parent.transform;
            return g;
        }

        /// <summary>
        /// Gives a blank square texture of side `size`, known only by its name.
        /// </summary>
        static Texture2D Art(string name, int size = 1) { return new Texture2D(size, size) { name = name }; }

        /// <summary>
        /// The heading is a yaw in degrees about the y axis.
        /// </summary>
        static GameObject At(string name, GameObject parent, Vector3 position, float heading = 0)
        {
            var g = Make(name, parent);
            g.transform.position = position;
            g.transform.rotation = Quaternion.Euler(0, heading, 0);
            return g;
        }

        static BoxCollider Box(string name, GameObject parent, Vector3 position, Vector3 size, float heading = 0, bool trigger = false)
        {
            var box = At(name, parent, position, heading).AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        static guitexture Element(string name, GameObject parent, string text, Rect rect, Texture2D texture = null)
        {
            // Gives a guitexture on a new object carrying the shown text, screen rect and optional
            // texture.
            var element = Make(name, parent).AddComponent<guitexture>();
            element.m_text = text;
            element.m_rect = rect;
            element.m_texture = texture;
            return element;
        }

        // /Game: the game master and its services, kept across the scenes.
        static GameObject Game()
        {
            var game = Make("Game");
            game.AddComponent<NetworkView>();
            var master = game.AddComponent<GameMaster>();
            // Gives three car prefabs that differ only in name and paint colour. The four
            // vignettes follow the order Track01 to Track04.
            master.m_prefabs_factory = new[] { Car("iriscar-cs", Color.red), Car("iriscar2-cs", Color.green), Car("iriscar-blue-cs", Color.blue) };
            master.m_track_vignettes = new[] { Art("vignette-Track01"), Art("vignette-Track02"), Art("vignette-Track03"), Art("vignette-Track04") };
            game.AddComponent<InputManager>();
            game.AddComponent<IAManagement>();
            game.AddComponent<ConnectGUI>().hostingIP = "127.0.0.1";
            game.AddComponent<NetworkChatGUI>();
            game.AddComponent<GameplayEvents>();
            Host.Prefab(game);
            return game;
        }

        // The intro: the portal object, a turning target and the cine steps that end in MainMenu.
        static void Boot()
        {
            // The name "MyUnityObject" is the one Kong's page script sends its messages to.
            Make("MyUnityObject").AddComponent<Kong>();
            var camera = Make("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<BloomAndFlares>();
            var target = Make("Target");
            var logo = Element("Logo", null, "", new Rect(300, 200, 200, 100), Art("logo")).gameObject;
            logo.active = false;
            var title = Element("Title", null, "", new Rect(300, 320, 200, 50), Art("title"));
            title.enabled = false; // the cine steps enable and disable the component, not the object
            var boot = Make("BootDemo").AddComponent<BootDemo>();
            boot.m_target = target.transform;

            // The chain is built backwards so each step can link to the step after it. It runs
            // Cine1 to Cine6: activate the logo, send "BloomADonf" to BootDemo, enable the title,
            // disable it, deactivate the logo, and load MainMenu. The durations add to 1+3+2+1+1+0
            // = 8.
            CineAction next = Cine("Cine6", CineAction.Action.e_LoadLevel, 0, null, null, "MainMenu");
            next = Cine("Cine5", CineAction.Action.e_DesActivate, 1, next, logo);
            next = Cine("Cine4", CineAction.Action.e_DesactivateComponent, 1, next, title.gameObject, "guitexture");
            next = Cine("Cine3", CineAction.Action.e_ActivateComponent, 2, next, title.gameObject, "guitexture");
            next = Cine("Cine2", CineAction.Action.e_SendMessageTo, 3, next, boot.gameObject, "BootDemo", "BloomADonf");
            next = Cine("Cine1", CineAction.Action.e_Activate, 1, next, logo);
            boot.m_cine1 = next.transform;
        }

        /// <summary>
        /// Each step starts inactive. A null target gives an empty target array, and the last step
        /// has no next step. Every step gets m_then_desactivate set.
        /// </summary>
        static CineAction Cine(string name, CineAction.Action action, float duration, CineAction next, GameObject target, params string[] arguments)
        {
            var step = Make(name);
            var cine = step.AddComponent<CineAction>();
            cine.m_action = action;
            cine.m_duration = duration;
            cine.m_targets = target ? new[] { target.transform } : new Transform[0];
            cine.m_arguments = arguments;
            cine.m_next_cineaction = next ? next.transform : null;
            cine.m_then_desactivate = true;
            step.active = false;
            return cine;
        }

        // The loading screen with the developer menu and the press-start prompt.
        static void MainMenu()
        {
            var gui = Make("GUI");
            var panel = gui.AddComponent<MainMenuPanel>();
            panel.m_BShow = true;
            // The panel and the loader both get the shared /Game prefab.
            panel.m_prefabGame = s_game.transform;
            var loader = gui.AddComponent<MainMenuLoader>();
            loader.m_prefabGame = s_game.transform;
            loader.m_loading_textures = new Texture2D[11];
            // Eleven textures are named by tens: loading0, loading10, up to loading100.
            for (int i = 0; i <= 10; i++) loader.m_loading_textures[i] = Art("loading" + i * 10);
            Element("BGLOADING", null, "", new Rect(300, 500, 200, 30));
            // PressStart starts inactive. The loader holds its transform.
            var pressStart = Element("PressStart", null, "Press Space", new Rect(300, 450, 200, 30)).gameObject;
            pressStart.active = false;
            loader.m_press_start = pressStart.transform;
        }

        // The game menu: main buttons, track selection and the network game options, whose view sends in the
        // players' group 1 as the scripts' other menu views do.
        static void MenuGame()
        {
            var gui = Make("GUI");
            gui.AddComponent<NetworkView>();
            gui.AddComponent<MenuGameMessageHandler>();
            var main = Make("Main", gui);
            Element("GUITraining", main, "Training", new Rect(300, 200, 200, 40));
            Element("GUIMultiPlayer", main, "Multiplayer", new Rect(300, 250, 200, 40));
            Element("GUIOptions", main, "Options", new Rect(300, 300, 200, 40));
            var select = Make("SelectTrack", gui);
            Element("GUISelectATrack", select, "Select a track", new Rect(300, 100, 200, 30));
            Element("GUISelectPrevTRACK", select, "<", new Rect(200, 250, 50, 50));
            Element("GUITrackCurrent", select, "", new Rect(300, 200, 200, 150));
            Element("GUITrackLocked", select, "locked", new Rect(300, 360, 200, 30));
            Element("GUISelectNextTRACK", select, ">", new Rect(550, 250, 50, 50));
            Element("GUISelectTrackGo", select, "Go", new Rect(450, 450, 100, 40));
            Element("GUISelectTrackBack", select, "Back", new Rect(250, 450, 100, 40));
            // The control sits at the scene root, not under GUI.
            var control = Make("NetworkGameControl");
            control.AddComponent<NetworkView>().group = 1;
            control.AddComponent<NetworkGameControl>();
        }

        static void Options()
        {
            Make("OptionPanel").AddComponent<GUIOptionPanel>().m_bShow = true;
        }

        // The track: a loop of two 400 m straights joined by half circles of 80 m radius, run clockwise
        // from the finish line at the origin; s is the distance along it.
        const float k_straight = 400, k_radius = 80;
        /// <summary>
        /// Half-circle length π × 80 ≈ 251.3 m gives a lap of 2 × (400 + 251.3) ≈ 1302.7 m.
        /// </summary>
        static readonly float s_half = k_radius * (float)System.Math.PI;
        static readonly float s_lap = 2 * (k_straight + s_half);

        /// <summary>
        /// Maps a distance to a position and a heading in degrees, over four segments. The first is
        /// the straight from the origin up +z (heading 0). Next is the half circle centred at (80,
        /// 0, 400), ending at (160, 0, 400). Then comes the straight back down x = 160 (heading
        /// 180), and last the half circle centred at the origin line, ending at (0, 0, 0). For
        /// example, s = 525.7 gives a turn of π/2, the point (80, 0, 480) and heading 90.
        /// </summary>
        static Vector3 Along(float s, out float heading)
        {
            // Wrapping makes s = s_lap land on the origin. The finish checkpoint relies on this.
            s = s % s_lap;
            float[] ends = { k_straight, k_straight + s_half, 2 * k_straight + s_half, s_lap };
            if (s < ends[0]) { heading = 0; return new Vector3(0, 0, s); }
            if (s >= ends[1] && s < ends[2]) { heading = 180; return new Vector3(2 * k_radius, 0, k_straight - (s - ends[1])); }
            bool first = s < ends[1];
            double turn = (first ? 0 : System.Math.PI) + (s - (first ? ends[0] : ends[2])) / k_radius;
            heading = (float)(turn * 180 / System.Math.PI);
            Vector3 center = new Vector3(k_radius, 0, first ? k_straight : 0);
            return center + new Vector3(-(float)System.Math.Cos(turn), 0, (float)System.Math.Sin(turn)) * k_radius;
        }

        static Path Points(string name, GameObject parent, Vector3[] places, float[] headings, float[] maxspeeds)
        {
            var path = Make(name, parent).AddComponent<Path>();
            for (int i = 0; i < places.Length; i++)
                At(i.ToString(), path.gameObject, places[i], headings[i]).AddComponent<PathPoint>().m_maxspeed = maxspeeds[i];
            return path;
        }

        // The race track: ground, AI paths, checkpoints and finish, the race GUI with its menu bar and the
        // race camera with its spots.
        static void Track()
        {
            // The box is centred at (80, -0.5, 200) with size 520 × 1 × 760, so its top sits at y
            // = 0. The track spans x 0 to 160 and z -80 to 480, so the box extends 180 m past it
            // on x and 100 m on z.
            Box("Ground", null, new Vector3(k_radius, -0.5f, k_straight / 2), new Vector3(4 * k_radius + 200, 1, k_straight + 2 * k_radius + 200)).tag = "road";
            var ia = Make("IA");
            var grid = new Vector3[8];
            // Eight slots in pairs, at x = ±3 and z = 36, 28, 20, 12 (using i / 2 in integer
            // maths). They sit at wheel height 0.35, with zero headings and zero speeds.
            for (int i = 0; i < 8; i++) grid[i] = new Vector3(i % 2 == 0 ? -3 : 3, 0.35f, 36 - i / 2 * 8);
            Points("spawnpoints", ia, grid, new float[8], new float[8]);
            // The racing line: 120 km/h on the straights (above the cars' top speed), 60 on the half circles.
            int count = (int)(s_lap / 20);
            // count = (int)(1302.7 / 20) = 65 points, about 20.04 m apart, the first at s = 10.
            var line = new Vector3[count];
            var headings = new float[count];
            var maxspeeds = new float[count];
            for (int i = 0; i < count; i++)
            {
                line[i] = Along(10 + i * s_lap / count, out headings[i]);
                // Only the straights give headings of exactly 0 or 180. The second half circle
                // runs from 180 to 360 but never reaches 360, since the lap wraps first.
                maxspeeds[i] = headings[i] % 180 == 0 ? 120 : 60;
            }
            Points("optimal", ia, line, headings, maxspeeds);

            var triggers = Make("RaceTriggers");
            // The checkpoints sit at the middle of each straight and of the first half circle. The
            // last one, at s_lap, is the finish at the origin.
            float[] checkpoints = { k_straight / 2, k_straight + s_half / 2, 1.5f * k_straight + s_half, s_lap };
            for (int i = 0; i < checkpoints.Length; i++)
            {
                float heading;
                Vector3 at = Along(checkpoints[i], out heading);
                bool finish = i == checkpoints.Length - 1;
                // The box is 30 m wide across the track, 6 m high and 4 m deep. It is raised 3 m
                // so it spans from the ground to 6 m, and turned to the track's heading.
                var trigger = Box(finish ? "Finish" : "Checkpoint" + i, triggers, at + new Vector3(0, 3, 0), new Vector3(30, 6, 4), heading, true).gameObject.AddComponent<RaceTrigger>();
                trigger.m_index = i;
                trigger.m_type = finish ? RaceTrigger.RaceTriggerType.e_RaceCompleteTrigger : RaceTrigger.RaceTriggerType.e_CheckpointTrigger;
            }

            var gui = Make("GUI");
            gui.AddComponent<gui>().m_prefabGame = s_game.transform;
            gui.AddComponent<MenuBarMessageHandler>();
            Element("GUIMENUBAR", gui, "Menu", new Rect(10, 570, 80, 25));
            Element("GUIExitMenu", gui, "Exit race", new Rect(100, 570, 100, 25));

            var camera = Make("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            var cam = camera.AddComponent<FixedCam>();
            cam.defaultcars = new Transform[1]; // an unassigned slot
            var spots = Make("CameraSpots");
            cam.cameraspots = new Transform[4];
            for (int i = 0; i < 4; i++)
                cam.cameraspots[i] = At("Spot" + i, spots, new Vector3(i < 2 ? -20 : 2 * k_radius + 20, 10, i % 3 == 0 ? -20 : k_straight + 20)).transform;
        }

        static GameObject Sound(string name, GameObject parent)
        {
            var g = Make(name, parent);
            g.AddComponent<AudioSource>();
            return g;
        }

        // The car audio: the engine layers, the gear and the turbo sounds under one mixer script.
        static GameObject CarAudio(System.Type mixer)
        {
            // The object is named after the mixer type. Nine child layers each carry an
            // AudioSource.
            var audio = Make(mixer.Name);
            audio.AddComponent(mixer);
            foreach (string layer in new[] { "engineidle", "enginelow_offload", "enginemiddle_offload", "enginehigh_offload",
                                             "enginelow_onload", "enginemiddle_onload", "enginehigh_onload", "gear", "turbo" })
                Sound(layer, audio);
            Host.Prefab(audio);
            return audio;
        }

        // The gearbox of every car: its ratios and the rpm at which each gear shifts up.
        static readonly float[] s_gearRatios = { 9f, 6.5f, 5f, 4f, 3.3f }, s_shiftUp = { 2500f, 2500f, 2500f, 2500f, 3000f };

        // A body on four wheels of 0.35 m, 2.6 m apart, with its sound, ready for a car script.
        static GameObject Body(string name, WheelCollider[] wheels)
        {
            // The car is built at the origin, so the world positions given to At equal the offsets
            // from the car. Wheels fill the caller's array in the order FL, FR, BL, BR: even
            // indices are left (x -0.8) and indices below 2 are front (z +1.3).
            var car = Make(name);
            var body = car.AddComponent<Rigidbody>();
            body.mass = 25;
            var box = car.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 0.7f, 0);
            box.size = new Vector3(1.8f, 1, 4);
            car.AddComponent<AudioSource>();
            string[] names = { "FrontLeftWheel", "FrontRightWheel", "BackLeftWheel", "BackRightWheel" };
            for (int i = 0; i < 4; i++)
            {
                wheels[i] = At(names[i], car, new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0, i < 2 ? 1.3f : -1.3f)).AddComponent<WheelCollider>();
                wheels[i].radius = 0.35f;
            }
            Sound("aero", car);
            return car;
        }

        // A race car: its drive, the three controllers, the network view, camera mounts and a body mesh
        // with paint and dirt.
        static Transform Car(string name, Color paint)
        {
            var wheels = new WheelCollider[4];
            var car = Body(name, wheels);
            var drive = car.AddComponent<VehicleScript>();
            drive.FrontLeftWheel = wheels[0];
            drive.FrontRightWheel = wheels[1];
            drive.BackLeftWheel = wheels[2];
            drive.BackRightWheel = wheels[3];
            // Every car, the sandbox car included, holds the same two array objects. A change to
            // one car's array shows in all of them.
            drive.GearRatio = s_gearRatios;
            drive.EngineRPMShiftUp = s_shiftUp;
            drive.caraudioPrefab = s_carAudio;
            car.AddComponent<VehicleControlIA>();
            car.AddComponent<VehicleControlKeyboard>();
            car.AddComponent<VehicleControlNetwork>();
            car.AddComponent<NetworkView>();
            // Mount positions are set after parenting. They are still offsets, because the car
            // sits at the origin.
            Make("CameraBumper", car).transform.position = new Vector3(0, 0.6f, 2.1f);
            Make("CameraCapot", car).transform.position = new Vector3(0, 1.3f, 0.5f);
            Make("CameraSide", car).transform.position = new Vector3(2.5f, 1, 0);
            var mesh = Make("Mesh", Make("BODY", car)).AddComponent<MeshRenderer>();
            // The body mesh gets two materials, "paint" in the car's colour and "dirt".
            mesh.materials = new[] { new Material { name = "paint", color = paint }, new Material { name = "dirt" } };
            Host.Prefab(car);
            return car.transform;
        }

        // The developer sandbox: a track with the loose components and the old player car.
        static void SandBoxDev()
        {
            // The sandbox holds the full track first and then adds its own objects.
            Track();
            var wheels = new WheelCollider[4];
            var old = Body("OldCar", wheels);
            // Placed left of the first straight, at wheel height.
            old.transform.position = new Vector3(-20, 0.35f, 20);
            var drive = old.AddComponent<OLD_PlayerCar_Script>();
            drive.FrontLeftWheel = wheels[0];
            drive.FrontRightWheel = wheels[1];
            drive.BackLeftWheel = wheels[2];
            drive.BackRightWheel = wheels[3];
            drive.GearRatio = s_gearRatios;
            drive.EngineRPMShiftUp = s_shiftUp;
            drive.caraudioPrefab = s_oldCarAudio;

            var logic = Make("Logic").AddComponent<Logic>();
            // Three sky materials, plus a GUIText on its own object for the sky name.
            logic.skies = new[] { new Material { name = "Sky-Day" }, new Material { name = "Sky-Sunset" }, new Material { name = "Sky-Night" } };
            logic.skyNameGuiText = Make("SkyName").AddComponent<GUIText>();
            var gauge = Make("Gauge").AddComponent<compteur>();
            gauge.BGImage = Art("gauge", 64);
            gauge.AiguilleImage = Art("needle", 64);
            // The capsule, pushed by Space, slows by its drag until the stabilizer stops it.
            var capsule = At("Capsule", null, new Vector3(-30, 1, 10)).AddComponent<Rigidbody>();
            capsule.drag = 1;
            capsule.gameObject.AddComponent<capsulecontrol>();
            capsule.gameObject.AddComponent<CarStabilizer>();
            var water = At("Water", null, new Vector3(-40, 0, 0)).AddComponent<Animation>();
            Make("Box0", water.gameObject);
            Make("Box1", water.gameObject);
            water.gameObject.AddComponent<waterAnimtest>();
            // SmoothFollow2 sets its x and z from the target every frame. Only the starting height
            // of 5 carries into its height easing.
            At("FollowCamera", null, new Vector3(-30, 5, 20)).AddComponent<SmoothFollow2>().target = old.transform;
            At("LookAtCamera", null, new Vector3(-10, 5, 0)).AddComponent<SmoothLookAt>().target = old.transform;
            Make("PID").AddComponent<PIDControler>();
        }
    }
}
