/*
 * Registers two scene builders with Engine and, when they run, creates each scene's objects in
 * code: a camera, buttons, texts, sprites and popups, with the game's controller components
 * attached and their fields wired. Small helpers build on one another: Object makes a positioned
 * child, Sprite and Text add a renderer or text, Button adds a controller to a sprite, and Popup
 * builds a tagged layer and passes it to Engine.Prefab. Sprites load from Resources by object
 * name, so an object's name is also its art name. Popups and other prefabs are stored in
 * controller fields instead of being placed in the scene directly.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds MenuScene and PlayScene, with their prefabs, out of the game's own components, as Unity's editor would.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Copied into UdpSender when PlayScene is built, so it must be set before then; Program sets
    /// it from --broadcast.
    /// </summary>
    public static string BroadcastAddress = "127.0.0.1";

    public static void Register()
    {
        // Program loads MenuScene by this exact name right after Register.
        Engine.Register("MenuScene", BuildMenuScene);
        Engine.Register("PlayScene", BuildPlayScene);
    }

    private static void BuildMenuScene()
    {
        BuildCamera();
        // The ContinueButton inside LoadSavedPopup uses PracticeButtonController, and the popup
        // prefab is stored in PlayNowButton's LoadSavedPopup field.
        Button<PlayNowButtonController>("PlayNowButton", null, 0, 1.5f).LoadSavedPopup = Popup("LoadSavedPopup", layer =>
            Button<PracticeButtonController>("ContinueButton", layer, 0, 0));
        Button<PracticeButtonController>("PracticeButton", null, 0, 0);
        Button<SettingButtonController>("SettingButton", null, 0, -1.5f).SettingLayer = BuildSettingLayer();
        Button<RateButtonController>("RateButton", null, 0, -3);
        new GameObject("EcoTools").AddComponent<EcoTools>();
    }

    private static void BuildPlayScene()
    {
        BuildCamera();
        // The tag lets code find this object by tag; PlaySceneController and SceneManager share
        // this one object.
        var gameController = new GameObject("GameController") { tag = "GameController" };
        var playScene = gameController.AddComponent<PlaySceneController>();
        var sceneManager = gameController.AddComponent<SceneManager>();
        gameController.AddComponent<AudioSource>();

        Text("Level", null, -5.9f, 4.5f, "Level 1");
        Button<PauseButtonController>("PauseButton", null, 0, 4.4f);
        var soundEffect = Button<SoundEffectButtonController>("SoundEffectButton", null, 0, 4.4f);
        // The button's own sprite is the art named SoundEffectButton; the on and off sprites are
        // loaded separately for the controller.
        soundEffect.SoundOnSprite = Art("SoundOn");
        soundEffect.SoundOffSprite = Art("SoundOff");
        var help = Button<HelpButtonController>("HelpButton", null, -4.6f, 4.4f);
        // HelpButtonController.StartAnim plays "Help" on the Animator of its own object, so the
        // Animator has to be added here.
        help.gameObject.AddComponent<Animator>();

        var timeBar = Object("TimeBar", null, 0, 4.4f);
        // The time bar gets the help button's controller through its _help field.
        timeBar.AddComponent<TimeBarController>()._help = help;
        // Each of the four children loads art of its own name, such as "Frame" or "Fill".
        foreach (var part in new[] { "Frame", "Foreground", "Background", "Fill" })
        {
            Sprite(part, timeBar.transform, 0, 0);
        }

        var scoreArea = Object("ScoreArea", null, 0, 4.4f);
        scoreArea.AddComponent<ScoreAreaController>();
        scoreArea.AddComponent<Animator>();
        // Loads the same "Background" art as the time bar's Background child, because art is
        // looked up by object name alone.
        Sprite("Background", scoreArea.transform, 0, 0);
        Text("ScoreText", scoreArea.transform, 0, 0, "0");

        var reborn = Object("Reborn", null, 0, 0);
        Text("Text", reborn.transform, 0, 0, string.Empty);
        reborn.AddComponent<RebornController>();

        // This text object also carries the multiplayer controller and the networking components.
        // UdpSender relies on that, because it finds UdpReceiver with GetComponent on its own
        // object.
        var multiplayer = Text("Multiplayer", null, 0, -4.8f, string.Empty).gameObject;
        var multiplayerController = multiplayer.AddComponent<MultiplayerController>();
        multiplayer.AddComponent<UdpSender>().BroadcastAddress = BroadcastAddress;
        multiplayer.AddComponent<UdpReceiver>();
        multiplayer.AddComponent<TcpHost>();
        multiplayer.AddComponent<TcpMember>();
        // Host and Join are text objects, not sprites, and differ only in StartUdp's IsHost.
        Text("HostButton", null, -7.8f, -3.5f, "Host").gameObject.AddComponent<StartUdp>().IsHost = true;
        Text("JoinButton", null, 7.8f, -3.5f, "Join").gameObject.AddComponent<StartUdp>().IsHost = false;
        new GameObject("EcoTools").AddComponent<EcoTools>();

        playScene.Pokemon = BuildPokemon();
        // ConnectedLine is built as a sprite in the scene and then made into a prefab for
        // PlaySceneController.
        playScene.ConnectedLine = Engine.Prefab(Sprite("ConnectedLine", null, 0, 0).gameObject);
        // Built once; the same GameModeLayer prefab is given to both NewGameButtons below.
        var gameModeLayer = Popup("GameModeLayer", layer =>
        {
            Button<NormalButtonConroller>("NormalButton", layer, 0, 0.8f);
            Button<HardButtonController>("HardButton", layer, 0, -0.8f);
        });
        playScene.StartLayer = Popup("StartLayer", layer =>
        {
            Button<NewGameButtonController>("NewGameButton", layer, 0, 0.8f).GameModeLayer = gameModeLayer;
            Button<RateButtonController>("RateButton", layer, 0, -0.8f);
        });
        playScene.StartLayerWithContinue = Popup("StartLayerWithContinue", layer =>
        {
            Button<ResumeButtonController>("ContinueButton", layer, 0, 0.8f);
            Button<NewGameButtonController>("NewGameButton", layer, 0, -0.8f).GameModeLayer = gameModeLayer;
        });
        playScene.PauseLayer = Popup("PauseLayer", layer =>
        {
            Button<ResumeButtonController>("ResumeButton", layer, 0, 0.8f);
            // Each call to BuildSettingLayer makes a new popup, so the menu and the pause layer
            // each hold their own setting layer.
            Button<SettingButtonController>("SettingButton", layer, 0, -0.8f).SettingLayer = BuildSettingLayer();
        });
        playScene.PauseMultiplayerLayer = Popup("PauseMultiplayer", layer =>
        {
            Button<QuitMultiplayerModeButtonController>("QuitButton", layer, -1, 0);
            Button<ResumeButtonController>("ContinueButton", layer, 1, 0);
        });
        // Components are added to the prefab returned by Popup, not to an instance of it.
        playScene.PauseMultiplayerLayer.AddComponent<PauseMultiplayerLayerController>();
        playScene.CompleteLayer = Popup("CompleteLayer", layer =>
        {
            // Texts stacks these labels downwards from y = 1.5 above the button at y = -1.5.
            Texts(layer, "LevelText", "ScoreText", "BonusTimeText");
            Button<NextLevelButtonController>("NextLevelButton", layer, 0, -1.5f);
        });
        playScene.CompleteLayer.AddComponent<CompletedLevelLayerController>();
        playScene.VictoryLayer = Popup("VictoryLayer", layer =>
        {
            Texts(layer, "ScoreText", "BonusTimeText");
            Button<ReplayButtonController>("ReplayButton", layer, 0, -1.5f);
        });
        playScene.VictoryLayer.AddComponent<VictoryLayerController>();
        playScene.GameOverLayer = Popup("GameOverLayer", layer =>
        {
            Texts(layer, "ScoreText", "LevelText", "BestScoreText");
            Button<ReplayButtonController>("ReplayButton", layer, 0, -1.5f);
        });
        playScene.GameOverLayer.AddComponent<GameOverLayerController>();
        // BonusLayer and BonusLife get no children; each one's message is a TextMesh on the popup
        // object itself.
        playScene.BonusLayer = Popup("BonusLayer", layer => { });
        playScene.BonusLayer.AddComponent<TextMesh>().text = "Watch a video for more time";
        playScene.BonusLife = Popup("BonusLife", layer => { });
        playScene.BonusLife.AddComponent<TextMesh>().text = "Watch a video for one more reborn";
        playScene.BlockPressedClip = Resources.Load<AudioClip>("BlockPressed");
        playScene.SuccessfullMatchClip = Resources.Load<AudioClip>("SuccessfullMatch");
        playScene.FailMatchClip = Resources.Load<AudioClip>("FailMatch");
        // Loads art named Backgrounds/1 to Backgrounds/36 in order, so index 0 holds number 1.
        playScene.ListBackgrounds = Enumerable.Range(1, 36).Select(i => Art("Backgrounds/" + i)).ToArray();
        playScene.ListPokemons = Enumerable.Range(1, 36).Select(i => Art("Pokemons/" + i)).ToArray();
        playScene.GreyLine = Art("GreyLine");

        multiplayerController.InvitePopup = Popup("InvitePopup", layer =>
        {
            Text("Text", layer, 0, 1, "A player invites you to a game");
            Button<AcceptInviteButtonController>("AcceptButton", layer, -1, 0);
            Button<QuitMultiplayerModeButtonController>("DeclineButton", layer, 1, 0);
        });
        multiplayerController.KickedPopup = Popup("KickedPopup", layer =>
        {
            Text("Text", layer, 0, 1, "The other player has left");
            Button<QuitMultiplayerModeButtonController>("OkButton", layer, 0, 0);
        });
        sceneManager.WaitingPopup = Popup("WaitingPopup", layer =>
        {
            Text("Text", layer, 0, 1, string.Empty);
            Button<QuitMultiplayerModeButtonController>("QuitButton", layer, 0, 0);
        });
        // WaitingPopupController's Awake looks up the child named "Text" that was built just
        // above.
        sceneManager.WaitingPopup.AddComponent<WaitingPopupController>();
        var notification = Object("Notification", null, 0, 0);
        // The Background child of the notification is drawn by RectangleMesh rather than by a
        // sprite.
        Object("Background", notification.transform, 0, 0).AddComponent<RectangleMesh>();
        Text("Text", notification.transform, 0, 0, string.Empty);
        notification.AddComponent<NotificationController>();
        // The notification is built in the scene and then made into a prefab for SceneManager.
        sceneManager.Notification = Engine.Prefab(notification);
    }

    /// <summary>
    /// Builds the block prefab: a Background sprite with Bottom and Right children, a Pokemon
    /// sprite beside it, and the three grey sprites that PokemonBlockController is given.
    /// </summary>
    private static GameObject BuildPokemon()
    {
        var pokemon = Object("Pokemon", null, 0, 0);
        var background = Sprite("Background", pokemon.transform, 0, 0);
        Sprite("Bottom", background.transform, 0, 0);
        Sprite("Right", background.transform, 0, 0);
        Sprite("Pokemon", pokemon.transform, 0, 0);
        var block = pokemon.AddComponent<PokemonBlockController>();
        block.GreyBackgroundSprite = Art("Grey/normal");
        block.GreyBottomSprite = Art("Grey/bottom");
        block.GreyRightSprite = Art("Grey/right");
        return Engine.Prefab(pokemon);
    }

    private static GameObject BuildSettingLayer()
    {
        return Popup("SettingLayer", layer =>
        {
            Button<SoundButtonController>("MusicButton", layer, 0, 0.8f).IsMusic = true;
            Button<SoundButtonController>("SoundButton", layer, 0, -0.8f).IsMusic = false;
            foreach (var toggle in new[] { "MusicButton", "SoundButton" })
            {
                // layer.Find works here because both toggle buttons were just created as direct
                // children of the layer; each gets a Foreground sprite at a fixed offset.
                Sprite("Foreground", layer.Find(toggle), 0.38f, -0.011f);
            }
            Button<ResumeButtonController>("CloseButton", layer, 0, -2.4f);
        });
    }

    private static void BuildCamera()
    {
        var camera = Object("Main Camera", null, 0, 0);
        camera.tag = "MainCamera";
        // The camera sits at z = -10, while every object built here has local z 0.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
    }

    /// <summary>
    /// Children are built before Engine.Prefab is called, so they belong to the prefab; the
    /// PopupLayer tag marks every popup built this way.
    /// </summary>
    private static GameObject Popup(string name, Action<Transform> buildChildren)
    {
        var popup = Object(name, null, 0, 0);
        popup.tag = "PopupLayer";
        buildChildren(popup.transform);
        return Engine.Prefab(popup);
    }

    /// <summary>
    /// A button is a sprite whose art has the button's name, with the controller added to the same
    /// object, where the mouse messages arrive.
    /// </summary>
    private static T Button<T>(string name, Transform parent, float x, float y) where T : Component
    {
        return Sprite(name, parent, x, y).gameObject.AddComponent<T>();
    }

    private static SpriteRenderer Sprite(string name, Transform parent, float x, float y)
    {
        var spriteRenderer = Object(name, parent, x, y).AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = Art(name);
        return spriteRenderer;
    }

    private static TextMesh Text(string name, Transform parent, float x, float y, string text)
    {
        var textMesh = Object(name, parent, x, y).AddComponent<TextMesh>();
        textMesh.text = text;
        return textMesh;
    }

    private static void Texts(Transform parent, params string[] names)
    {
        for (var i = 0; i < names.Length; i++)
        {
            // Places labels 0.6 apart from y = 1.5, so three names land at 1.5, 0.9 and 0.3.
            Text(names[i], parent, 0, 1.5f - i * 0.6f, string.Empty);
        }
    }

    private static GameObject Object(string name, Transform parent, float x, float y)
    {
        var go = new GameObject(name);
        // The parent is set before localPosition, so x and y are relative to the parent; with a
        // null parent they are world coordinates.
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    private static Sprite Art(string name)
    {
        // Resources.Load gives null when no asset has that name, which leaves the sprite empty.
        return Resources.Load<Sprite>(name);
    }
}
