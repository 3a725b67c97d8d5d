/*
 * Rain state objects that move the rain particles, sound and lightning between intensities. Enter
 * resets the timer and snapshot fields, hides the wave system and starts Changing on a coroutine
 * owned by GameController; Changing adds frame time until it passes transitionSpeed, then calls
 * Changed, which applies the state's emission rate, velocity scale and clip and raises a
 * RainDropped event. Subclasses build on this: Rain turns the core system on, starts lightning and
 * plays the clip, and the light, medium and heavy kinds toggle the additional and wave systems.
 * RainStop fades the audio out and turns the core off. Exit stops the pending coroutine and, for
 * rain, stops lightning too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BusSimulator.Modules
{
    [System.Serializable]
    public class RainStop : RainState
    {
        /// <summary>
        /// Set only by Initialize. Changed uses it to flag the rain manager as stopped, so
        /// Initialize must run before a stop transition finishes.
        /// </summary>
        private DayNightController tod;
        private bool firstLoad = true;

        public override void Initialize(DayNightController tod)
        {
            this.tod = tod;
            this.firstLoad = true;
        }

        protected override void Changed(ParticleSystem[] rainParticle, AudioSource audioSource)
        {
            base.Changed(rainParticle, audioSource);

            if (rainParticle[(int)RainParticle.Core] != null)
            {
                rainParticle[(int)RainParticle.Core].gameObject.SetActive(false);
            }

            tod.rainManager.hasStopped = true;

            firstLoad = false;
        }

        /// <summary>
        /// Same timing as the base loop, but the volume is faded each frame before the stop is
        /// applied.
        /// </summary>
        protected override IEnumerator Changing(ParticleSystem[] rainParticle, AudioSource audioSource)
        {
            do
            {
                customTime += Time.deltaTime;
                UpdateSound(audioSource);

                yield return null;
            }
            while (customTime <= transitionSpeed);

            Changed(rainParticle, audioSource);
        }

        void UpdateSound(AudioSource audioSource)
        {
            if(audioSource != null && audioSource.volume > 0.0f)
            {
                // Fades from the volume stored by Reset down to 0 across the transition: with
                // audioVolume 1, transitionSpeed 200 and customTime 50, the volume is 0.75. Once
                // it reaches 0 the check skips further updates.
                audioSource.volume = Mathf.Lerp(audioVolume, 0.0f, customTime / transitionSpeed);
            }
        }

        public override void Reset(ParticleSystem particle, AudioSource audioSource)
        {
            base.Reset(particle, audioSource);
        }

        /// <summary>
        /// When Update moves from a rain state to Stop, that rain state's Exit has already stopped
        /// lightning, so only the fade coroutine is stopped here.
        /// </summary>
        public override void Exit(BUSSIDLightning lightningManager)
        {
            if(coroutine != null)
            {
                GameController.Instance.StopChildCoroutine(coroutine);
                coroutine = null;
            }
        }
    }

    public class Rain : RainState
    {
        public string[] lightningLevel;

        public bool isContinue { get; set; }

        public override void Enter(ParticleSystem[] rainParticle, AudioSource audioSource, DayNightController tod)
        {
            base.Enter(rainParticle, audioSource, tod);

            // Marked as not stopped as soon as rain is entered, before its transition completes;
            // RainStop sets it back only when its own transition ends.
            tod.rainManager.hasStopped = false;

            // An empty lightningLevel list means this intensity has no lightning. Otherwise one
            // level id is picked at random and passed on; the lightning manager ignores unknown or
            // disabled ids.
            if (lightningLevel.Length > 0)
            {
                int index = RandomFromDistribution.BUSSIDRandomIndex(0, lightningLevel.Length - 1);

                tod.lightningManager.Play(lightningLevel[index]);
            }
        }

        public override void Reset(ParticleSystem particle, AudioSource audioSource)
        {
            base.Reset(particle, audioSource);
        }

        protected override void Changed(ParticleSystem[] rainParticle, AudioSource audioSource)
        {
            base.Changed(rainParticle, audioSource);

            if (rainParticle[(int)RainParticle.Core] != null)
            {
                rainParticle[(int)RainParticle.Core].gameObject.SetActive(true);
            }           

            if (audioSource != null)
            {
                audioSource.clip = sound;
                audioSource.Play();
            }
        }

        public override void Exit(BUSSIDLightning lightningManager)
        {
            // Lightning stops first, so no strike group outlives the rain state that started it.
            lightningManager.Stop();

            if (coroutine != null)
            {
                GameController.Instance.StopChildCoroutine(coroutine);
                coroutine = null;
            }
        }
    }

    [System.Serializable]
    public class RainLight : Rain
    {
        protected override void Changed(ParticleSystem[] rainParticle, AudioSource audioSource)
        {
            base.Changed(rainParticle, audioSource);

            // Light and medium use only the core system; the additional system is switched off
            // once their transition completes.
            if (rainParticle[(int)RainParticle.Additional] != null)
            {
                rainParticle[(int)RainParticle.Additional].gameObject.SetActive(false);
            }
        }
    }

    [System.Serializable]
    public class RainMedium : Rain
    {
        protected override void Changed(ParticleSystem[] rainParticle, AudioSource audioSource)
        {
            base.Changed(rainParticle, audioSource);

            if (rainParticle[(int)RainParticle.Additional] != null)
            {
                rainParticle[(int)RainParticle.Additional].gameObject.SetActive(false);
            }
        }
    }

    [System.Serializable]
    public class RainHeavy : Rain
    {
        public float addEmissionRate;
        public bool withStorm;

        public override void Enter(ParticleSystem[] rainParticle, AudioSource audioSource, DayNightController tod)
        {
            base.Enter(rainParticle, audioSource, tod);

            // The extra emission rate is set at Enter, before the transition ends, while the
            // additional system itself is turned on in Changed.
            if (rainParticle != null && rainParticle[(int)RainParticle.Additional] != null)
            {
                var emission = rainParticle[(int)RainParticle.Additional].emission;
                emission.rateOverTime = addEmissionRate;
            }

            System.Random randomange = new System.Random();
            // A restored heavy rain keeps the saved withStorm value once; on every other entry a
            // coin flip decides whether there is a storm.
            if (isContinue)
                isContinue = false;
            else
                withStorm = randomange.NextDouble() > 0.5;

            if (withStorm)
            {
                Debug.Log("storm is active");
            }
        }

        protected override void Changed(ParticleSystem[] rainParticle, AudioSource audioSource)
        {
            base.Changed(rainParticle, audioSource);

            if (rainParticle[(int)RainParticle.Additional] != null)
            {
                rainParticle[(int)RainParticle.Additional].gameObject.SetActive(true);
            }

            // The wave system, hidden by the base Enter, is shown only during storms.
            if(withStorm && rainParticle[(int)RainParticle.Wave] != null)
            {
                rainParticle[(int)RainParticle.Wave].gameObject.SetActive(true);
            }
        }
    }

    public class RainState
    {
        /// <summary>
        /// Positions in the particle arrays passed in: 0 core, 1 additional, 2 wave. Arrays need at
        /// least three entries because Enter reads index 2; null entries are tolerated.
        /// </summary>
        protected enum RainParticle { Core, Additional, Wave }

        public float blendFactor;
        public float emissionRate;
        public float speedScale;
        public Color daySkyAmbient;
        public AudioClip sound;


        protected float startBlendFactor;
        protected float currentBlendFactor;
        protected float currentEmissionRate;
        protected Color currentLight;

        /// <summary>
        /// Scaled frame time accumulated since the last Reset, compared against transitionSpeed.
        /// </summary>
        protected float customTime;
        protected float updateTime;
        protected float audioVolume;

        protected Coroutine coroutine;

        /// <summary>
        /// Serves as the transition length, in the same units as customTime; with the default of
        /// 200, Changed fires once about 200 seconds of scaled time have passed.
        /// </summary>
        [Tooltip("Overall intensity of the system (0-1)")] public float transitionSpeed = 200.0f;

        public virtual void Initialize(DayNightController tod) { }

        public virtual void Enter(ParticleSystem[] rainParticle, AudioSource audioSource, DayNightController tod)
        {
            Reset(rainParticle[(int)RainParticle.Core], audioSource);

            if (rainParticle[(int)RainParticle.Wave] != null)
            {
                rainParticle[(int)RainParticle.Wave].gameObject.SetActive(false);
            }

            // Started through GameController because these state objects are plain classes without
            // coroutine support of their own; the handle is kept so Exit can stop it.
            coroutine = GameController.Instance.StartChildCoroutine(Changing(rainParticle, audioSource));
        }

        public virtual void Exit(BUSSIDLightning lightningManager) { }

        protected virtual IEnumerator Changing(ParticleSystem[] rainParticle, AudioSource audioSource)
        {
            do
            {
                customTime += Time.deltaTime;
                
                yield return null;
            }
            while (customTime <= transitionSpeed);

            // Changed runs on the first frame after customTime exceeds transitionSpeed.
            Changed(rainParticle, audioSource);
        }

        protected virtual void Changed(ParticleSystem[] rainParticle, AudioSource audioSource)
        {
            // The event carries this state object, so listeners can read its settings.
            EventManager.TriggerEvent(new GameplayEvent.RainDropped(this));

            if (rainParticle != null && rainParticle[(int)RainParticle.Core] != null)
            {
                var emission = rainParticle[(int)RainParticle.Core].emission;
                emission.rateOverTime = emissionRate;

                var psRenderer = rainParticle[(int)RainParticle.Core].GetComponent<ParticleSystemRenderer>();
                psRenderer.velocityScale = speedScale;
            }

            if (audioSource != null)
            {
                audioSource.clip = sound;
            }
        }

        public virtual void Reset(ParticleSystem particle, AudioSource audioSource)
        {
            audioVolume = 1;
            // audioSource must not be null here, because the volume is set without a check.
            audioSource.volume = audioVolume;

            // Reads the current skybox material's _Blend2 value as the start point for
            // UpdateSkyBox, so RenderSettings.skybox must be set.
            currentBlendFactor = RenderSettings.skybox.GetFloat("_Blend2");
            startBlendFactor = currentBlendFactor;

            if (particle != null)
            {
                var emission = particle.emission;
                currentEmissionRate = emission.rateOverTime.constant;
            }

            currentLight = RenderSettings.ambientLight;
            customTime = 0.0f;
        }
        
        protected void UpdateSkyBox()
        {
            if (currentBlendFactor != blendFactor)
            {
                // Linear blend from the snapshot: with a start of 0, a target of 1 and customTime
                // 50 of 200, the result is 0.25.
                currentBlendFactor = Mathf.Lerp(startBlendFactor, blendFactor, customTime / transitionSpeed);
            }
        }
    }
}
