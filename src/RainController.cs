/*
 * Drives the rain weather effect: sheet particles over the park, a full-screen rain blend, and
 * lightning that can break attractions or zap guests. The enable and disable methods turn the
 * effect on and off. Each of them cancels any running blend coroutine before starting its own, so
 * fading in and fading out never run at the same time. While rain is on and the public lightning
 * flag is set, eventFixedUpdate runs a small state machine: wait a random 5–15 s, start a strike,
 * then either finish at once (distant) or count down the flash time and apply the hit. The flash
 * and bolt visuals run in a coroutine. The gameplay effect of the strike is applied from the
 * fixed-update tick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class RainController : SerializedMonoBehaviour, IFixedUpdateEvent, IEventedObject
{
	// Properties
	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

	// Methods
	protected override void Awake()
		{
			base.Awake();
			this.weatherRainShaderPropertyID = Shader.PropertyToID("_WeatherRain");
			// Captured once. Every flash and the disable call restore the ambient light to this
			// colour.
			this.originalAmbient = RenderSettings.ambientLight;
		}

		public void enableRainAndLightning()
		{
			this.rainAndLightningEnabled = true;
			if (Settings.Instance.graphicsRainEffect)
			{
				// Particles depend on the graphics setting. The screen blend below runs either
				// way.
				this.InstantiateRainParticles();
			}
			if (this.rainBlendCoroutine != null)
			{
				base.StopCoroutine(this.rainBlendCoroutine);
			}
			this.rainBlendCoroutine = base.StartCoroutine(this.animateStart());
		}

		public void disableRainAndLightning()
		{
			this.rainAndLightningEnabled = false;
			this.KillRainParticles();
			// Clears the public lightning flag. Enabling rain later does not set it again, so
			// lightning stays off until a caller sets it.
			this.lightning = false;
			this.lightningTimer = -1f;
			this.lightningState = RainController.LIGHTNING_STATE.DONE;
			RenderSettings.ambientLight = this.originalAmbient;
			if (this.rainBlendCoroutine != null)
			{
				base.StopCoroutine(this.rainBlendCoroutine);
			}
			this.rainBlendCoroutine = base.StartCoroutine(this.animateEnd());
		}

		protected override void onKill()
		{
			base.onKill();
			base.StopAllCoroutines();
		}

		public void eventFixedUpdate()
		{
			if (!this.rainAndLightningEnabled)
			{
				return;
			}
			if (!this.lightning)
			{
				// Resetting to DONE means that, once lightning is turned on, the next tick falls
				// through to the scheduling block and starts a fresh wait.
				this.lightningTimer = -1f;
				this.lightningState = RainController.LIGHTNING_STATE.DONE;
				return;
			}
			RainController.LIGHTNING_STATE lightningState = this.lightningState;
			if (lightningState != RainController.LIGHTNING_STATE.WAITING)
			{
				if (lightningState == RainController.LIGHTNING_STATE.ANIMATING)
				{
					this.lightningTimer -= Time.deltaTime;
					if (this.lightningTimer < 0f)
					{
					// An attraction or guest target overrides the random ground point, using where
					// it is now, after the flash time has passed.
					Vector3 position = this.lightningHitPoint;
					if (this.hitAttraction != null)
					{
						position = this.hitAttraction.transform.position;
					}
					else
					{
						if (this.hitGuest != null)
						{
							position = this.hitGuest.transform.position;
						}
					}
					this.triggerLightningCollision(position, this.hitAttraction, this.hitGuest);
						this.lightningState = RainController.LIGHTNING_STATE.DONE;
					}
				}
			}
			else
			{
				this.lightningTimer -= Time.deltaTime;
				if (this.lightningTimer < 0f)
				{
					bool distant;
					float lightningDuration;
					Attraction attraction;
					Guest guest;
					this.lightningHitPoint = this.triggerLightningAnimation(out distant, out lightningDuration, out attraction, out guest);
					// Distant strikes only flash and rumble, so any target that was picked is
					// dropped and nothing is hit.
					if (distant)
					{
						this.hitAttraction = null;
						this.hitGuest = null;
						this.lightningState = RainController.LIGHTNING_STATE.DONE;
					}
					else
					{
						this.hitAttraction = attraction;
						this.hitGuest = guest;
						this.lightningState = RainController.LIGHTNING_STATE.ANIMATING;
						// The hit is applied once the summed strike time has run out, around the
						// moment the coroutine spawns the bolt.
						this.lightningTimer = lightningDuration;
					}
				}
			}
			// Any path that ends in DONE, including the starting state, immediately schedules the
			// next strike 5–15 s ahead.
			if (this.lightningState == RainController.LIGHTNING_STATE.DONE)
			{
				this.lightningTimer = RandomGenerator.Instance().Range(5f, 15f);
				this.lightningState = RainController.LIGHTNING_STATE.WAITING;
			}
		}

		private Vector3 triggerLightningAnimation(out bool distant, out float lightningDuration, out Attraction hitAttraction, out Guest hitGuest)
		{
			// Each strike is one short flash. The total time of the flashes becomes the wait
			// before a near strike hits.
			float[] strikes = new float[RandomGenerator.Instance().Range(3, 6)];
			lightningDuration = 0f;
			for (int i = 0; i < strikes.Length; i++)
			{
				strikes[i] = RandomGenerator.Instance().Range(0.05f, 0.25f);
				lightningDuration += strikes[i];
			}
			distant = (RandomGenerator.Instance().value > 0.7f);
			hitAttraction = null;
			hitGuest = null;
			// A direct attraction hit has a very small chance per strike. A guest is only
			// considered when the attraction roll fails.
			if (RandomGenerator.Instance().value < 0.004f)
			{
				ReadOnlyCollection<Attraction> attractions = GameController.Instance.park.getAttractions();
				if (attractions.Count > 0)
				{
					// Starts at a random index and wraps around, so the first strikable attraction
					// after a random point is picked. Example: 5 attractions and start index 3
					// check 3, 4, 0, 1, 2. If none can be struck, no attraction is targeted.
					int startIndex = RandomGenerator.Instance().Range(0, attractions.Count);
					for (int j = 0; j < attractions.Count; j++)
					{
						int attractionIndex = (j + startIndex) % attractions.Count;
						if (attractions[attractionIndex].canBeStruckByLightning())
						{
							hitAttraction = attractions[attractionIndex];
							break;
						}
					}
				}
			}
			else
			{
				if (RandomGenerator.Instance().value < 0.083333336f)
				{
					IList<Guest> guests = GameController.Instance.park.getGuests();
					if (guests.Count > 0)
					{
						hitGuest = guests[RandomGenerator.Instance().Range(0, guests.Count - 1)];
					}
				}
			}
			// The random ground point covers the whole park area, with y = 0.
			Vector3 result = new Vector3(RandomGenerator.Instance().Range(0f, (float)GameController.Instance.park.xSize), 0f, RandomGenerator.Instance().Range(0f, (float)GameController.Instance.park.zSize));
			// The coroutine runs up to its first yield before this returns. The target fields it
			// reads later are assigned by eventFixedUpdate after this call returns.
			base.StartCoroutine(this.animateLightning(strikes, distant, result));
			return result;
		}

		private IEnumerator animateLightning(float[] strikes, bool distant, Vector3 hitPoint)
		{
			for (int i = 0; i < strikes.Length; i++)
			{
				// Each flash lasts a single frame, followed by the strike's pause at the normal
				// ambient light.
				RenderSettings.ambientLight = Color.white * UnityEngine.Random.Range(0.5f, 1f);
				yield return null;
				RenderSettings.ambientLight = this.originalAmbient;
				yield return new WaitForSeconds(strikes[i]);
			}
			if (distant)
			{
				// Distant thunder comes 1–3 s after the flashes and spawns no bolt.
				yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
				ScriptableSingleton<SoundAssetManager>.Instance.thunder.play2D(-1f);
			}
			else
			{
				// Reads the fields, not the chosen targets passed in. eventFixedUpdate has set
				// them by the time the flashes are over.
				if (this.hitAttraction != null)
				{
					hitPoint = this.hitAttraction.transform.position;
				}
				else
				{
					if (this.hitGuest != null)
					{
						hitPoint = this.hitGuest.transform.position;
					}
				}
				this.spawnLightning(hitPoint);
				RenderSettings.ambientLight = Color.white;
				yield return new WaitForSeconds(0.05f);
				float fadeSpeed = UnityEngine.Random.Range(0.25f, 1f);
				// The fade takes fadeSpeed seconds. Example: 0.5 adds deltaTime × 2 per frame, so
				// it reaches 1 after half a second.
				for (float currentFade = 0f; currentFade < 1f; currentFade += Time.deltaTime/fadeSpeed)
				{
					RenderSettings.ambientLight = Color.Lerp(Color.white, this.originalAmbient, Mathfx.Sinerp(0f, 1f, currentFade));
					yield return null;
				}
				RenderSettings.ambientLight = this.originalAmbient;
			}
			yield break;
		}
		
		private List<ParticleSystem> rainParticles = new List<ParticleSystem>();

		public void InstantiateRainParticles()
		{
			// Guards against a second grid of sheets when rain is enabled again before the first
			// grid is removed.
			if (this.rainParticles.Count > 0)
			{
				return;
			}
			// One sheet per 10 m cell, with one extra cell beyond each edge, placed 40 m up.
			// Example: an xSize of 25 gives ceil(2.5) = 3, so i runs from -1 to 3 and covers x
			// from -10 to 30.
			for (int i = -1; i < Mathf.CeilToInt((float)GameController.Instance.park.xSize / 10f) + 1; i++)
			{
				for (int j = -1; j < Mathf.CeilToInt((float)GameController.Instance.park.zSize / 10f) + 1; j++)
				{
					ParticleSystem particleSystem = UnityEngine.Object.Instantiate<ParticleSystem>(ScriptableSingleton<AssetManager>.Instance.rainSheetsGO);
					particleSystem.transform.position = new Vector3((float)(i * 10), 40f, (float)(j * 10));
					ParticleSystem.MainModule main = particleSystem.main;
					// The enum values are used directly as the particle start speed: 50 for rain,
					// 100 for storm.
					main.startSpeed = (float)((int)this.rainFallSpeed);
					this.rainParticles.Add(particleSystem);
				}
			}
		}
		
		[Serializable]
		public enum RAIN_SPEED
		{
			/// <summary>
			/// Values double as particle start speeds.
			/// </summary>
			RAIN = 50,
			STORM = 100
		}

		public void KillRainParticles()
		{
			foreach (ParticleSystem particleSystem in this.rainParticles)
			{
				// Emission stops now, but each sheet lives 10 s longer, so drops already in the
				// air can finish falling.
				particleSystem.Stop(true);
				UnityEngine.Object.Destroy(particleSystem.gameObject, 10f);
			}
			this.rainParticles.Clear();
		}

		private IEnumerator animateStart()
		{
			if (GameController.Instance.rainImageEffect != null)
			{
				GameController.Instance.rainImageEffect.enabled = true;
				float t = 0f;
				while (t < 1f)
				{
					// Fades in over about 3 s. The shader global follows the image-effect blend.
					t = Mathf.Clamp01(t + Time.deltaTime / 3f);
					GameController.Instance.rainImageEffect.Blend = t;
					Shader.SetGlobalFloat(this.weatherRainShaderPropertyID, t);
					yield return null;
				}
			}
			yield break;
		}

		private IEnumerator animateEnd()
		{
			if (GameController.Instance.rainImageEffect != null)
			{
				float t = 0f;
				while (t < 1f)
				{
					// Fades out over about 1 s. The image effect is only disabled once the blend
					// reaches 0.
					t = Mathf.Clamp01(t + Time.deltaTime);
					GameController.Instance.rainImageEffect.Blend = 1f - t;
					Shader.SetGlobalFloat(this.weatherRainShaderPropertyID, 1f - t);
					yield return null;
				}
				GameController.Instance.rainImageEffect.enabled = false;
			}
			yield break;
		}

		private MouseCollider.HitInfo collideLightningEndPoint(Vector3 endPoint)
		{
			MouseCollider.HitInfo result = default(MouseCollider.HitInfo);
			// Casts straight down from 1000 units above the point, so the first hit is the highest
			// surface there.
			Ray ray = new Ray(endPoint + Vector3.up * 1000f, Vector3.down);
			result = MouseCollisions.Instance.raycast(ray, float.MaxValue);
			RaycastHit raycastHit;
			// The second raycast uses the terrain mask and is capped at the first hit's distance. It
			// replaces the result only when it is strictly closer.
			if (Physics.Raycast(ray, out raycastHit, result.hitDistance, LayerMasks.TERRAIN) && raycastHit.distance < result.hitDistance)
			{
				result.hitDistance = raycastHit.distance;
				result.hitNormal = raycastHit.normal;
				result.hitPosition = raycastHit.point;
				result.hitObject = raycastHit.collider.gameObject;
				result.hitSomething = true;
			}
			return result;
		}

		public void spawnLightning(Vector3 endPoint)
		{
			MouseCollider.HitInfo hitInfo = this.collideLightningEndPoint(endPoint);
			if (hitInfo.hitSomething)
			{
				endPoint = hitInfo.hitPosition;
			}
			// The bolt starts 100 up, offset by up to 25 m on each horizontal axis, so it comes in
			// at an angle.
			Vector3 startPoint = new Vector3(endPoint.x + (float)UnityEngine.Random.Range(-25, 25), 100f, endPoint.z + (float)UnityEngine.Random.Range(-25, 25));
			LightningBolt lightningBolt = UnityEngine.Object.Instantiate<LightningBolt>(ScriptableSingleton<AssetManager>.Instance.lightningBoltGO);
			lightningBolt.setPoints(startPoint, endPoint);
			LandPatch terrain = GameController.Instance.park.getTerrain(endPoint);
			// The impact mark is skipped when the point is under the water surface of its land
			// patch.
			if (terrain == null || terrain.WaterHeight < endPoint.y)
			{
				LightningImpact lightningImpact = UnityEngine.Object.Instantiate<LightningImpact>(ScriptableSingleton<AssetManager>.Instance.lightningImpactGO);
				if (hitInfo.hitSomething)
				{
					lightningImpact.transform.up = hitInfo.hitNormal;
					// Parented to the hit object so the mark moves with it. It is raised 0.01
					// along its up axis to sit just above the surface.
					lightningImpact.transform.parent = hitInfo.hitObject.transform;
				}
				lightningImpact.transform.position = endPoint + lightningImpact.transform.up * 0.01f;
			}
			ScriptableSingleton<SoundAssetManager>.Instance.thunder.play2D(-1f);
			ScriptableSingleton<SoundAssetManager>.Instance.lightning.play2D(-1f);
			Component lightningStrike = UnityEngine.Object.Instantiate<ParticleSystem>(ScriptableSingleton<AssetManager>.Instance.lightningStrikeGO);
			lightningStrike.transform.position = endPoint;
			// The strike particles are removed after 30 s.
			UnityEngine.Object.Destroy(lightningStrike.gameObject, 30f);
			ShockwaveController.Instance.addShockwave(endPoint, 0.5f, false);
		}

		public void triggerLightningCollision(Vector3 endPoint, Attraction hitAttraction, Guest hitGuest)
		{
			MouseCollider.HitInfo hitInfo = this.collideLightningEndPoint(endPoint);
			// With no attraction chosen in advance, whatever attraction owns the object under the
			// point can still be hit.
			if (hitInfo.hitObject != null && hitAttraction == null)
			{
				hitAttraction = hitInfo.hitObject.GetComponentInParent<Attraction>();
			}
			// Breaking is skipped for attractions that cannot be struck by lightning, including
			// ones found by the ray.
			if (hitAttraction != null && hitAttraction.canBeStruckByLightning())
			{
				hitAttraction.setBroken(Attraction.BreakReason.STRUCK_BY_LIGHTNING);
			}
			if (hitGuest != null)
			{
				// A hit guest gets a Zapped component. The guest is affected whether or not an
				// attraction was hit.
				hitGuest.gameObject.AddComponent<Zapped>();
			}
		}

		// Fields

		[Serialized]
		private RainController.LIGHTNING_STATE lightningState = RainController.LIGHTNING_STATE.DONE;

		[Serialized]
		private float lightningTimer = -1f;

		[Serialized]
		private Vector3 lightningHitPoint;

		[SerializedReference]
		private Attraction hitAttraction;

		[SerializedReference]
		private Guest hitGuest;

		private float startEmissionRate; // unused

		private int weatherRainShaderPropertyID;

		/// <summary>
		/// Handle of the running fade in or fade out, kept so the opposite fade can stop it.
		/// </summary>
		private Coroutine rainBlendCoroutine;

		private bool rainAndLightningEnabled;

		private Color originalAmbient;

		public RainController.RAIN_SPEED rainFallSpeed;

		/// <summary>
		/// Must be set by a caller. Rain alone never creates strikes.
		/// </summary>
		public bool lightning;

		[Serializable]
		private enum LIGHTNING_STATE
		{
			WAITING,
			ANIMATING,
			DONE
		}
}
