/*
 * Plays spark particles while another collider overlaps this trigger and reports a scrape amount
 * derived from the car's speed. The particles stop on trigger exit and on load and unload events.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(ParticleSystem))]
public class RaceCarCollisionSparkTrigger : MonoBehaviour, ILoadingEvents {

	public RaceCarCosmetics parentCosmetics;
	public float scrapeAmount {
		get;
		private set;
	}

	public ParticleSystem[] particles;

	void Awake() {
	}

	public void OnLoaded() {
		stopParticles();
	}

	public void OnUnload() {
		stopParticles();
	}

	void stopParticles() {
		if(particles != null) {
			for(int i = 0; i < particles.Length; i++) {
				particles[i].Stop(false);
			}
		}
	}

	void OnTriggerEnter(Collider other) {
		for(int i = 0; i < particles.Length; i++) {
			ParticleSystem particle = particles[i];
			particle.Play(false);
		}
	}

	void OnTriggerStay(Collider other) {
		// Speed divided by npThrust, clamped to 0..1: at speed 15 with npThrust 30 this gives 0.5,
		// and at 45 it gives 1.
		scrapeAmount = Mathf.Clamp01(parentCosmetics.raceCar.rigidbodyRef.velocity.magnitude / TrailsSettings.raceCarMovement.npThrust);
	}

	void OnTriggerExit(Collider other) {
		for(int i = 0; i < particles.Length; i++) {
			ParticleSystem particle = particles[i];
			particle.Stop(false);
		}
		scrapeAmount = 0;
	}
}
