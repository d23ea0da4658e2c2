// The scenes and prefabs of the game, built in code as the engine would load them from its scene files.
// Art is a blank placeholder: textures are named 1x1 images. The track scenes and SandBoxDev are
// registered in build order; their objects come with the race.
using UnityEngine;

namespace Example
{
    public static class Scenes
    {
        static GameObject s_game;

        // A new start: the engine is reset, the scenes registered, the prefabs built and Boot loaded.
        public static void Start()
        {
            Host.Reset();
            Host.AddLevel("Boot", Boot);
            Host.AddLevel("MainMenu", MainMenu);
            Host.AddLevel("MenuGame", MenuGame);
            Host.AddLevel("Options", Options);
            foreach (string track in new[] { "SandBoxDev", "Track01", "Track02", "Track03", "Track04" })
                Host.AddLevel(track, () => { });
            s_game = Game();
            Host.LoadLevel("Boot");
        }

        static GameObject Make(string name, GameObject parent = null)
        {
            var g = new GameObject(name);
            if (parent) g.transform.parent = parent.transform;
            return g;
        }

        static Texture2D Art(string name) { return new Texture2D(1, 1) { name = name }; }

        static guitexture Element(string name, GameObject parent, string text, Rect rect, Texture2D texture = null)
        {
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
            master.m_prefabs_factory = new Transform[0];
            master.m_track_vignettes = new[] { Art("vignette-Track01"), Art("vignette-Track02"), Art("vignette-Track03"), Art("vignette-Track04") };
            game.AddComponent<InputManager>();
            game.AddComponent<IAManagement>();
            game.AddComponent<ConnectGUI>();
            game.AddComponent<NetworkChatGUI>();
            Host.Prefab(game);
            return game;
        }

        // The intro: the portal object, a turning target and the cine steps that end in MainMenu.
        static void Boot()
        {
            Make("MyUnityObject").AddComponent<Kong>();
            var camera = Make("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<BloomAndFlares>();
            var target = Make("Target");
            var logo = Element("Logo", null, "", new Rect(300, 200, 200, 100), Art("logo")).gameObject;
            logo.active = false;
            var title = Element("Title", null, "", new Rect(300, 320, 200, 50), Art("title")).gameObject;
            title.active = false;
            var boot = Make("BootDemo").AddComponent<BootDemo>();
            boot.m_target = target.transform;

            CineAction next = Cine("Cine6", CineAction.Action.e_LoadLevel, 0, null, null, "MainMenu");
            next = Cine("Cine5", CineAction.Action.e_DesActivate, 1, next, logo);
            next = Cine("Cine4", CineAction.Action.e_DesactivateComponent, 1, next, title, "guitexture");
            next = Cine("Cine3", CineAction.Action.e_ActivateComponent, 2, next, title, "guitexture");
            next = Cine("Cine2", CineAction.Action.e_SendMessageTo, 3, next, boot.gameObject, "BootDemo", "BloomADonf");
            next = Cine("Cine1", CineAction.Action.e_Activate, 1, next, logo);
            boot.m_cine1 = next.transform;
        }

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
            panel.m_prefabGame = s_game.transform;
            var loader = gui.AddComponent<MainMenuLoader>();
            loader.m_prefabGame = s_game.transform;
            loader.m_loading_textures = new Texture2D[11];
            for (int i = 0; i <= 10; i++) loader.m_loading_textures[i] = Art("loading" + i * 10);
            Element("BGLOADING", null, "", new Rect(300, 500, 200, 30));
            var pressStart = Element("PressStart", null, "Press Space", new Rect(300, 450, 200, 30)).gameObject;
            pressStart.active = false;
            loader.m_press_start = pressStart.transform;
        }

        // The game menu: main buttons, track selection and the network game options.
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
            var control = Make("NetworkGameControl");
            control.AddComponent<NetworkView>();
            control.AddComponent<NetworkGameControl>();
        }

        static void Options()
        {
            Make("OptionPanel").AddComponent<GUIOptionPanel>().m_bShow = true;
        }
    }
}
