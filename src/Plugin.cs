/*
 * Loads scrap items, two ship unlockables, an enemy, masked-enemy skins, a TV clip and menu art
 * from one asset bundle, and wires them into the game through Harmony patches. Awake fills the
 * static fields first, and every patch below reads them later, when the network manager, menu,
 * terminal and round start. Prefabs queued by FixMixerGroups have their audio re-routed to the
 * game's live mixers: once when the main menu starts and again before each StartOfRound.Start. The
 * terminal patch registers items, a bestiary file and buy entries. The round-start patch adds the
 * content to the "52 Elrodor" level and, on the server, spawns a shared network object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Scripting;
using UnityEngine.UI;
using UnityEngine.Video;
using Logger = UnityEngine.Logger;
using Random = System.Random;
using System.Collections;
using Object = UnityEngine.Object;
using ES3Internal;

namespace CyvaTix
{
    /// <summary>
    /// BepInEx reads GUID, NAME and VER from this attribute to identify the plugin. GUID is also
    /// the Harmony instance id in Awake, so changing it changes both.
    /// </summary>
    [BepInPlugin(GUID, NAME, VER)]
    public class Plugin : BaseUnityPlugin
    {
        private const string GUID = "VelmeLin.CyvaTix";
        private const string NAME = "Elrodor";
        /// <summary>
        /// VER also appears in the main-menu version text built by MenuManager_Patch, e.g. "
        /// (Elrodor 1.3.0)".
        /// </summary>
        private const string VER = "1.3.0";
        

        /// <summary>
        /// These static asset handles are filled once by Awake from the bundle and read by the
        /// patch classes below. Each stays null until Awake has loaded it.
        /// </summary>
        public static UnityEngine.Sprite headerLogo;
        public static Item maxplaierCup;
        public static Item maxplaierCap;
        public static Item maxplaierPillow;
        public static Item chuckenPillow;
        public static Item rockus;
        public static Item trash;
        public static Item oiikaBroom;
        public static Item admirozdroj;
        public static Item starbucksCup;
        public static Item leszekBanana;
        public static Item jayPhone;
        public static Item jayJam;
        public static Item familyPainting;
        public static Item rurka;
        public static Item dupoiika;
        public static Item maxbullBottle;
        public static Item maxbullCan;
        public static Item cabbage;
        public static Item dupaSign;
        /// <summary>
        /// companyDeposit and haalandPlushieObj are prefab GameObjects rather than Item assets.
        /// They back the two UnlockableItem entries and are registered as network prefabs directly,
        /// not through a spawnPrefab.
        /// </summary>
        public static GameObject companyDeposit;
        public static GameObject haalandPlushieObj;
        public static Material ElrodorMaskSuit;
        public static Mesh ElrodorMaskMesh;
        public static Material ElrodorMaskMat;
        /// <summary>
        /// ElrodorMaskAudio replaces the masked enemy's kill sounds through GetKillAudio. The
        /// numbered clips become the mask's random idle sounds: five for the day skin and three for
        /// the night skin.
        /// </summary>
        public static AudioClip ElrodorMaskAudio;
        public static AudioClip ElrodorMaskRandAudio1;
        public static AudioClip ElrodorMaskRandAudio2;
        public static AudioClip ElrodorMaskRandAudio3;
        public static AudioClip ElrodorMaskRandAudio4;
        public static AudioClip ElrodorMaskRandAudio5;
        public static AudioClip GzdaczMaskRandAudio1;
        public static AudioClip GzdaczMaskRandAudio2;
        public static AudioClip GzdaczMaskRandAudio3;
        public static Material GzdaczeSuit;
        public static VideoClip rockusAdVid;
        public static AudioClip rockusAdAudio;
        /// <summary>
        /// galnenixCat supplies the enemy prefab for network registration, the level spawn entry,
        /// the special-enemy override and the bestiary file, and galnenixCatVid is the video shown
        /// in that file.
        /// </summary>
        public static EnemyType galnenixCat;
        public static VideoClip galnenixCatVid;
        /// <summary>
        /// These UnlockableItem objects are created when the type loads and are filled in by
        /// Terminal_Patch.Awake. The same instances are added to the game's unlockables list, so
        /// later changes to their fields are visible through that list too.
        /// </summary>
        public static UnlockableItem DepositMachine = new UnlockableItem();
        public static UnlockableItem HaalandPlushie = new UnlockableItem();
        /// <summary>
        /// Awake also collects the three leaf particle prefabs into treeBreaks, in the order 1, 2,
        /// 3.
        /// </summary>
        public static GameObject treeParticle1;
        public static GameObject treeParticle2;
        public static GameObject treeParticle3;
        public static List<GameObject> treeBreaks = new List<GameObject>();
        /// <summary>
        /// Awake attaches ElrodorNetwork to this prefab. GameNetworkManager_Patch registers it, and
        /// the server spawns one instance of it in each StartOfRound.Start postfix.
        /// </summary>
        public static GameObject elrodorNetworkObject;
        public static AudioClip menuMusic;
        /// <summary>
        /// prefabsToFix is the work queue of prefabs whose AudioSources may still point at the
        /// bundle's own mixers. fixedPrefabs records every prefab ever queued, so FixMixerGroups
        /// accepts each prefab only once.
        /// </summary>
        public static List<GameObject> prefabsToFix = new List<GameObject>();
        public static List<GameObject> fixedPrefabs = new List<GameObject>();

	    /// <summary>
	    /// Runs once when the plugin loads, in three steps: it calls the marked init methods,
	    /// applies every Harmony patch, then loads all assets. The patches only fire later, when
	    /// the game calls the patched methods, so loading assets after PatchAll works as long as
	    /// none of those methods runs during Awake itself.
	    /// </summary>
	    void Awake()
        {
	        // Every type in this assembly is scanned for non-public static or instance methods
	        // marked RuntimeInitializeOnLoadMethod, and each one is called here. Invoke gets no
	        // target and no arguments, so every such method must be static and parameterless, or
	        // the call throws and Awake stops.
	        var types = Assembly.GetExecutingAssembly().GetTypes();
	        foreach (var type in types)
	        {
		        var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
		        foreach (var method in methods)
		        {
			        var attributes = method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false);
			        if (attributes.Length > 0)
			        {
				        method.Invoke(null, null);
			        }
		        }
	        }
	        // PatchAll applies every [HarmonyPatch] class in this assembly, including the nested
	        // classes below, under the GUID id.
	        var harmony = new Harmony(GUID);
            harmony.PatchAll();
            
            // The bundle file "pyrkonassets" is expected in the same folder as the plugin DLL,
            // because the path is built from the executing assembly's location.
            var bundleLocation = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location), "pyrkonassets");
            // LoadFromFile returns null when the file cannot be loaded, and the first LoadAsset
            // call below then throws. LoadAsset returns null for a path that is not in the bundle,
            // so a missing item asset makes the following spawnPrefab access throw, and Awake
            // stops at that line.
            var bundle = AssetBundle.LoadFromFile(bundleLocation);
            elrodorNetworkObject = bundle.LoadAsset<GameObject>("Assets/LethalCompany/Mods/Moons/Elrodor/NetworkElrodor.prefab");
            // The network behaviour is added to the prefab asset itself, so every instance spawned
            // from it carries ElrodorNetwork.
            elrodorNetworkObject.AddComponent<ElrodorNetwork>();
            headerLogo = bundle.LoadAsset<Sprite>("Assets/LethalCompany/Mods/Moons/Elrodor/MainMenu/pyrkontitle.png");
            menuMusic = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/MainMenu/ElrodorMainTheme.ogg");
            maxplaierCup = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/MaxCup/MaxplaierCup.asset");
            // Each item's spawn prefab is queued for mixer re-routing right after it loads.
            // Queueing a prefab a second time has no effect.
            FixMixerGroups(maxplaierCup.spawnPrefab);
            maxplaierCap = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/MaxCap/MaxplaierCap.asset");
            FixMixerGroups(maxplaierCap.spawnPrefab);
            maxplaierPillow = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/MaxPillow/MaxplaierPillow.asset");
            FixMixerGroups(maxplaierPillow.spawnPrefab);
            chuckenPillow = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/ChuckenPillow/ChuckenPillow.asset");
            FixMixerGroups(chuckenPillow.spawnPrefab);
            oiikaBroom = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/OiikaBroom/OiikaBroom.asset");
            FixMixerGroups(oiikaBroom.spawnPrefab);
            starbucksCup = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/StarbucksCup/StarbucksCup.asset");
            FixMixerGroups(starbucksCup.spawnPrefab);
            leszekBanana = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/LeszekBanana/LeszekBanana.asset");
            FixMixerGroups(leszekBanana.spawnPrefab);
            jayPhone = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/JayPhone/JayPhone.asset");
            FixMixerGroups(jayPhone.spawnPrefab);
            jayJam = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/JayJam/JayJam.asset");
            FixMixerGroups(jayJam.spawnPrefab);
            familyPainting = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/FamilyPainting/FamilyPainting.asset");
            FixMixerGroups(familyPainting.spawnPrefab);
            rurka = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/Rurka/Rurka.asset");
            FixMixerGroups(rurka.spawnPrefab);
            dupoiika = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/Dupoiika/Dupoiika.asset");
            FixMixerGroups(dupoiika.spawnPrefab);
            maxbullBottle = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/MaxBull/MaxBull_bottle.asset");
            FixMixerGroups(maxbullBottle.spawnPrefab);
            maxbullCan = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/MaxBull/MaxBull_can.asset");
            FixMixerGroups(maxbullCan.spawnPrefab);
            cabbage = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/Cabbage/Cabbage.asset");
            FixMixerGroups(cabbage.spawnPrefab);
            dupaSign = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/DupaSign/DupaSign.asset");
            FixMixerGroups(dupaSign.spawnPrefab);
            rockus = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/Rockus/Rockus.asset");
            admirozdroj = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/Admirozdroj/AdmiroZdroj.asset");
            // companyDeposit is a plain prefab, so it is queued itself rather than through a
            // spawnPrefab.
            companyDeposit = bundle.LoadAsset<GameObject>("Assets/LethalCompany/Mods/Moons/Elrodor/Unlockables/CompanyDeposit/CompanyDeposit.prefab");
            FixMixerGroups(companyDeposit);
            trash = bundle.LoadAsset<Item>("Assets/LethalCompany/Mods/Moons/Elrodor/Items/Trash/Trash.asset");
            FixMixerGroups(trash.spawnPrefab);
            haalandPlushieObj =
                bundle.LoadAsset<GameObject>(
                    "Assets/LethalCompany/Mods/Moons/Elrodor/Unlockables/Haaland/HaalandContainer.prefab");
            FixMixerGroups(haalandPlushieObj);
            ElrodorMaskSuit = bundle.LoadAsset<Material>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/ElrodorMaskSkin.mat");
            ElrodorMaskMesh = bundle.LoadAsset<Mesh>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/ElrodorMaskMesh.asset");
            ElrodorMaskMat = bundle.LoadAsset<Material>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/ElrodorMaskMat.mat");
            ElrodorMaskAudio = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/MaskSound.ogg");
            ElrodorMaskRandAudio1 = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/RandomMaskSound1.ogg");
            ElrodorMaskRandAudio2 = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/RandomMaskSound2.ogg");
            ElrodorMaskRandAudio3 = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/RandomMaskSound3.ogg");
            ElrodorMaskRandAudio4 = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/RandomMaskSound4.ogg");
            ElrodorMaskRandAudio5 = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/RandomMaskSound5.ogg");
            GzdaczMaskRandAudio1 = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/GzdaczSound1.ogg");
            GzdaczMaskRandAudio2 = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/GzdaczSound2.ogg");
            GzdaczMaskRandAudio3 = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/GzdaczSound3.ogg");
            GzdaczeSuit = bundle.LoadAsset<Material>("Assets/LethalCompany/Mods/Moons/Elrodor/MaskedSkin/GzdaczeMaskSkin.mat");
            rockusAdVid = bundle.LoadAsset<VideoClip>("Assets/LethalCompany/Mods/Moons/Elrodor/TVPatches/rockus_reklama.mp4");
            rockusAdAudio = bundle.LoadAsset<AudioClip>("Assets/LethalCompany/Mods/Moons/Elrodor/TVPatches/rockus_reklama_audio.ogg");
            galnenixCat = bundle.LoadAsset<EnemyType>("Assets/LethalCompany/Mods/Moons/Elrodor/Enemies/GalnenixEnemy.asset");
            galnenixCatVid = bundle.LoadAsset<VideoClip>("Assets/LethalCompany/Mods/Moons/Elrodor/Enemies/GalnenixVid.mp4");
            treeParticle1 = bundle.LoadAsset<GameObject>("Assets/LethalCompany/Mods/Moons/Elrodor/Trees/Particles/GreenLeafParticle.prefab");
            treeParticle2 = bundle.LoadAsset<GameObject>("Assets/LethalCompany/Mods/Moons/Elrodor/Trees/Particles/GreenMappleParticle.prefab");
            treeParticle3 = bundle.LoadAsset<GameObject>("Assets/LethalCompany/Mods/Moons/Elrodor/Trees/Particles/GreenSwampParticle.prefab");
            // treeBreaks is a static list that Awake appends to without clearing it, so it holds
            // exactly these three entries after a single Awake.
            treeBreaks.Add(treeParticle1);
            treeBreaks.Add(treeParticle2);
            treeBreaks.Add(treeParticle3);
            Logger.LogInfo($"Loaded!");
        }

        /// <summary>
        /// Queues a prefab for later audio re-routing. fixedPrefabs acts as a seen-set: a prefab
        /// already in it returns at once, so a duplicate call grows neither list.
        /// StartOfRound_Patch.PreFix later removes prefabs from prefabsToFix but never from
        /// fixedPrefabs, so a prefab that was re-routed is never queued again.
        /// </summary>
        public static void FixMixerGroups(GameObject prefab)
        {
            if (fixedPrefabs.Contains(prefab)) return;

            fixedPrefabs.Add(prefab);
            prefabsToFix.Add(prefab);
        }

        /// <summary>
        /// Hooks GameNetworkManager twice: once to register the custom network prefabs, and once to
        /// write extra save data.
        /// </summary>
        [HarmonyPatch(typeof(GameNetworkManager))]
        internal class GameNetworkManager_Patch
        {
            /// <summary>
            /// Runs after GameNetworkManager.Start and adds each custom prefab to the Netcode
            /// NetworkManager. Each prefab is first looked up in NetworkConfig.Prefabs.Prefabs, so
            /// a later Start call registers nothing twice. Registration runs on every game
            /// instance, host and client alike, because Netcode needs matching prefab lists on both
            /// sides before it can spawn objects.
            /// </summary>
            [HarmonyPatch("Start")] [HarmonyPostfix]
            public static void Postfix(GameNetworkManager __instance)
            {
                // This prefab must be registered before StartOfRound_Patch spawns an instance of
                // it on the server, or clients cannot create their copy.
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == elrodorNetworkObject))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(elrodorNetworkObject);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == rurka?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(rurka?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == maxplaierCup?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(maxplaierCup?.spawnPrefab);
                }

                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == maxplaierCap?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(maxplaierCap?.spawnPrefab);
                }
                
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == maxplaierPillow?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(maxplaierPillow?.spawnPrefab);
                }
                
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == chuckenPillow?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(chuckenPillow?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == rockus?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(rockus?.spawnPrefab);
                }

                // Both unlockable prefabs are registered as GameObjects directly, matching how
                // Awake loaded them.
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == companyDeposit))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(companyDeposit);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == haalandPlushieObj))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(haalandPlushieObj);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == trash?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(trash?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == oiikaBroom?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(oiikaBroom?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == admirozdroj?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(admirozdroj?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == starbucksCup?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(starbucksCup?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == leszekBanana?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(leszekBanana?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == jayPhone?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(jayPhone?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == jayJam?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(jayJam?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == familyPainting?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(familyPainting?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == dupoiika?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(dupoiika?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == maxbullBottle?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(maxbullBottle?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == maxbullCan?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(maxbullCan?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == cabbage?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(cabbage?.spawnPrefab);
                }
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == dupaSign?.spawnPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(dupaSign?.spawnPrefab);
                }
                // The enemy is registered through its EnemyType's enemyPrefab rather than an item
                // spawnPrefab.
                if (!NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs.Any(p => p.Prefab == galnenixCat?.enemyPrefab))
                {
                    NetworkManager.Singleton.AddNetworkPrefab(galnenixCat?.enemyPrefab);
                }
            }
            /// <summary>
            /// Runs after the game's own SaveGameValues and stores the deposit machine's capacity
            /// value through ES3 under the key "DepositMachineCapacity", in the current save file.
            /// CyvaTix.DepositMachine here is a type with a static Instance. It is not the
            /// Plugin.DepositMachine UnlockableItem field of the same name; the namespace prefix
            /// picks the type.
            /// </summary>
            [HarmonyPatch("SaveGameValues")]
            [HarmonyPostfix]
            public static void SaveGameValues()
            {
                // When no deposit machine instance exists, nothing is written, so any value
                // already stored under that key in the file is left unchanged.
                if (CyvaTix.DepositMachine.Instance != null)
                {
                    ES3.Save("DepositMachineCapacity", CyvaTix.DepositMachine.Instance.capacity.Value, GameNetworkManager.Instance.currentSaveFileName);
                }

            }
        }
        
        /// <summary>
        /// Replaces the menu music, header art and version text, and re-routes queued prefab audio
        /// that uses the mixer named "NonDiagetic".
        /// </summary>
        [HarmonyPatch(typeof(MenuManager))]
        internal class MenuManager_Patch
        {
            /// <summary>
            /// A coroutine started by the Start postfix. Once header and text are both non-null, it
            /// sets the header sprite, appends a coloured version tag and changes the text margin.
            /// It then replaces the sprite of the loading screen's "Image" child, but only when
            /// that child exists.
            /// </summary>
            private static IEnumerator waitForMenuAndSetup(Transform? header, TMP_Text? text, GameObject loading)
            {
                while (header == null || text == null) yield return null;
                header.GetComponent<Image>().sprite = headerLogo;
                // With VER "1.3.0", this appends "<color=#BF40BF> (Elrodor 1.3.0)</color>", and
                // TextMeshPro renders the tag's text in that colour.
                text.text += "<color=#BF40BF> (Elrodor " + VER + ")</color>";
                // TextMeshPro margins are ordered (left, top, right, bottom), so only the right
                // margin drops by 500. For example, a right margin of 0 becomes -500, which gives
                // the longer string room to the right.
                text.margin -= new Vector4(0, 0, 500, 0);
                var imageHeader = loading.transform.Find("Image");
                if (imageHeader != null)
                {
                    imageHeader.GetComponent<Image>().sprite = headerLogo;
                }
            }
            /// <summary>
            /// Setting menuMusic in a prefix, before Start runs, means Start works with the
            /// bundle's clip instead of the one assigned on the MenuManager.
            /// </summary>
            [HarmonyPatch("Start")] [HarmonyPrefix]
            public static void Prefix(MenuManager __instance)
            {
                __instance.menuMusic = menuMusic;
            }
            /// <summary>
            /// Runs after MenuManager.Start. The header is found under menuButtons by the child
            /// name "HeaderImage", and Find returns null when no such child exists. The coroutine
            /// starts only when a loading screen exists, because it reads loadingScreen.transform.
            /// </summary>
            [HarmonyPatch("Start")] [HarmonyPostfix]
            public static void Postfix(MenuManager __instance)
            {
                var header = __instance.menuButtons.transform.Find("HeaderImage");
                if (__instance.loadingScreen != null) __instance.StartCoroutine(waitForMenuAndSetup(header, __instance.versionNumberText, __instance.loadingScreen));
                // The live NonDiagetic mixer is read from this MenuManager's own AudioSource.
                // Without that component there is no mixer to map to, so re-routing is skipped.
                if (__instance.GetComponent<AudioSource>() == null) return;
                var NonDiageticMixer = __instance.GetComponent<AudioSource>().outputAudioMixerGroup.audioMixer;
                var fixedObjects = new List<GameObject>();
                // Walks the queue from the end. Each AudioSource whose group belongs to a mixer
                // named "NonDiagetic" is pointed at the first group with the same name in the
                // game's live mixer. Sources with no group, or with a group in another mixer, keep
                // their routing. This pass leaves prefabsToFix as it is, so
                // StartOfRound_Patch.PreFix still sees these prefabs.
                for (var i = prefabsToFix.Count - 1 ; i >= 0; i--)
                {
                    var go = prefabsToFix[i];
                    var audioSources = go.GetComponentsInChildren<AudioSource>();
                    foreach (var source in audioSources)
                    {
                        if (source.outputAudioMixerGroup == null) continue;
                        if (source.outputAudioMixerGroup.audioMixer.name == "NonDiagetic")
                        {
                            var matchingGroup = NonDiageticMixer.FindMatchingGroups(source.outputAudioMixerGroup.name)[0];
                            if (matchingGroup != null)
                            {
                                source.outputAudioMixerGroup = matchingGroup;
                                fixedObjects.Add(go);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Rewrites RoundManager.SpawnScrapInLevel so that an int stored into local slot 2 right
        /// after a virtual call goes through FilterSingleItemDay before later code reads it.
        /// </summary>
        [HarmonyPatch(typeof(RoundManager), "SpawnScrapInLevel")]
        internal static class SpawnScrapInLevel_Patch
        {
            /// <summary>
            /// After every stloc.2 whose previous instruction is callvirt, four instructions are
            /// inserted: load the RoundManager (argument 0), load local 2, call the filter, and
            /// store its result back into local 2. The inserted stloc.2 follows a call, not a
            /// callvirt, so the loop steps over its own insertion instead of matching it again.
            /// Matching is by instruction shape only, so every such site in the method is
            /// rewritten.
            /// </summary>
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
            {
                var list = new List<CodeInstruction>(instructions);
				MethodInfo methodInfo = AccessTools.Method(typeof(SpawnScrapInLevel_Patch), nameof(FilterSingleItemDay));
				for (var i = 1; i < list.Count; i++) {
					if (list[i].opcode == OpCodes.Stloc_2 && list[i - 1].opcode == OpCodes.Callvirt) {
						list.InsertRange(i + 1, new CodeInstruction[] {
							new CodeInstruction(OpCodes.Ldarg_0),
							new CodeInstruction(OpCodes.Ldloc_2),
							new CodeInstruction(OpCodes.Call, methodInfo),
							new CodeInstruction(OpCodes.Stloc_2)
						});
					}
				}
				return list;
            }

            /// <summary>
            /// Draws an index in [0, spawnableScrap.Count) from the round's AnomalyRandom, in place
            /// of the value passed in, and returns it. The exception is when that scrap's spawn
            /// prefab has a DepositableItem component: then it logs and returns 0, the level's
            /// first scrap entry. Example: with 12 entries, a draw of 7 returns 7 when entry 7 is
            /// not depositable, and 0 when it is. Every call advances AnomalyRandom by one draw.
            /// </summary>
            private static int FilterSingleItemDay(RoundManager roundManager, int index)
            {
                index = roundManager.AnomalyRandom.Next(0, roundManager.currentLevel.spawnableScrap.Count);
                Item item = roundManager.currentLevel.spawnableScrap[index].spawnableItem;
                
                if (item.spawnPrefab.GetComponent<DepositableItem>() != null)
                {
                    Debug.Log($"[ElrodorMod] Prevented DepositableItem '{item.itemName}' from becoming the single-item day.");
                    return 0;
                }

                return index;
            }
        }
        
        [HarmonyPatch(typeof(DepositItemsDesk))]
        internal class DepositItemsDesk_Patch
        {
            /// <summary>
            /// Returning false from a Harmony prefix skips the original method. A held
            /// DepositableItem is therefore never placed on the sell counter, and the player gets a
            /// tip instead. Any other held object returns true, and the counter behaves as usual.
            /// The check reads currentlyHeldObjectServer on the triggering player.
            /// </summary>
            [HarmonyPatch("PlaceItemOnCounter")]
            [HarmonyPrefix]
            public static bool PlaceItemOnCounter_Prefix(ref PlayerControllerB playerWhoTriggered)
            {
                if (playerWhoTriggered.currentlyHeldObjectServer is DepositableItem)
                {
                    HUDManager.Instance.DisplayTip("Sell Counter", "This item is returnable, please upgrade your company ship to include Company Deposit!", true, false, "LC_Tip1");
                    return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Terminal))]
        internal class Terminal_Patch
        {
            /// <summary>
            /// Runs before Terminal.Awake, so the item list, bestiary file, keywords and buy
            /// entries already exist when the terminal sets itself up. Each addition is guarded by
            /// a lookup on item name, creature name, keyword word or unlockable name, so running
            /// this again adds no duplicates.
            /// </summary>
            [HarmonyPatch("Awake")] [HarmonyPrefix]
            public static void Awake(Terminal __instance)
            {
                // Items are matched by itemName, so any item already in the list under the same
                // name keeps this one from being added.
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == maxplaierCup?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(maxplaierCup);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == maxplaierCap?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(maxplaierCap);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == maxplaierPillow?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(maxplaierPillow);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == chuckenPillow?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(chuckenPillow);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == rockus?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(rockus);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == oiikaBroom?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(oiikaBroom);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == trash?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(trash);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == admirozdroj?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(admirozdroj);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == starbucksCup?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(starbucksCup);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == leszekBanana?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(leszekBanana);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == jayPhone?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(jayPhone);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == jayJam?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(jayJam);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == familyPainting?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(familyPainting);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == rurka?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(rurka);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == dupoiika?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(dupoiika);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == maxbullBottle?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(maxbullBottle);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == maxbullCan?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(maxbullCan);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == cabbage?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(cabbage);
                }
                if (!StartOfRound.Instance.allItemsList.itemsList.Any(item => item.itemName == dupaSign?.itemName))
                {
                    StartOfRound.Instance.allItemsList.itemsList.Add(dupaSign);
                }
                // First throws InvalidOperationException when no keyword matches. The terminal
                // must already contain "info", "buy", "confirm" and "deny" keywords for this
                // method to run to the end.
                TerminalKeyword infoVerb = __instance.terminalNodes.allKeywords.First((k) => k.word == "info");
                if (!__instance.enemyFiles.Any(f => f.creatureName == galnenixCat?.enemyName))
                {
                    // creatureFileID is set to enemyFiles.Count before the Add, so it equals the
                    // new node's index in that list. For example, with 20 existing files, both the
                    // ID and the index are 20. The enemy prefab's ScanNodeProperties gets the same
                    // ID, which ties scanning this creature to this file.
                    TerminalNode terminalNode = ScriptableObject.CreateInstance<TerminalNode>();
                    terminalNode.name = galnenixCat?.enemyName.Replace(" ", "-") + "File";
                    terminalNode.clearPreviousText = true;
                    terminalNode.creatureName = galnenixCat?.enemyName;
                    terminalNode.creatureFileID = __instance.enemyFiles.Count;
                    terminalNode.maxCharactersToType = 35;
                    terminalNode.displayText = "Galnenix cats often become enormous sizes when reached please be careful";
                    terminalNode.displayVideo = galnenixCatVid;
                    terminalNode.playSyncedClip = 2;
                    terminalNode.loadImageSlowly = true;
                    __instance.enemyFiles.Add(terminalNode);
                    var scanNode = galnenixCat?.enemyPrefab.GetComponentInChildren<ScanNodeProperties>();
                    if (scanNode != null) scanNode.creatureScanID = terminalNode.creatureFileID;
                }
                // The terminal word is the enemy name lowercased with spaces as dashes. For
                // example, "Galnenix Cat" becomes "galnenix-cat". The same transform must be used
                // everywhere it is looked up.
                if (!__instance.terminalNodes.allKeywords.Any(k => k.word == galnenixCat?.enemyName.ToLowerInvariant().Replace(" ", "-")))
                {
                    TerminalKeyword keyword = ScriptableObject.CreateInstance<TerminalKeyword>();
                    keyword.name = galnenixCat?.enemyName.Replace(" ", "-");
                    keyword.word = galnenixCat?.enemyName.ToLowerInvariant().Replace(" ", "-");
                    keyword.defaultVerb = infoVerb;
                    List<TerminalKeyword> keywords = __instance.terminalNodes.allKeywords.ToList();
                    keywords.Add(keyword);
                    __instance.terminalNodes.allKeywords = keywords.ToArray();
                }
                // The new noun pairs the keyword with the file node on the "info" verb. Both First
                // lookups depend on the two blocks above having added or found those entries.
                if (!infoVerb.compatibleNouns.Any(n => n.noun.word == galnenixCat?.enemyName.ToLowerInvariant().Replace(" ", "-")))
                {
                    CompatibleNoun newNoun = new CompatibleNoun(__instance.terminalNodes.allKeywords.First((k) => k.word == galnenixCat?.enemyName.ToLowerInvariant().Replace(" ", "-")), __instance.enemyFiles.First((n) => n.creatureName == galnenixCat?.enemyName));
                    List<CompatibleNoun?> compatibleNounList = infoVerb.compatibleNouns.ToList();
                    compatibleNounList.Add(newNoun);
                    infoVerb.compatibleNouns = compatibleNounList.ToArray();
                }
                // These fields are reassigned on every run, before the guard, so the shared object
                // always carries these values, whether or not it is added below.
                DepositMachine.prefabObject = companyDeposit;
                DepositMachine.unlockableName = "Deposit machine";
                DepositMachine.unlockableType = 1;
                DepositMachine.IsPlaceable = true;
                DepositMachine.alwaysInStock = true;
                // unlockableID is set to the list's Count before the Add, so it equals the index
                // the new entry takes. The prefab's PlaceableShipObject and its parent object both
                // get that ID. The FindIndex further down returns the same index as long as no
                // other unlockable shares the name.
                if (!StartOfRound.Instance.unlockablesList.unlockables.Any(unlockable => unlockable.unlockableName == DepositMachine.unlockableName) && DepositMachine.prefabObject != null)
                {
                    var placeableScript = DepositMachine.prefabObject.GetComponentInChildren<PlaceableShipObject>();
                    placeableScript.unlockableID = StartOfRound.Instance.unlockablesList.unlockables.Count;
                    placeableScript.parentObject.unlockableID = placeableScript.unlockableID;
                    StartOfRound.Instance.unlockablesList.unlockables.Add(DepositMachine); //Adds to unlockablesList
                    TerminalKeyword keyword = ScriptableObject.CreateInstance<TerminalKeyword>(); //Creates a terminal noun to be able to buy from said terminal
                    keyword.name = "DepositMachine";
                    keyword.defaultVerb = __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "buy"); //Sets the action for the noun, in this case being "buy"
                    keyword.word = DepositMachine.unlockableName.ToLowerInvariant().Replace(" ", "-"); //Sets the string you need to input to activate/pull up the noun
                    // This return leaves the whole Awake, after the unlockable has already been
                    // added to the list. In that case the second unlockable's block below does not
                    // run during this call.
                    if (__instance.terminalNodes.allKeywords.Any(key => key.word == keyword.word))
                    {
                        return;
                    }
                    int unlockableID = StartOfRound.Instance.unlockablesList.unlockables.FindIndex((UnlockableItem unlockable) => unlockable.unlockableName == DepositMachine.unlockableName); //Finds the unlockable in unlockablesList, and gets the index
                    // terminalNode2 is the result page reached after CONFIRM. It points at the
                    // unlockable by the index found above and costs 300, the same price that
                    // TextPostProcess writes into the store list.
                    TerminalNode terminalNode2 = ScriptableObject.CreateInstance<TerminalNode>();
                    terminalNode2.name = DepositMachine.unlockableName.Replace(" ", "-") + "BuyNode2";
                    terminalNode2.displayText = "Ordered [variableAmount] " + DepositMachine.unlockableName + ". Your new balance is [playerCredits].\n\nOur contractors enjoy fast, free shipping while on the job! Any purchased items will arrive hourly at your approximate location.\r\n\r\n";
                    terminalNode2.clearPreviousText = true;
                    terminalNode2.maxCharactersToType = 15;
                    terminalNode2.buyItemIndex = -1;
                    terminalNode2.shipUnlockableID = unlockableID;
                    terminalNode2.buyUnlockable = true;
                    terminalNode2.creatureName = DepositMachine.unlockableName;
                    terminalNode2.isConfirmationNode = false;
                    terminalNode2.itemCost = 300;
                    terminalNode2.playSyncedClip = 0;
                    // terminalNode is the page opened from the buy verb. Its two options send
                    // CONFIRM to terminalNode2 and DENY to the game's own deny page.
                    TerminalNode terminalNode = ScriptableObject.CreateInstance<TerminalNode>();
                    terminalNode.name = DepositMachine.unlockableName.Replace(" ", "-") + "BuyNode1";
                    terminalNode.displayText = "You have requested to order " + DepositMachine.unlockableName + ". Amount: [variableAmount].\nTotal cost of items: [totalCost].\n\nPlease CONFIRM or DENY.\r\n\r\n";
                    terminalNode.clearPreviousText = true;
                    terminalNode.maxCharactersToType = 35;
                    terminalNode.buyItemIndex = -1;
                    terminalNode.shipUnlockableID = unlockableID;
                    terminalNode.creatureName = DepositMachine.unlockableName;
                    terminalNode.isConfirmationNode = true;
                    terminalNode.overrideOptions = true; //Overrides the normal confirm and deny keywords, need to manually input in the compatible nouns list
                    terminalNode.itemCost = 300;
                    // The DENY target is taken from the first noun of the game's "buy" verb: that
                    // noun's result page must have a deny page as its second option, or this
                    // indexing throws.
                    terminalNode.terminalOptions = new CompatibleNoun[2]
                    {
                        new CompatibleNoun(__instance.terminalNodes.allKeywords.First((TerminalKeyword keyword2) => keyword2.word == "confirm"), terminalNode2), //Assigns the CONFIRM keyword to trigger the node "terminalNode2"
                        new CompatibleNoun(__instance.terminalNodes.allKeywords.First((TerminalKeyword keyword2) => keyword2.word == "deny"), __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "buy").compatibleNouns[0].result.terminalOptions[1].result) //Assigns the DENY keyword to trigger the deny node (using the game's deny terminal node)
                    };
                    // allKeywords is an array, so it is copied to a list, extended and written
                    // back. The "buy" verb is then looked up again in the new array, and its nouns
                    // gain the pair of keyword and confirmation page.
                    List<TerminalKeyword> allKeywords = __instance.terminalNodes.allKeywords.ToList();
                    allKeywords.Add(keyword);
                    __instance.terminalNodes.allKeywords = allKeywords.ToArray();
                    List<CompatibleNoun> buyKeyword = __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "buy").compatibleNouns.ToList();
                    buyKeyword.Add(new CompatibleNoun(keyword, terminalNode));
                    __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "buy").compatibleNouns = buyKeyword.ToArray();
                    // terminalNode3 is the info page for the same keyword. It is attached to the
                    // "info" verb, so typing "info" with the keyword shows it.
                    TerminalNode terminalNode3 = ScriptableObject.CreateInstance<TerminalNode>();
                    terminalNode3.name = DepositMachine.unlockableName.Replace(" ", "-") + "InfoNode";
                    terminalNode3.displayText = "No information given about " + DepositMachine.unlockableName + "\n\n";
                    terminalNode3.clearPreviousText = true;
                    terminalNode3.maxCharactersToType = 25;
                    __instance.terminalNodes.allKeywords = allKeywords.ToArray();
                    List<CompatibleNoun> infoKeyword = __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "info").compatibleNouns.ToList();
                    infoKeyword.Add(new CompatibleNoun(keyword, terminalNode3));
                    __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "info").compatibleNouns = infoKeyword.ToArray();
                }
                // Follows the same flow as the deposit machine, but with price 120 and
                // alwaysInStock false. This block also stores the confirmation page as the
                // unlockable's shopSelectionNode.
                HaalandPlushie.prefabObject = haalandPlushieObj;
                HaalandPlushie.unlockableName = "Haaland plushie";
                HaalandPlushie.unlockableType = 1;
                HaalandPlushie.IsPlaceable = true;
                HaalandPlushie.alwaysInStock = false;
                if (!StartOfRound.Instance.unlockablesList.unlockables.Any(unlockable => unlockable.unlockableName == HaalandPlushie.unlockableName) && HaalandPlushie.prefabObject != null)
                {
                    var placeableScript = HaalandPlushie.prefabObject.GetComponentInChildren<PlaceableShipObject>();
                    placeableScript.unlockableID = StartOfRound.Instance.unlockablesList.unlockables.Count;
                    placeableScript.parentObject.unlockableID = placeableScript.unlockableID;
                    StartOfRound.Instance.unlockablesList.unlockables.Add(HaalandPlushie); //Adds to unlockablesList
                    TerminalKeyword keyword = ScriptableObject.CreateInstance<TerminalKeyword>(); //Creates a terminal noun to be able to buy from said terminal
                    keyword.name = "HaalandPlushie";
                    keyword.defaultVerb = __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "buy"); //Sets the action for the noun, in this case being "buy"
                    keyword.word = HaalandPlushie.unlockableName.ToLowerInvariant().Replace(" ", "-"); //Sets the string you need to input to activate/pull up the noun
                    if (__instance.terminalNodes.allKeywords.Any(key => key.word == keyword.word))
                    {
                        return;
                    }
                    int unlockableID = StartOfRound.Instance.unlockablesList.unlockables.FindIndex((unlockable) => unlockable.unlockableName == HaalandPlushie.unlockableName); //Finds the unlockable in unlockablesList, and gets the index
                    TerminalNode terminalNode2 = ScriptableObject.CreateInstance<TerminalNode>();
                    terminalNode2.name = HaalandPlushie.unlockableName.Replace(" ", "-") + "BuyNode2";
                    terminalNode2.displayText = "Ordered [variableAmount] " + HaalandPlushie.unlockableName + ". Your new balance is [playerCredits].\n\nOur contractors enjoy fast, free shipping while on the job! Any purchased items will arrive hourly at your approximate location.\r\n\r\n";
                    terminalNode2.clearPreviousText = true;
                    terminalNode2.maxCharactersToType = 15;
                    terminalNode2.buyItemIndex = -1;
                    terminalNode2.shipUnlockableID = unlockableID;
                    terminalNode2.buyUnlockable = true;
                    terminalNode2.creatureName = HaalandPlushie.unlockableName;
                    terminalNode2.isConfirmationNode = false;
                    terminalNode2.itemCost = 120;
                    terminalNode2.playSyncedClip = 0;
                    TerminalNode terminalNode = ScriptableObject.CreateInstance<TerminalNode>();
                    terminalNode.name = HaalandPlushie.unlockableName.Replace(" ", "-") + "BuyNode1";
                    terminalNode.displayText = "You have requested to order " + HaalandPlushie.unlockableName + ". Amount: [variableAmount].\nTotal cost of items: [totalCost].\n\nPlease CONFIRM or DENY.\r\n\r\n";
                    terminalNode.clearPreviousText = true;
                    terminalNode.maxCharactersToType = 35;
                    terminalNode.buyItemIndex = -1;
                    terminalNode.shipUnlockableID = unlockableID;
                    terminalNode.creatureName = HaalandPlushie.unlockableName;
                    terminalNode.isConfirmationNode = true;
                    terminalNode.overrideOptions = true; //Overrides the normal confirm and deny keywords, need to manually input in the compatible nouns list
                    terminalNode.itemCost = 120;
                    terminalNode.terminalOptions = new CompatibleNoun[2]
                    {
                        new CompatibleNoun(__instance.terminalNodes.allKeywords.First((TerminalKeyword keyword2) => keyword2.word == "confirm"), terminalNode2), //Assigns the CONFIRM keyword to trigger the node "terminalNode2"
                        new CompatibleNoun(__instance.terminalNodes.allKeywords.First((TerminalKeyword keyword2) => keyword2.word == "deny"), __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "buy").compatibleNouns[0].result.terminalOptions[1].result) //Assigns the DENY keyword to trigger the deny node (using the game's deny terminal node)
                    };
                    HaalandPlushie.shopSelectionNode = terminalNode;
                    List<TerminalKeyword> allKeywords = __instance.terminalNodes.allKeywords.ToList();
                    allKeywords.Add(keyword);
                    __instance.terminalNodes.allKeywords = allKeywords.ToArray();
                    List<CompatibleNoun> buyKeyword = __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "buy").compatibleNouns.ToList();
                    buyKeyword.Add(new CompatibleNoun(keyword, terminalNode));
                    __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "buy").compatibleNouns = buyKeyword.ToArray();
                    TerminalNode terminalNode3 = ScriptableObject.CreateInstance<TerminalNode>();
                    terminalNode3.name = HaalandPlushie.unlockableName.Replace(" ", "-") + "InfoNode";
                    terminalNode3.displayText = "No information given about " + HaalandPlushie.unlockableName + "\n\n";
                    terminalNode3.clearPreviousText = true;
                    terminalNode3.maxCharactersToType = 25;
                    __instance.terminalNodes.allKeywords = allKeywords.ToArray();
                    List<CompatibleNoun> infoKeyword = __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "info").compatibleNouns.ToList();
                    infoKeyword.Add(new CompatibleNoun(keyword, terminalNode3));
                    __instance.terminalNodes.allKeywords.First((TerminalKeyword key) => key.word == "info").compatibleNouns = infoKeyword.ToArray();
                }
            }
            
            /// <summary>
            /// Runs before the terminal fills in a page's placeholders. A page that holds both
            /// store-list placeholders gets a deposit machine line inserted right after its first
            /// colon. Example: text "Shop:\n[buyableItemsList]" becomes "Shop:\n* Deposit machine
            /// //    Price: $300\n[buyableItemsList]". When the text has no colon, IndexOf returns
            /// -1, and the line goes at the very start.
            /// </summary>
            [HarmonyPatch("TextPostProcess")] [HarmonyPrefix]
            public static void TextPostProcess(ref TerminalNode node, ref string modifiedDisplayText, Terminal __instance)
            {
                if (modifiedDisplayText.Contains("[buyableItemsList]") && modifiedDisplayText.Contains("[unlockablesSelectionList]")) //If the node being processed is the buy-terminal-page
                {
                    int index = modifiedDisplayText.IndexOf(":");
                    var itemName = DepositMachine.unlockableName;
                    // This displayed price must stay equal to the itemCost of 300 set on both
                    // deposit machine nodes in Awake.
                    var itemPrice = 300;
                    string modifiedUnlockable = string.Format("\n* {0}    //    Price: ${1}", itemName, itemPrice);
                    modifiedDisplayText = modifiedDisplayText.Insert(index + 1, modifiedUnlockable);
                }
            }
        }

        [HarmonyPatch(typeof(StartOfRound))]
        internal class StartOfRound_Patch
        {
            /// <summary>
            /// Runs after StartOfRound.Start. The server spawns one instance of the shared network
            /// object. Then the scrap items, the enemy and the special-enemy override are added to
            /// the level whose PlanetName is "52 Elrodor".
            /// </summary>
            [HarmonyPatch("Start")] [HarmonyPostfix]
            public static void Postfix(StartOfRound __instance)
            {
                // Only the server may spawn network objects. Clients skip this block and receive
                // the object through the prefab registered in GameNetworkManager_Patch.
                if (NetworkManager.Singleton.IsServer)
                {
                    var go = Instantiate(elrodorNetworkObject);
                    go?.GetComponent<NetworkObject>().Spawn();
                }
                
                // First throws when no level has exactly this name, and nothing after this line
                // runs.
                SelectableLevel level = __instance.levels.First((l) => l.PlanetName == "52 Elrodor");
                // Each scrap entry is added only when the level has no entry with that item name
                // yet, so repeated Start calls leave one entry per item.
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == maxplaierCup?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(maxplaierCup, 30)); //Rarity of 30
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == maxplaierCap?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(maxplaierCap, 25)); //Rarity of 25
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == maxplaierPillow?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(maxplaierPillow, 55)); //Rarity of 55
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == chuckenPillow?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(chuckenPillow, 25)); //Rarity of 25
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == rockus?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(rockus, 50)); //Rarity of 50
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == admirozdroj?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(admirozdroj, 45)); //Rarity of 45
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == oiikaBroom?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(oiikaBroom, 20)); //Rarity of 20
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == starbucksCup?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(starbucksCup, 25)); //Rarity of 25
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == leszekBanana?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(leszekBanana, 10)); //Rarity of 10
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == jayPhone?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(jayPhone, 45)); //Rarity of 45
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == jayJam?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(jayJam, 50)); //Rarity of 50
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == familyPainting?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(familyPainting, 50)); //Rarity of 50
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == rurka?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(rurka, 75)); //Rarity of 75
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == dupoiika?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(dupoiika, 50)); //Rarity of 50
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == maxbullBottle?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(maxbullBottle, 30)); //Rarity of 30
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == maxbullCan?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(maxbullCan, 40)); //Rarity of 40
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == cabbage?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(cabbage, 30)); //Rarity of 30
                }
                if (!level.spawnableScrap.Any((s) => s.spawnableItem.itemName == dupaSign?.itemName))
                {
                    level.spawnableScrap.Add(new SpawnableItemWithRarity(dupaSign, 30)); //Rarity of 30
                }
                // The enemy is added once, matched by enemyName, with rarity 200.
                if (!level.Enemies.Any(e => e.enemyType.enemyName == galnenixCat?.enemyName))
                {
                    level.Enemies.Add(new SpawnableEnemyWithRarity(galnenixCat, 200));
                }
                // The level's special enemy override is set to this enemy whenever it currently
                // holds a different one.
                if (level.specialEnemyRarity.overrideEnemy != galnenixCat)
                {
                    level.specialEnemyRarity.overrideEnemy = galnenixCat;
                }
            }
            
            /// <summary>
            /// Runs before StartOfRound.Start and handles the "Diagetic" half of the mixer
            /// re-routing, using SoundManager's live diagetic mixer. Unlike the menu pass, this
            /// pass removes from prefabsToFix each prefab that had at least one source re-routed,
            /// so later rounds skip it. Prefabs with no matching source stay queued.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch("Start")]
            public static void PreFix()
            {
                var DiageticMixer = SoundManager.Instance.diageticMixer;
                var fixedObjects = new List<GameObject>();
                for (var i = prefabsToFix.Count - 1 ; i >= 0; i--)
                {
                    var go = prefabsToFix[i];
                    var audioSources = go.GetComponentsInChildren<AudioSource>();
                    foreach (var source in audioSources)
                    {
                        if (source.outputAudioMixerGroup == null) continue;
                        if (source.outputAudioMixerGroup.audioMixer.name == "Diagetic")
                        {
                            var matchingGroup = DiageticMixer.FindMatchingGroups(source.outputAudioMixerGroup.name)[0];
                            if (matchingGroup != null)
                            {
                                source.outputAudioMixerGroup = matchingGroup;
                                fixedObjects.Add(go);
                            }
                        }
                    }
                }
                // Removal happens after the loop, so the list is not changed while it is being
                // indexed. A prefab with several re-routed sources appears several times in
                // fixedObjects, and the extra Remove calls find nothing to remove.
                foreach (var go in fixedObjects)
                {
                    prefabsToFix.Remove(go);
                }
            }
        }
        
        /// <summary>
        /// A bare [HarmonyPatch] with no target: Harmony takes the method to patch from
        /// TargetMethod.
        /// </summary>
        [HarmonyPatch]
        internal class MaskedPlayerEnemy_Transpiler
        {
            /// <summary>
            /// Returns MoveNext of the nested type of MaskedPlayerEnemy with this exact name. The
            /// patch depends on that name matching a type that exists.
            /// </summary>
            public static MethodBase TargetMethod()
            {
                var type = AccessTools.Inner(typeof(MaskedPlayerEnemy), "<killAnimation>d__119");
                return AccessTools.Method(type, "MoveNext");
            }
            
            /// <summary>
            /// Searches the IL for this sequence: ldloc.1, then ldfld of an EnemyType-typed field,
            /// then any instruction, then ldc.i4.0 or ldc.i4.2. It replaces the instruction that
            /// follows with a call to GetKillAudio. This only works when the stack at that point
            /// holds an AudioClip array and the index, which become GetKillAudio's two arguments,
            /// with its returned clip taking the array element's place.
            /// </summary>
            public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
            {
                var list = new List<CodeInstruction>(instructions);
                var getMaskedPlayerKillAudio = AccessTools.Method(typeof(MaskedPlayerEnemy_Transpiler), nameof(GetKillAudio));
                for (var i = 0; i < list.Count; i++)
                {
                    if (list[i].opcode == OpCodes.Ldloc_1 &&
                        list[i + 1].opcode == OpCodes.Ldfld &&
                        list[i + 1].operand is FieldInfo field && 
                        field.FieldType == typeof(EnemyType) &&
                        list[i + 3].opcode == OpCodes.Ldc_I4_0)
                    {
                        list[i + 4] = new CodeInstruction(OpCodes.Call, getMaskedPlayerKillAudio);
                    }
                    if (list[i].opcode == OpCodes.Ldloc_1 &&
                        list[i + 1].opcode == OpCodes.Ldfld &&
                        list[i + 1].operand is FieldInfo field1 && 
                        field1.FieldType == typeof(EnemyType) &&
                        list[i + 3].opcode == OpCodes.Ldc_I4_2)
                    {
                        list[i + 4] = new CodeInstruction(OpCodes.Call, getMaskedPlayerKillAudio);
                    }
                }
                return list;
            }
            
            /// <summary>
            /// Only on the "52 Elrodor" planet, and only when the custom clip loaded, are both
            /// patched kill sounds replaced. Everywhere else the original array entry is returned
            /// unchanged.
            /// </summary>
            private static AudioClip GetKillAudio(AudioClip[] array, int index)
            {
                // StartOfRound.Instance.currentLevel is read on every call, so the choice follows
                // whatever level is current when the kill animation runs.
                if (ElrodorMaskAudio != null && StartOfRound.Instance.currentLevel.PlanetName == "52 Elrodor") return ElrodorMaskAudio;
                return array[index];
            }
        
        }
        
        /// <summary>
        /// Runs after ButlerEnemyAI.Start. On "52 Elrodor", the butler's knifePrefab is replaced
        /// with one of the bundle's scrap items' spawn prefab; on other levels it keeps the
        /// original.
        /// </summary>
        [HarmonyPatch(typeof(ButlerEnemyAI))]
        internal class ButlerEnemy_Patch
        {
            [HarmonyPostfix]
            [HarmonyPatch("Start")]
            public static void Postfix(ButlerEnemyAI __instance)
            {
                if (StartOfRound.Instance.currentLevel.PlanetName == "52 Elrodor") __instance.knifePrefab = leszekBanana?.spawnPrefab;
            }
        }
        
        /// <summary>
        /// Runs after MaskedPlayerEnemy.Start. On "52 Elrodor", when all four skin assets loaded,
        /// it re-skins the enemy by time of day: below 900 it gets the day suit and a replacement
        /// mask mesh, otherwise the night suit with the mask hidden. The choice is made once per
        /// enemy, so an enemy that starts at 850 keeps its day skin after 900.
        /// </summary>
        [HarmonyPatch(typeof(MaskedPlayerEnemy))]
        internal class MaskedPlayerEnemy_Patch
        {
            [HarmonyPatch("Start")]
            [HarmonyPostfix]
            public static void Postfix(MaskedPlayerEnemy __instance)
            {
                if (StartOfRound.Instance.currentLevel.PlanetName == "52 Elrodor")
                {
                    if (ElrodorMaskSuit != null && ElrodorMaskMesh != null && ElrodorMaskMat != null && GzdaczeSuit != null)
                    {
                        Debug.Log("Passed first if");
                        if (TimeOfDay.Instance.currentDayTime < 900)
                        { 
                            Debug.Log("Mask is daytime");
                            // All three LOD renderers get the same single material, so the suit
                            // looks the same at every distance.
                            __instance.rendererLOD0.SetMaterials(new List<Material> { ElrodorMaskSuit });
                            __instance.rendererLOD1.SetMaterials(new List<Material> { ElrodorMaskSuit });
                            __instance.rendererLOD2.SetMaterials(new List<Material> { ElrodorMaskSuit });

                            // Only maskTypes[0] is changed. Both its "Mesh" child and its
                            // "ComedyMaskLOD1" child get the new mesh and material, so near and
                            // far views match. Find returns null for a missing child, and the
                            // GetComponent call on it then throws.
                            var mesh = __instance.maskTypes[0].transform.Find("Mesh").GetComponent<MeshFilter>();
                            var lodMesh = __instance.maskTypes[0].transform.Find("ComedyMaskLOD1").GetComponent<MeshFilter>();

                            mesh.mesh = ElrodorMaskMesh;
                            mesh.GetComponent<MeshRenderer>().SetMaterials(new List<Material> { ElrodorMaskMat });
                            lodMesh.mesh = ElrodorMaskMesh;
                            lodMesh.GetComponent<MeshRenderer>().SetMaterials(new List<Material> { ElrodorMaskMat });
                            // These paths are fixed strings into the model hierarchy. Both objects
                            // are hidden in the day branch and in the night branch.
                            var LevelSticker = __instance.transform.Find("ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/LevelSticker").gameObject;
                            var BetaBadge = __instance.transform.Find("ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/BetaBadge").gameObject;
                            LevelSticker.SetActive(false);
                            BetaBadge.SetActive(false);
                            
                            // This return only skips the audio swap when any day clip is missing;
                            // the visual changes above stay in place.
                            if (ElrodorMaskRandAudio1 == null || ElrodorMaskRandAudio2 == null || ElrodorMaskRandAudio3 == null || ElrodorMaskRandAudio4 == null || ElrodorMaskRandAudio5 == null) return;
                            var maskAudio = __instance.maskTypes[0].GetComponent<RandomPeriodicAudioPlayer>();
                            var audioClips = new[] { ElrodorMaskRandAudio1, ElrodorMaskRandAudio2, ElrodorMaskRandAudio3, ElrodorMaskRandAudio4, ElrodorMaskRandAudio5 };
                            // The mask's RandomPeriodicAudioPlayer gets the five day clips. Both
                            // branches use the same interval and chance values; only the clip set
                            // differs.
                            maskAudio.randomClips = audioClips;
                            maskAudio.audioMaxInterval = 12f;
                            maskAudio.audioChancePercent = 80f;
                        }
                        else
                        {
                            Debug.Log("Mask is nightTime");
                            __instance.rendererLOD0.SetMaterials(new List<Material> { GzdaczeSuit });
                            __instance.rendererLOD1.SetMaterials(new List<Material> { GzdaczeSuit });
                            __instance.rendererLOD2.SetMaterials(new List<Material> { GzdaczeSuit });
                            // At night the mask objects are deactivated instead of re-meshed, so
                            // the night skin shows no mask.
                            var mesh =__instance.maskTypes[0].transform.Find("Mesh");
                            var lodMesh = __instance.maskTypes[0].transform.Find("ComedyMaskLOD1");

                            mesh.gameObject.SetActive(false);
                            lodMesh.gameObject.SetActive(false);
                            var LevelSticker = __instance.transform.Find("ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/LevelSticker").gameObject;
                            var BetaBadge = __instance.transform.Find("ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/BetaBadge").gameObject;
                            LevelSticker.SetActive(false);
                            BetaBadge.SetActive(false);

                            // When any of the three night clips is missing, the original mask
                            // sounds stay, while the night suit and hidden mask remain.
                            if (GzdaczMaskRandAudio1 == null || GzdaczMaskRandAudio2 == null || GzdaczMaskRandAudio3 == null) return;
                            var maskAudio = __instance.maskTypes[0].GetComponent<RandomPeriodicAudioPlayer>();
                            var audioClips = new[] { GzdaczMaskRandAudio1, GzdaczMaskRandAudio2, GzdaczMaskRandAudio3 };
                            maskAudio.randomClips = audioClips;
                            maskAudio.audioMaxInterval = 12f;
                            maskAudio.audioChancePercent = 80f;
                        }
                    }
                }
            }
        }
        
        [HarmonyPatch(typeof(GrabbableObject))]
        internal class GrabbableObject_Patch
        {
            /// <summary>
            /// Returning false skips SetScrapValue entirely for DepositableItem instances, so this
            /// method never sets their value. Other objects run it as usual.
            /// </summary>
            [HarmonyPatch("SetScrapValue")]
            [HarmonyPrefix]
            public static bool Prefix(GrabbableObject __instance)
            {
                if (__instance is DepositableItem) return false;
                return true;
            }
        }
        
        [HarmonyPatch(typeof(TVScript))]
        internal class TVScript_Patch
        {
            /// <summary>
            /// Runs each time a TV is enabled and appends the ad video and its audio to the TV's
            /// clip arrays. The guard checks both arrays, so a TV that already has either clip is
            /// left alone. Adding one entry to each array keeps the video and audio at matching
            /// indices whenever the two arrays started with equal lengths. For example, lengths 5
            /// and 5 become 6 and 6, with the ad at index 5. The arrays have a fixed size, hence
            /// the list copy and write-back.
            /// </summary>
            [HarmonyPatch("OnEnable")]
            [HarmonyPostfix]
            public static void Postfix(TVScript __instance)
            {
                if (__instance.tvClips.Contains(rockusAdVid) || __instance.tvAudioClips.Contains(rockusAdAudio)) return;
                List<VideoClip> tvClips = __instance.tvClips.ToList();
                tvClips.Add(rockusAdVid);
                __instance.tvClips = tvClips.ToArray();
                List<AudioClip> tvAudioClips = __instance.tvAudioClips.ToList();
                tvAudioClips.Add(rockusAdAudio);
                __instance.tvAudioClips = tvAudioClips.ToArray();
            }
        }
    }
}
