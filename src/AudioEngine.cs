/*
 * Drives a race car's looping engine and state sounds. Init stores the car and whether it is the
 * local player, then builds one looping handle per engine gear config plus six state loops, all
 * started silent. Update is called each frame after the public adjustment fields are set. The
 * local player gets a gear simulation with volume fades, dips and pitch bias, while other cars get
 * one loop whose pitch follows speed. Clear frees every handle.
 */
using Calnelia.ScreenEffects;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

	[Serializable]
	public class AudioEngine {

		// Array indices
		public int kIdle;
		public int kBoost;
		public int kPaint;
		public int kPaintRecharge;
		public int kDrift;
		public int kOffroad;
		public int kFirstGear;
		public int kNumGears;

		// Effect configurations
		public EffectConfig[] engineLoopEffects;
		public EffectConfig boostLoopEffect;
		public EffectConfig paintLoopEffect;
		public EffectConfig paintRechargeLoopEffect;
		public EffectConfig idleLoopEffect;
		public EffectConfig driftLoopEffect;
		public EffectConfig offroadLoopEffect;

		// Loop handles
		public Effect.Handle[] loops;

		// The car
		public RaceCar owner;
		// Is this for the player's car?
		public bool localHuman;

		// Adjustments
		public bool mute, inGear, boosting, painting, paintRecharging, isDrifting;
		public float driftAmount;
		public float force, speed;
		public bool offroad, grounded;
		public int currentGear;
		public float lastGearFrac;

		public float[] pitchBias;
		public float[] targetVolumes;
		public float[] currentVolumes;
		public float gearChangeDip;
		public float collisionDip;
		public float inAirAmount;
		public float prevCarSpeed;

		// Internal
		float spin;

		/// <summary>
		/// Creates a looping handle that stays alive after playback and starts at volume 0, so
		/// later volume writes fade it in. Non-local cars parent it to the owner's transform and
		/// the local player passes null. A null config yields a default handle, so every slot still
		/// gets a handle.
		/// </summary>
		Effect.Handle LoadLoop(EffectConfig config) {
			if (config) {
				Effect.Handle h = Effect.Create(config, localHuman ? null : owner.transform, Vector3.zero, Quaternion.identity, owner);
				if (h) {
					h.destroyWhenFinished = false;
					h.looping = true;
					h.volume = 0;
					h.Play();
				}
				return h;
			}
			return new Effect.Handle();
		}

		public void Init(RaceCar _parent, bool _localHuman) {
			owner = _parent;
			localHuman = _localHuman;

			gearChangeDip = 0;
			collisionDip = 0;

			CreateLoops();
		}

		/// <summary>
		/// Non-local cars get only the first of the other-engine loops and null state configs, so
		/// their state slots hold default handles.
		/// </summary>
		private void PickLoopEffects() {
			if (localHuman) {
				engineLoopEffects = TrailsSettings.raceCarAudio.engineGearLoops;
				idleLoopEffect = TrailsSettings.raceCarAudio.engineIdleLoop;
				boostLoopEffect = TrailsSettings.raceCarAudio.boostLoop;
				paintLoopEffect = TrailsSettings.raceCarAudio.paintingLoop;
				paintRechargeLoopEffect = TrailsSettings.raceCarAudio.paintingRechargeLoop;
				driftLoopEffect = TrailsSettings.raceCarAudio.driftLoop;
				offroadLoopEffect = TrailsSettings.raceCarAudio.offroadLoop;
			} else {
				engineLoopEffects = new EffectConfig[] {TrailsSettings.raceCarAudio.otherEngineLoops[0]};
				idleLoopEffect = null;
				boostLoopEffect = null;
				paintLoopEffect = null;
				paintRechargeLoopEffect = null;
				driftLoopEffect = null;
				offroadLoopEffect = null;
			}

		}

		private void CreateLoops() {

			// Update our effect configs from TrailsSettings
			PickLoopEffects();

			int numEngineEffects = engineLoopEffects.Length;

			// Slots 0 to N-1 are gears, followed by boost, idle, paint, recharge, drift and
			// offroad. For example, 4 gear loops give kBoost=4, kIdle=5, kOffroad=9 and a loops
			// array of 10.
			kFirstGear = 0;
			kNumGears = numEngineEffects;
			kBoost = numEngineEffects;
			kIdle = numEngineEffects + 1;
			kPaint = numEngineEffects + 2;
			kPaintRecharge = numEngineEffects + 3;
			kDrift = numEngineEffects + 4;
			kOffroad = numEngineEffects + 5;

			loops = new Effect.Handle[numEngineEffects + 6];

			for (int l = 0; l < numEngineEffects; l++) {
				loops[l] = LoadLoop(engineLoopEffects[l]);
			}
			loops[kIdle] = LoadLoop(idleLoopEffect);
			loops[kBoost] = LoadLoop(boostLoopEffect);
			loops[kPaint] = LoadLoop(paintLoopEffect);
			loops[kPaintRecharge] = LoadLoop(paintRechargeLoopEffect);
			loops[kDrift] = LoadLoop(driftLoopEffect);
			loops[kOffroad] = LoadLoop(offroadLoopEffect);

			// These arrays match loops in length, so every slot index is valid in all three.
			currentVolumes = new float[loops.Length];
			targetVolumes = new float[loops.Length];
			pitchBias = new float[loops.Length];
		}

		public void Clear() {
			for (int i = 0; i < loops.Length; i++)
				Effect.Free(loops[i]);
		}

		/// <summary>
		/// SetVol jumps at once; FadeToVol only sets the target, which UpdateFullSimulation
		/// approaches at 10 per second.
		/// </summary>
		public void SetVol(int idx, float vol) {
			targetVolumes[idx] = currentVolumes[idx] = vol;
		}
		public void FadeToVol(int idx, float vol) {
			targetVolumes[idx] = vol;
		}

		/// <summary>
		/// The dip scales by collisionDipStrength and decays to zero over collisionDipLength
		/// seconds.
		/// </summary>
		public void NotifyImpactSoundPlayed() {
			collisionDip = 1;
		}

		public void Update() {
			// kNumGears stays 0 until CreateLoops runs, so calling this before Init returns early.
			if (kNumGears == 0) {
				// Does nothing if were never initialized
				return;
			}
			if (localHuman) {
				UpdateFullSimulation();
			} else {
				UpdateBasicSimulation();
			}
		}

		private void UpdateFullSimulation() {

			// Engine 
			if (!inGear) {// the engine should just spin without root until it hits resistance
                // Out of gear, spin moves toward force at 1 per second and crossfades idle (0.75
                // to 1) with gear 0 (0 to 1), bypassing fades.
                spin = Mathf.MoveTowards(spin, force, Time.deltaTime * 1);
				SetVol(kIdle, Mathf.Lerp(0.75f, 1, spin));
				SetVol(kBoost, 0);
				SetVol(0, Mathf.Lerp(0, 1, spin));
				for (int i = 1; i < kNumGears; i++)
					SetVol(i, 0);
				currentGear = 0;
				lastGearFrac = 0;
			} else {
				float gearFrac = 0;
				int at = currentGear;

				// Calculate current gear
				for (int i = 0; i < 10; i++) {
					float start = TrailsSettings.raceCarAudio.engineGearSpeeds[currentGear];
					float end = TrailsSettings.raceCarAudio.engineGearSpeeds[currentGear + 1];

					if (speed < start - TrailsSettings.raceCarAudio.engineGearDownHysterisis && currentGear > 0)
						currentGear -= 1;
					else if (speed > end && currentGear < kNumGears - 1) {
						currentGear += 1;
					} else {
						gearFrac = Mathf.Clamp01((speed - start) / (end - start));
						break;
					}
				}
			
				lastGearFrac = gearFrac;

				// A gear change triggers a full volume dip and an up or down one-shot.
				if (at != currentGear) {
					// OnGearChange
					gearChangeDip = 1;

					if (currentGear < at)
						Effect.PlayOneShot(TrailsSettings.raceCarAudio.engineGearDown, owner);
					else
						Effect.PlayOneShot(TrailsSettings.raceCarAudio.engineGearUp, owner);
				}

				// A kind of detune to the engine when we are in the air
				inAirAmount = Mathf.MoveTowards(inAirAmount, grounded ? 0 : 1, Time.deltaTime * 2);

				// When stopped with no force, only idle fades in and the gear pitch biases relax.
				if (force == 0 && speed < 1) {
					FadeToVol(kIdle, 1);
					FadeToVol(kBoost, 0);

					for (int i = 0; i < kNumGears; i++) {
						FadeToVol(i, 0);
						pitchBias[i] = Mathf.MoveTowards(pitchBias[i], 0, Time.deltaTime * 5);
					}
				} else {
					FadeToVol(kIdle, 0);
					FadeToVol(kBoost, boosting ? 1 : 0);

					for (int i = 0; i < kNumGears; i++) {
						if (i == currentGear) {
							FadeToVol(i, 1);

							// The current gear's pitch is the curve at gearFrac, plus a bias
							// rising toward the max while force is positive, plus inAirAmount.
							// inAirAmount reaches 1 after half a second airborne.
							pitchBias[i] = Mathf.MoveTowards(pitchBias[i], force > 0 ? TrailsSettings.raceCarAudio.engineMaxPitchBias : 0, Time.deltaTime * TrailsSettings.raceCarAudio.enginePitchBiasRate);

							loops[i].pitch = TrailsSettings.raceCarAudio.enginePitchCurve.Evaluate(gearFrac) + pitchBias[i] + inAirAmount;

						} else {
							FadeToVol(i, 0);

							pitchBias[i] = Mathf.MoveTowards(pitchBias[i], 0, Time.deltaTime * 5);

							// Inactive gears are pinned to the curve's ends: higher gears at
							// curve(0), lower gears at curve(1).
							loops[i].pitch = TrailsSettings.raceCarAudio.enginePitchCurve.Evaluate(i > currentGear ? 0 : 1) + pitchBias[i];
						}
					}
				}
			}


			float globalVol = 1;

			if (mute)
				globalVol = 0;

			// Dip the engine on collision and when the player changes gear manually
			globalVol *= 1 - collisionDip * TrailsSettings.raceCarAudio.collisionDipStrength;

			// Apply volumes to the engine loops
			for (int i = 0; i < loops.Length; i++) {

				// The volume uses currentVolumes before they step toward their target, so fades
				// show one frame later. Loops other than boost are reduced by boost volume and the
				// gear-change dip. For example, boost at 1 with boostingDipStrength 0.5 halves
				// them.
				float v = currentVolumes[i] * globalVol;

				if (i != kBoost)
					v *= (1 - currentVolumes[kBoost] * TrailsSettings.raceCarAudio.boostingDipStrength) * (1 - gearChangeDip);
				loops[i].volume = v;

				currentVolumes[i] = Mathf.MoveTowards(currentVolumes[i], targetVolumes[i], Time.deltaTime * 10);
			}

			// Run our dips
			gearChangeDip = Mathf.MoveTowards(gearChangeDip, 0, Time.deltaTime / TrailsSettings.raceCarAudio.engineGearDipLength);
			collisionDip = Mathf.MoveTowards(collisionDip, 0, Time.deltaTime / TrailsSettings.raceCarAudio.collisionDipLength);

			// Apply fades for various states the car has
			FadeToVol(kPaint, painting ? 1 : 0);
			FadeToVol(kPaintRecharge, paintRecharging ? 1 : 0);
			FadeToVol(kDrift, isDrifting ? 1 : 0);

			// Update drift pitch
			if (isDrifting) {
				// Drift pitch eases toward minimum plus amount times multiplier, and resets to 1
				// when not drifting.
				float wantPitch = TrailsSettings.raceCarAudio.driftPitchMinimum + driftAmount * TrailsSettings.raceCarAudio.driftPitchMultiplier;
				loops[kDrift].pitch = Mathf.Lerp(loops[kDrift].pitch, wantPitch, Time.deltaTime * TrailsSettings.raceCarAudio.driftPitchChangeSpeed);
			} else {
				loops[kDrift].pitch = 1.0f;
			}

			FadeToVol(kOffroad, offroad ? 1 : 0);

		}

		private void UpdateBasicSimulation() {

			// Silent when out of gear or at speed 1 or below. Otherwise the loop fades in at 10
			// per second, with pitch from the curve at speed over the top gear speed. For example,
			// 50 of 100 gives curve(0.5).
			if (!inGear || speed <= 1) {
				loops[0].volume = 0;
				return;
			}
			loops[0].volume = Mathf.MoveTowards(loops[0].volume, 1, Time.deltaTime * 10);

			loops[0].pitch = TrailsSettings.raceCarAudio.enginePitchCurve.Evaluate(speed / (TrailsSettings.raceCarAudio.engineGearSpeeds[TrailsSettings.raceCarAudio.engineGearSpeeds.Length - 1]));
		}
	}
