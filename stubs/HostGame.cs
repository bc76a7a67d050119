// Stand-in for the host's part: what the game and its mod loader set up before and around the
// plug-in. It loads a scene of the game's objects that the plug-in looks up (the singletons, the
// players, the levels with "52 Elrodor", the terminal and the menu) and loads a plug-in DLL as the
// mod loader does. The example and the tests share it; none of it is the game's own code.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace StandIn
{
    public class HostGame
    {
        public NetworkManager networkManager;
        public GameNetworkManager gameNetworkManager;
        public PlayerControllerB[] players;
        public StartOfRound startOfRound;
        public RoundManager roundManager;
        public TimeOfDay timeOfDay;
        public HUDManager hud;
        public SoundManager soundManager;
        public SelectableLevel elrodor;
        public SelectableLevel otherLevel;
        /// <summary>Inactive until the ship scene wakes it: activating it runs Terminal.Awake.</summary>
        public Terminal terminal;
        public TerminalNode storePage;
        public TerminalNode helpPage;
        public MenuManager menu;
        public AudioMixer nonDiageticMixer;

        /// <summary>Finds the class marked BepInPlugin in the DLL and adds it to a kept GameObject.</summary>
        public static BaseUnityPlugin LoadPlugin(string dllPath)
        {
            // The BepInEx chainloader adds every plug-in class it finds to one shared manager
            // object, while this takes only the first marked class of the DLL and makes a new
            // manager object on each call.
            var type = Assembly.LoadFrom(dllPath).GetTypes().First(t => t.IsDefined(typeof(BepInPlugin)));
            var manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            return (BaseUnityPlugin)manager.AddComponent(type);
        }

        /// <summary>Unloads the previous scene (all but kept objects) and loads the game's objects, as host with the given players.</summary>
        public static HostGame Create(int playerCount = 4)
        {
            foreach (var go in Object.live.OfType<GameObject>().Where(g => !g.asset && !g.keptAcrossScenes && g.transform.parent == null).ToList())
            {
                Object.Destroy(go);
            }
            var host = new HostGame();
            host.networkManager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            host.networkManager.StartHost();
            host.players = Enumerable.Range(0, playerCount).Select(MakePlayer).ToArray();
            host.gameNetworkManager = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
            host.gameNetworkManager.localPlayerController = host.players[0];

            host.elrodor = Level("52 Elrodor");
            host.otherLevel = Level("8 Other");
            host.startOfRound = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            host.startOfRound.levels = new[] { host.otherLevel, host.elrodor };
            host.startOfRound.currentLevel = host.elrodor;
            host.startOfRound.allItemsList = ScriptableObject.CreateInstance<AllItemsList>();
            host.startOfRound.unlockablesList = ScriptableObject.CreateInstance<UnlockablesList>();
            host.startOfRound.unlockablesList.unlockables.Add(new UnlockableItem { unlockableName = "Cupboard" });
            host.startOfRound.allPlayerScripts = host.players;
            host.startOfRound.connectedPlayersAmount = playerCount - 1;
            host.startOfRound.elevatorTransform = new GameObject("HangarShip").transform;
            host.startOfRound.audioListener = new GameObject("AudioListener").AddComponent<AudioListener>();

            host.roundManager = new GameObject("RoundManager").AddComponent<RoundManager>();
            host.roundManager.currentLevel = host.elrodor;
            host.roundManager.mapPropsContainer = new GameObject("MapPropsContainer");
            host.roundManager.breakTreeAudio1 = new AudioClip { name = "BreakTree1" };
            host.roundManager.breakTreeAudio2 = new AudioClip { name = "BreakTree2" };
            host.timeOfDay = new GameObject("TimeOfDay").AddComponent<TimeOfDay>();
            host.hud = new GameObject("HUDManager").AddComponent<HUDManager>();
            host.hud.HUDContainer = new GameObject("HUDContainer");
            host.soundManager = new GameObject("SoundManager").AddComponent<SoundManager>();
            host.soundManager.diageticMixer = Mixer("Diagetic");
            host.nonDiageticMixer = Mixer("NonDiagetic");

            host.MakeTerminal();
            host.MakeMenu();
            return host;
        }

        static PlayerControllerB MakePlayer(int index)
        {
            var go = new GameObject("Player" + index);
            go.AddComponent<Collider>();
            var player = go.AddComponent<PlayerControllerB>();
            player.playerClientId = (ulong)index;
            player.playerSteamId = 1000 + (ulong)index;
            player.playerUsername = "Player" + index;
            player.gameplayCamera = Child(go, "Camera").AddComponent<Camera>();
            var head = Child(go, "Head");
            player.headCostumeContainer = Child(head, "HeadCostumeContainer").transform;
            Child(head, "HeadPoint");
            return player;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        static SelectableLevel Level(string planetName)
        {
            var level = ScriptableObject.CreateInstance<SelectableLevel>();
            level.name = level.PlanetName = planetName;
            return level;
        }

        static AudioMixer Mixer(string name)
        {
            var mixer = new AudioMixer { name = name };
            foreach (var groupName in new[] { "Master", "SFX" }) mixer.groups.Add(new AudioMixerGroup { name = groupName, audioMixer = mixer });
            return mixer;
        }

        static TerminalKeyword Keyword(string word) =>
            new TerminalKeyword { name = word, word = word };

        static TerminalNode Node(string name, string text) => new TerminalNode { name = name, displayText = text };

        void MakeTerminal()
        {
            var go = new GameObject("Terminal");
            go.SetActive(false);
            terminal = go.AddComponent<Terminal>();
            var buy = Keyword("buy");
            var info = Keyword("info");
            var confirm = Keyword("confirm");
            var deny = Keyword("deny");
            var shovel = Keyword("shovel");
            shovel.defaultVerb = buy;
            var buyShovel = Node("BuyShovel", "You have requested to order shovels.\n\nPlease CONFIRM or DENY.\n");
            buyShovel.terminalOptions = new[]
            {
                new CompatibleNoun(confirm, Node("BuyShovelConfirm", "Ordered shovels.\n")),
                new CompatibleNoun(deny, Node("CancelPurchase", "Cancelled order.\n"))
            };
            buy.compatibleNouns = new[] { new CompatibleNoun(shovel, buyShovel) };
            terminal.terminalNodes = ScriptableObject.CreateInstance<TerminalNodesList>();
            terminal.terminalNodes.allKeywords = new[] { buy, info, confirm, deny, shovel };
            terminal.enemyFiles.Add(Node("SnareFleaFile", "Snare flea\n"));
            terminal.enemyFiles[0].creatureName = "Snare flea";
            storePage = Node("StorePage", "Welcome to the Company store.\nUse words BUY and INFO on any item.\n" +
                "Order items in bulk by typing a number.\n____________________________\n\n[buyableItemsList]\n\n" +
                "SHIP UPGRADES:\n[unlockablesSelectionList]\n");
            helpPage = Node("HelpPage", ">MOONS\nTo see the list of moons the autopilot can route to.\n\n>STORE\nTo see the company store's selection of useful items.\n");
        }

        void MakeMenu()
        {
            var go = new GameObject("MenuManager");
            var source = go.AddComponent<AudioSource>();
            source.outputAudioMixerGroup = nonDiageticMixer.groups[0];
            menu = go.AddComponent<MenuManager>();
            menu.menuMusic = new AudioClip { name = "MenuTheme" };
            menu.menuButtons = Child(go, "MenuButtons");
            Child(menu.menuButtons, "HeaderImage").AddComponent<Image>();
            menu.versionNumberText = Child(go, "VersionNumber").AddComponent<TMP_Text>();
            menu.versionNumberText.text = "v1.0";
            menu.loadingScreen = Child(go, "LoadingScreen");
            Child(menu.loadingScreen, "Image").AddComponent<Image>();
        }
    }
}
