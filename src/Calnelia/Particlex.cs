/*
 * Extension methods that toggle emission and read or write a ParticleSystem's constant emission
 * rate through its emission module.
 */
namespace Calnelia {

	using UnityEngine;

	public static class Particlex {
		public static void EnableEmission(this ParticleSystem particleSystem, bool enabled) {
 			var em = particleSystem.emission;
 			em.enabled = enabled;
 		}
 		
 		//simple get emission stuff
 		public static float GetEmissionRate(this ParticleSystem particleSystem)  {
 			return particleSystem.emission.rateOverTime.constantMax;
 		}

 		//Set emission rate..
	 	public static void SetEmissionRate(this ParticleSystem particleSystem, float emissionRate) {
	        // The module and the rateOverTime curve are structs, so the edited curve must be
	        // assigned back before the change reaches the system.
	        var emission = particleSystem.emission;
	        var rate = emission.rateOverTime;
	        rate.constantMax = emissionRate;
	        emission.rateOverTime = rate;
	 	}
	}
}
