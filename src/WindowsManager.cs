/*
 * Drives a timed lights-on event from the game clock, subscribing TrySetLights to hour changes.
 * Once the day time reaches 720 it plays a one-off pre-warning sound; at 900 it starts three
 * coroutines, flickers the level lights, and flickers every window renderer until it settles on
 * the lit material. The enemy coroutine then spawns a Masked enemy at each spawn transform. Awake
 * must run before the first hour change, because it caches the clock, the renderers and the
 * material lists that TrySetLights and the flicker need.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyvaTix
{
    public class WindowsManager : NetworkBehaviour
    {
        [Header("Refrences")] 
        public Transform windowContainer;
        public GameObject WarningUI;
        public Material lightTexture;
        public Material disabledTexture;
        public AudioClip lightSequenceClip;
        public AudioClip lightEnableClip;
        public AudioClip warningSound;
        public AudioClip preWarningSound;
        public AudioSource mainSource;
        
        /// <summary>
        /// Set in Awake, so the most recently awakened instance is the one referenced.
        /// </summary>
        public static WindowsManager Instance;
        
        public List<Transform> maskSpawns = new List<Transform>();
        
        private EnemyType maskEnemy;
        
        /// <summary>
        /// Both flags latch to true and are never reset, so each stage fires at most once per
        /// object.
        /// </summary>
        private bool hasBeenEnabled = false;
        private bool shownWarning = false;
        
        private TimeOfDay TOD;
        private MeshRenderer[] windowRenderers;
        private List<Material> lightList;
        private List<Material> disabledList;
        
        //Objets
        private Animator elrodorUIAnimator;
        private GameObject elrodorUIobj;
        
        public void TrySetLights()
        {
            // If TOD is null, the lifted comparison is false and neither stage runs.
            if (!shownWarning && TOD?.currentDayTime >= 720)
            {
                mainSource?.PlayOneShot(preWarningSound);
                shownWarning = true;
            }
            
            // If windowContainer was unassigned, windowRenderers stays null and the sounds and
            // enemy spawns are skipped as well.
            if (!hasBeenEnabled && TOD?.currentDayTime >= 900 && windowRenderers != null)
            {
                StartCoroutine(handleSounds());
                StartCoroutine(handleEnemies());
        
                RoundManager.Instance.FlickerLights(false, false);
                foreach (MeshRenderer renderer in windowRenderers)
                {
                    // Each renderer gets its own coroutine, so all windows flicker in step.
                    StartCoroutine(flickerSequence(renderer));
                }
        
                hasBeenEnabled = true;
            }
        }
        
        public IEnumerator flickerSequence(MeshRenderer renderer)
        {
            // lightList and disabledList exist only when both materials were set in Awake, so this
            // guard keeps them non-null. The sequence lasts 0.1+0.3+0.2+0.1+0.4+0.1 = 1.2 s and
            // ends on the lit material.
            if (lightTexture != null && disabledTexture != null && mainSource != null)
            {
                //Main Light Sequence
                renderer.SetSharedMaterials(lightList);
                yield return new WaitForSeconds(0.1f);

                renderer.SetSharedMaterials(disabledList);
                yield return new WaitForSeconds(0.3f);

                renderer.SetSharedMaterials(lightList);
                yield return new WaitForSeconds(0.2f);

                renderer.SetSharedMaterials(disabledList);
                yield return new WaitForSeconds(0.1f);

                renderer.SetSharedMaterials(lightList);
                yield return new WaitForSeconds(0.4f);

                renderer.SetSharedMaterials(disabledList);
                yield return new WaitForSeconds(0.1f);

                renderer.SetSharedMaterials(lightList);
            }
        }
        
        public IEnumerator handleSounds()
        {
            if (mainSource == null) yield break;
            
            mainSource.PlayOneShot(lightSequenceClip);
            // The enable clip plays at 1.3 s, just after the 1.2 s flicker finishes.
            yield return new WaitForSeconds(1.3f);
            
            mainSource.PlayOneShot(lightEnableClip);
        }
        
        public IEnumerator handleEnemies()
        {
            // Timeline from the trigger: warning sound at 2 s, UI alert at 3 s, enemy spawns at 17
            // s.
            yield return new WaitForSeconds(2);
            
            mainSource?.PlayOneShot(warningSound);
            
            yield return new WaitForSeconds(1);
            
            elrodorUIAnimator?.SetTrigger("Alert");
            yield return new WaitForSeconds(14);
            
            foreach (Transform spawnTransform in maskSpawns)
            {
                // Only the spawn's Y rotation is used as the facing.
                RoundManager.Instance.SpawnEnemyGameObject(spawnTransform.position, spawnTransform.eulerAngles.y, -1, maskEnemy);
            }
        }

        void OnEnable()
        {
            TimeOfDay.Instance.onHourChanged.AddListener(TrySetLights);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            // Unsubscribing stops the clock event from calling into a destroyed object.
            TimeOfDay.Instance.onHourChanged.RemoveListener(TrySetLights);
            // The UI is parented to the HUD, not to this object, so it must be destroyed
            // explicitly.
            if (elrodorUIobj != null) Destroy(elrodorUIobj);
        }

        void Awake()
        {
            Instance = this;
            // First throws if no loaded EnemyType is named "Masked".
            maskEnemy = Resources.FindObjectsOfTypeAll<EnemyType>().First(e => e.enemyName == "Masked");
            TOD = TimeOfDay.Instance;
            
            // GetComponentsInChildren also picks up a renderer on the container itself.
            if (windowContainer != null) windowRenderers = windowContainer.GetComponentsInChildren<MeshRenderer>();
            if (lightTexture != null && disabledTexture != null)
            {
                lightList     = new List<Material>(){lightTexture};
                disabledList  = new List<Material>(){disabledTexture};
            }

            if (WarningUI != null)
            {
                elrodorUIobj = Instantiate(WarningUI, HUDManager.Instance.HUDContainer.transform);
                elrodorUIAnimator = elrodorUIobj.GetComponent<Animator>();
            }
        }
    }
}
