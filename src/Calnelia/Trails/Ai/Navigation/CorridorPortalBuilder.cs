namespace Calnelia.Trails.Ai.Navigation {
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	internal class CorridorPortalBuilder {
		public RaceCar agent;
		public CorridorPortal results { get; private set; }
		public void init(NavigationPolicy defaultPolicy) {
			results.targetPolicy = defaultPolicy;
			results.corridor.Capacity = TrailsSettings.raceCarAI.maxCorridorLength;
			extractAgent();
		}
		public CorridorPortalBuilder(RaceCar agent) {
			results = new CorridorPortal();
			this.agent = agent;
		}
		private Vector3 localPosition;
		private Quaternion localRotation;
		private Vector3 localUp;
		private float agentHalfWidth;
		private float agentHalfWidthMultiplier = 1.25f;
		public void extractAgent() {
			localPosition = agent.rigidbodyRef.position;
			localRotation = agent.rigidbodyRef.rotation;
			localUp = localRotation * Vector3.up;
			agentHalfWidth = agent.barrierCollider.bounds.size.x * 0.5f;
		}
		public void update() {
			if ((localPosition - agent.transform.position).sqrMagnitude < 0.1f) return;
			extractAgent();
			updateCorridor();
			updateTargets();
		}
		private void updateCorridor() {
			progressCorridor();
			validateCorridor();
			planningCorridor();
			processCorridor();   // detect and fix double-twist patterns
			updateSteering();
		}
		private void planningCorridor() {
			if (results.corridor.Count == 0 || results.previousCorridor == null) {
				results.corridor.Clear();
				results.previousCorridor = null;
				results.apexFirst = results.apexSecond = -1;
				// Find a possible match
				TrackNavigationPortalChoice closestPortal = agent.ai.FindClosestPortalChoice();
				if (closestPortal.portal != null) {
					// Build the segment
					CorridorPortalSegment seg = new CorridorPortalSegment(closestPortal);
					seg.target = closestPortal.Middle;

					results.corridor.Add(seg);
				}
			}
			if (results.corridor.Count > 0) {
				int count = results.corridor.Count;
				if (count >= TrailsSettings.raceCarAI.maxCorridorLength) return;
				buildCorridor();
			}
		}
		/// <summary>
        /// Progress agent along the navigation path, eventually
        /// throwing a hard replan event for change of conditions,
        /// event irecoverable.
        /// </summary>
		private void progressCorridor() {
			if (results.corridor.Count > 0) {
				if (results.corridor.Count < results.apexFirst || results.corridor.Count < results.apexSecond) {
					results.apexFirst = -1;
					results.apexSecond = -1;
				}
				CorridorPortalSegment seg = results.corridor[0];
				if (seg.ForwardPlane.GetSide(localPosition)) {
					float tween = Vectorx.calculateSegmentTweenUnclamped(seg.Portal.LeftHard, seg.Portal.RightHard, localPosition);
					bool bwd = tween < -0.0001f;
					bool fwd = (tween > 1.0001f);
					if (bwd || fwd) {
						results.triggerCorridorReplan();
					} else {
						results.triggerCorridorProgress();
					}
				}
			}
		}
		private void validateCorridor() {
			// Get one past the current possible positions of apexes
			int startAt = 0;
			if (results.apexFirst > -1) {
				startAt = results.apexFirst + 1;
				if (results.apexSecond > -1) {
					startAt = results.apexSecond + 1;
				}
			}
			// Check if the navigation portal has geometry updates
			for (int i = startAt; i < results.corridor.Count; i++) {
				if (results.corridor[i].IsChoiceOutdated) {
					results.corridor.RemoveRange(i, results.corridor.Count - i);
					break;
				}
			}
		}
		private void buildCorridor() {
			int count = results.corridor.Count;
			// Get the last portal and choice from the corridor
			CorridorPortalSegment last = results.corridor[count - 1];
			TrackNavigationPortalChoice lastChoice = last.choice;
			// Check if choice psotion is still within range
			if (last.IsChoiceOutdated) {
				// To covert the Middle vector from wc to tween
				Vector3 middle = last.target;
				TrackNavigationPortal portal = lastChoice.portal;
				float choiceValue = Vectorx.calculateSegmentTween(portal.Left, portal.Right, middle);

				List<TrackNavigationPortal.Annotation> list = portal.annotations;
				float minT = Mathf.Min(1f, choiceValue), maxT = Mathf.Max(0f, choiceValue), choiceV = lastChoice.value;
				for (int i = 0; i < list.Count; i++) {
					TrackNavigationPortal.Annotation a = list[i];
					if ((a.tmin <= maxT && minT <= a.tmax)) {
						// Overwrite lastChoice in-place
						lastChoice = new TrackNavigationPortalChoice(portal, i, choiceV);
						break;
					}
				}
			}
			do {
				TrackNavigationPortalChoice betterPortal = TrackNavigationPortalChoice.FindBestPortalChoice(
					TrackContainer.instance.currentTrackAnalyser.routeFilters, results.targetPolicy,
					lastChoice.portal, lastChoice.index
				);

				CorridorPortalSegment seg = new CorridorPortalSegment(betterPortal);
				results.corridor.Add(seg);
				lastChoice = betterPortal;
			} while (results.corridor.Count < TrailsSettings.raceCarAI.maxCorridorLength);
		}
		private void processCorridor() {
			if (results.previousCorridor == null) return;
			CorridorPortalSegment prev = results.previousCorridor.Value;
			int recentLeftApex = -1, recentRightApex = -1;
			int lastApexCommited = -1;
			for (int i = 0; i < results.corridor.Count; ++i) {
				CorridorPortalSegment seg = results.corridor[i];
				// If recent left and right found, verify that the newest apex is still valid
				if (recentLeftApex > lastApexCommited || recentRightApex > lastApexCommited) {
					if (recentLeftApex > lastApexCommited) {
						CorridorPortalSegment leftTarget = results.corridor[recentLeftApex];
						bool stillHasApexLeft = leftTarget.checkIfApexLeft(prev.UpNormal, prev.left, seg.right);
						if (stillHasApexLeft) {
							results.corridor[recentLeftApex] = processCorridorSection(recentLeftApex, CorridorApex.Left, lastApexCommited, prev);
							prev = results.corridor[recentLeftApex];
							lastApexCommited = recentLeftApex;
							recentLeftApex = lastApexCommited;
							recentRightApex = lastApexCommited;
							i = lastApexCommited;
							continue;
						}
					} else {
						CorridorPortalSegment rightTarget = results.corridor[recentRightApex];
						bool stillHasApexRight = rightTarget.checkIfApexRight(prev.UpNormal, prev.right, seg.left);
						if (stillHasApexRight) {
							results.corridor[recentRightApex] = processCorridorSection(recentRightApex, CorridorApex.Right, lastApexCommited, prev);
							prev = results.corridor[recentRightApex];
							lastApexCommited = recentRightApex;
							recentLeftApex = lastApexCommited;
							recentRightApex = lastApexCommited;
							i = lastApexCommited;
							continue;
						}
					}
				}
				// Can we look ahead (Inc for Next value for current index in list)?
				int seenNextCorridorSegment = i + 1;
				if (seenNextCorridorSegment >= results.corridor.Count) continue;
				CorridorPortalSegment next = results.corridor[seenNextCorridorSegment];
				// Do the lookups and reduce
				bool triggerApexDiscoveryLeft = seg.checkIfApexLeft(prev.UpNormal, prev.left, next.left);
				if (triggerApexDiscoveryLeft) {
					// Potential candidate
					if (recentLeftApex > lastApexCommited) {
						CorridorPortalSegment curLeftV = results.corridor[recentLeftApex];
						bool pickNewLeft = !curLeftV.checkIfApexLeft(prev.UpNormal, prev.left, seg.left);
						if (pickNewLeft) {
							// Replace left
							recentLeftApex = i;
						}
					} else {
						// Replace left
						recentLeftApex = i;
					}
				}
				bool triggerApexDiscoveryRight = seg.checkIfApexRight(prev.UpNormal, prev.right, next.right);
				if (triggerApexDiscoveryRight) {
					// Potential candidate
					if (recentRightApex > lastApexCommited) {
						CorridorPortalSegment curRightV = results.corridor[recentRightApex];
						bool pickNewRight = !curRightV.checkIfApexRight(prev.UpNormal, prev.right, seg.right);
						if (pickNewRight) {
							// Replace right
							recentRightApex = i;
						}
					} else {
						// Replace right
						recentRightApex = i;
					}
				}
				// If both Apex are selected (left, right) then settle for the one I'M specifically being prompted about
				if (recentLeftApex > lastApexCommited && recentRightApex > lastApexCommited) {
					if (recentLeftApex == recentRightApex) {
						results.corridor[i] = processCorridorSection(i, CorridorApex.Both, lastApexCommited, prev);
						prev = results.corridor[i];
						lastApexCommited = i;
					} else if (recentLeftApex < recentRightApex) {
						results.corridor[recentLeftApex] = processCorridorSectionLeft(recentLeftApex, recentRightApex, lastApexCommited, prev);
						prev = results.corridor[recentLeftApex];
						lastApexCommited = recentLeftApex;
						recentLeftApex = lastApexCommited;
						recentRightApex = lastApexCommited;
						i = lastApexCommited;
						continue;
					} else {
						results.corridor[recentRightApex] = processCorridorSectionRight(recentLeftApex, recentRightApex, lastApexCommited, prev);
						prev = results.corridor[recentRightApex];
						lastApexCommited = recentRightApex;
						recentLeftApex = lastApexCommited;
						recentRightApex = lastApexCommited;
						i = lastApexCommited;
						continue;
					}
				}
			}
		}
		private CorridorPortalSegment processCorridorSection(int apexTarget, CorridorApex apexType, int apexSource, CorridorPortalSegment sourceSegment) {
			// Set the new apex (Apex -> Apex -> Target)
			CorridorPortalSegment newApex = results.corridor[apexTarget];
			newApex.apex = apexType;
			// Reset apex points between the new apex and the last apex discovered
			if (apexSource + 1 < apexTarget) {
				for (int r = apexSource + 1; r < apexTarget; ++r) {
					CorridorPortalSegment seg = results.corridor[r];
					seg.apex = CorridorApex.None;
					results.corridor[r] = seg;
				}
			}
			return newApex;
		}
		private CorridorPortalSegment processCorridorSectionLeft(int apexLeft, int apexRight, int apexSource, CorridorPortalSegment sourceSegment) {
			CorridorPortalSegment newApexLeft = results.corridor[apexLeft];
			CorridorPortalSegment newApexRight = results.corridor[apexRight];
			// Set the new apex
			newApexLeft.apex = CorridorApex.Left;
			// Reset apex points between the new apex and the last apex discovered
			for (int r = apexSource + 1; r < apexLeft; ++r) {
				CorridorPortalSegment seg = results.corridor[r];
				seg.apex = CorridorApex.None;
				results.corridor[r] = seg;
			}
			return newApexLeft;
		}
		private CorridorPortalSegment processCorridorSectionRight(int apexLeft, int apexRight, int apexSource, CorridorPortalSegment sourceSegment) {
			CorridorPortalSegment newApexRight = results.corridor[apexRight];
			CorridorPortalSegment newApexLeft = results.corridor[apexLeft];
			// Set the new apex
			newApexRight.apex = CorridorApex.Right;
			// Reset apex points between the new apex and the last apex discovered
			for (int r = apexSource + 1; r < apexRight; ++r) {
				CorridorPortalSegment seg = results.corridor[r];
				seg.apex = CorridorApex.None;
				results.corridor[r] = seg;
			}
			return newApexRight;
		}
		private Vector3 calculateTargetFromApex(CorridorApex targetApex, TrackNavigationPortal portal, Vector3 targetLeft, Vector3 targetRight) {
			Vector3 target = Vector3.Lerp(targetLeft, targetRight, 0.5f);
			float offroadOffset = agentHalfWidth * agentHalfWidthMultiplier;
			float minimumOffroadPolicy = offroadOffset * offroadOffset;
			Vector3 LeftHard = portal.LeftHard;
			Vector3 RightHard = portal.RightHard;
			switch (targetApex) {
				case CorridorApex.Left:
					target = Vector3.Lerp(targetLeft, targetRight, 0.25f);
					if (Vectorx.distanceSq(target, LeftHard) < minimumOffroadPolicy) {
						// Just tell it to turn away 
						target = LeftHard + (portal.normal.right * offroadOffset);
						if (Vectorx.distanceSq(target, RightHard) < minimumOffroadPolicy) {
							target = Vector3.Lerp(LeftHard, RightHard, 0.5f);
						}
					}
					break;
				case CorridorApex.Right:
					target = Vector3.Lerp(targetLeft, targetRight, 0.75f);
					if (Vectorx.distanceSq(target, RightHard) < minimumOffroadPolicy) {
						// Just tell it to turn away 
						target = RightHard + (-portal.normal.right * offroadOffset);
						if (Vectorx.distanceSq(target, LeftHard) < minimumOffroadPolicy) {
							target = Vector3.Lerp(LeftHard, RightHard, 0.5f);
						}
					}
					break;
				case CorridorApex.Both:
				case CorridorApex.None:
				default:
					target = Vector3.Lerp(targetLeft, targetRight, 0.5f);
					break;
			}
			return target;
		}
		private void updateTargets() {
			results.apexFirst = results.apexSecond = -1;
			if (results.corridor.Count == 0) return;
			Vector3 sourceUp, sourcePoint;
			// Setup kickoff for the first apex search
			if (results.previousCorridor != null) {
				CorridorPortalSegment prev = results.previousCorridor.Value;
				sourceUp = prev.UpNormal;
				sourcePoint = prev.target;
			} else {
				sourcePoint = localPosition;
				sourceUp = localUp;
			}
			// Run from forth
			results.apexFirst = findLastVisibleApex(sourceUp, sourcePoint, 0);
			if (results.apexFirst < 0) {
				// If nothing was found default to going straight for the middle of the first portal
				CorridorPortalSegment seg = results.corridor[0];
				seg.target = Vector3.Lerp(seg.left, seg.right, 0.5f);
				results.corridor[0] = seg;
				return;
			}
			// Found a valid place to start
			CorridorPortalSegment firstApex = results.corridor[results.apexFirst];
			firstApex.target = calculateTargetFromApex(firstApex.apex, firstApex.Portal, firstApex.left, firstApex.right);
			results.corridor[results.apexFirst] = firstApex;
			// Process Target Section from Source -> FirstApex -> Second
			processTargetsSection(sourcePoint, firstApex.target, 0, results.apexFirst);
			// Reduce the corridor and setup second apex lookup
			results.apexSecond = findLastVisibleApex(firstApex.UpNormal, firstApex.target, results.apexFirst + 1);
			// Nothing to do in this case, I'll just fall back to teh first apex
			if (results.apexSecond < 0) return;
			// If apex Second is found, build out the chain up to fixed targets
			CorridorPortalSegment secondApex = results.corridor[results.apexSecond];
			secondApex.target = calculateTargetFromApex(secondApex.apex, secondApex.Portal, secondApex.left, secondApex.right);
			results.corridor[results.apexSecond] = secondApex;
			// Process Target Section from Source(FirstApex) -> SecondApex
			processTargetsSection(firstApex.target, secondApex.target, results.apexFirst + 1, results.apexSecond);
		}
		private void processTargetsSection(Vector3 sourcePoint, Vector3 targetPoint, int apexBegin, int apexEnd) {
			for (int i = apexBegin; i < apexEnd; ++i) {
				CorridorPortalSegment seg = results.corridor[i];
				Vector3 closest = Vector3.zero;
				Vectorx.closestPointsOnTwoSegments(sourcePoint, targetPoint, seg.left, seg.right, out closest);
				seg.target = closest;
				results.corridor[i] = seg;
			}
		}
		/// <summary>
        /// Run this when reduce the corridor after finding first apex.
        /// Find the first apex after startingIndex from the main corridor list.
        /// </summary>
        /// <param name="startingUp">Up oriented to the starting point.</param>
        /// <param name="startingPoint">Origin of the search.</param>
        /// <param name="startingIndex">Index for sweeping the corridor list.</param>
        /// <returns>Index within the list, or -1.</returns>
		private int findLastVisibleApex(Vector3 startingUp, Vector3 startingPoint, int startingIndex) {
			// Base search based on first leftApex and first rightApex I can find
			int lastLeftApex = -1, lastRightApex = -1;
			for (int i = startingIndex; i < results.corridor.Count; ++i) {
				CorridorPortalSegment seg = results.corridor[i];
				if (lastLeftApex > -1 && lastRightApex > -1) {
					// Hanlde invalid apex, be aggressive here, as it's the end of the chain
					if (lastLeftApex < lastRightApex && lastLeftApex > -1) {
						CorridorPortalSegment seg_last_left = results.corridor[lastLeftApex];
						bool stillHasApexLeft = seg_last_left.checkIfApexLeft(startingUp, startingPoint, seg.right);
						if (stillHasApexLeft) {
							return lastLeftApex;
						}
					}
					// Before one is replaced lets check for crossed apexes
					if (lastRightApex > -1) {
						CorridorPortalSegment seg_last_right = results.corridor[lastRightApex];
						bool stillHasApexRight = seg_last_right.checkIfApexRight(startingUp, startingPoint, seg.left);
						if (stillHasApexRight) {
							return lastRightApex;
						}
					}
					if (lastLeftApex > lastRightApex && lastLeftApex > -1) {
						CorridorPortalSegment seg_last_left = results.corridor[lastLeftApex];
						bool stillHasApexLeft = seg_last_left.checkIfApexLeft(startingUp, startingPoint, seg.right);
						if (stillHasApexLeft) {
							return lastLeftApex;
						}
					}
				} else {
					// Before one is replaced lets check for crossed apexes
					if (lastLeftApex > -1) {
						CorridorPortalSegment seg_last_left = results.corridor[lastLeftApex];
						bool stillHasApexLeft = seg_last_left.checkIfApexLeft(startingUp, startingPoint, seg.right);
						if (stillHasApexLeft) {
							return lastLeftApex;
						}
					}
					if (lastRightApex > -1) {
						CorridorPortalSegment seg_last_right = results.corridor[lastRightApex];
						bool stillHasApexRight = seg_last_right.checkIfApexRight(startingUp, startingPoint, seg.left);
						if (stillHasApexRight) {
							return lastRightApex;
						}
					}
				}
				if (seg.apex == CorridorApex.Left || seg.apex == CorridorApex.Both) {
					if (lastLeftApex > -1) {
						CorridorPortalSegment seg_last_left = results.corridor[lastLeftApex];
						if (!seg_last_left.checkIfApexLeft(startingUp, startingPoint, seg.left)) {
							lastLeftApex = i;
						}
					} else {
						lastLeftApex = i;
					}
				}
				if (seg.apex == CorridorApex.Right || seg.apex == CorridorApex.Both) {
					if (lastRightApex > -1) {
						CorridorPortalSegment seg_last_right = results.corridor[lastRightApex];
						if (!seg_last_right.checkIfApexRight(startingUp, startingPoint, seg.right)) {
							lastRightApex = i;
						}
					} else {
						lastRightApex = i;
					}
				} else if (seg.apex == CorridorApex.Unknown) {
					if (lastLeftApex == -1 || lastRightApex == -1) {
						if (lastLeftApex == -1 && lastRightApex == -1) return -1;
						else if (lastLeftApex > -1) return lastLeftApex;
						else return lastRightApex;
					} else {
						if (lastLeftApex < lastRightApex) return lastLeftApex;
						else return lastRightApex;
					}
				}
			}
			return -1;
		}
		private void updateSteering() {
			results.steeringTarget = agent.cachedData.localToWorldPosition + agent.cachedData.localToWorldForward;
			if (results.Length > 0) {
				if (results.previousCorridor == null) {
					results.steeringTarget = results.corridor[0].target;
				} else {
					results.steeringTarget = results.calculateLookaheadTarget(TrailsSettings.raceCarAI.pathingLookahead, agent.cachedData.localToWorldPosition, agent.cachedData.localToWorldForward, agent.cachedData.relativeVelocity);
				}
			}
		}
	}
}
