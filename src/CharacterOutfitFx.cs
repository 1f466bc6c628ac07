/*
 * Builds a 2D and a 3D particle effect prefab under an attach point and stops all their systems.
 * On enable it waits five frames, then plays the 3D set if the object is on layer 0 and the 2D set
 * otherwise, stopping the other. Disabling stops both sets. In the chef shop and friends stats
 * states nothing is built, the arrays stay null and every start or stop does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterOutfitFX : MonoBehaviour
{
    public Transform m_AttachPoint;

    public GameObject m_FXPrefab2D;

    public GameObject m_FXPrefab3D;

    private GameObject m_FX2D;

    private GameObject m_FX3D;

    private ParticleSystem[] m_ParticleSystems2D;

    private ParticleSystem[] m_ParticleSystems3D;

    private void Awake()
    {
        if (Game.Get.gameState == Game.eStates.chefshop || Game.Get.gameState == Game.eStates.friends_stats_screen)
        {
            // Inactive in menu
            return;
        }
        // All three references are needed; if any is missing no effects are built.
        if (this.m_AttachPoint != null && this.m_FXPrefab2D != null && this.m_FXPrefab3D != null)
        {
            this.m_FX2D = Prefabber.Build(this.m_FXPrefab2D, this.m_AttachPoint, true, false);
            this.m_FX3D = Prefabber.Build(this.m_FXPrefab3D, this.m_AttachPoint, true, false);
            this.m_ParticleSystems2D = this.m_FX2D.GetComponentsInChildren<ParticleSystem>(true);
            this.m_ParticleSystems3D = this.m_FX3D.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem particleSystem in this.m_ParticleSystems2D)
            {
                // World simulation space leaves emitted particles where they were spawned when the
                // character moves.
                particleSystem.simulationSpace = ParticleSystemSimulationSpace.World;
                particleSystem.Stop();
            }
            foreach (ParticleSystem particleSystem in this.m_ParticleSystems3D)
            {
                particleSystem.simulationSpace = ParticleSystemSimulationSpace.World;
                particleSystem.Stop();
            }
        }
    }

    private void OnEnable()
    {
        base.StartCoroutine(this.crStartFX());
    }

    private void OnDisable()
    {
        this.DisableFX();
    }

    public void DisableFX()
    {
        this.StopParticleSystems(this.m_ParticleSystems2D);
        this.StopParticleSystems(this.m_ParticleSystems3D);
    }

    private IEnumerator crStartFX()
    {
        if (this.m_ParticleSystems2D != null && this.m_ParticleSystems3D != null && Game.Get.gameState != Game.eStates.chefshop && Game.Get.gameState != Game.eStates.friends_stats_screen)
        {
            int waitFrames = 0;
            // The post-increment yields for counts 0 to 4, which is five frames.
            while (waitFrames++ < 5)
            {
                yield return null;
            }
            // The layer is read after the wait, so a layer assigned during those frames decides
            // which set plays.
            if (base.gameObject.layer == 0)
            {
                this.StartParticleSystems(this.m_ParticleSystems3D);
                this.StopParticleSystems(this.m_ParticleSystems2D);
            }
            else
            {
                this.StartParticleSystems(this.m_ParticleSystems2D);
                this.StopParticleSystems(this.m_ParticleSystems3D);
            }
        }
        yield break;
    }

    /// <summary>
    /// Accepts a null array and skips null entries; Stop(true) also stops child systems.
    /// </summary>
    private void StopParticleSystems(ParticleSystem[] particleSystems)
    {
        if (particleSystems != null)
        {
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                if (particleSystem != null)
                {
                    particleSystem.Stop(true);
                }
            }
        }
    }

    /// <summary>
    /// Same null handling as StopParticleSystems; Play(true) includes child systems.
    /// </summary>
    private void StartParticleSystems(ParticleSystem[] particleSystems)
    {
        if (particleSystems != null)
        {
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                if (particleSystem != null)
                {
                    particleSystem.Play(true);
                }
            }
        }
    }
}
