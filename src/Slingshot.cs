/*
 * Runs the player's launcher. Nuts are pooled per type and one sits on the sling. Holding input
 * draws the sling with rising speed, and letting go launches the nut and moves the queued type
 * into place. Update cycles through Idle, Drawing, Firing and Recoiling, and Recoiling is where
 * the next nut is taken from its pool. Configure must run before Update does anything, and Reset
 * re-rolls the cosmetics, the nut queue and the sling pose for a new round; tutorial worlds take
 * the queued nut from the tutorial instead of the weighted generator.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Pool;

public class Slingshot : MonoBehaviour {
	[Header("Physics")]
	public Vector2 velocityRange;
	public float velocityGain;
	public float drawGain;
	public float depth;

	[Header("Nuts")]
	public int poolSize;
	public NutDefinition[] nutDefinitions;
	public Obstacles obstacles;

	[Header("Animation")]
	public GameObject animationBone;
	public GameObject nutBone;
	public Vector3 fireOffset;
	public float baseAngle;
	public float drawAngleScale;
	public float fireSpeed;
	public float fireTimeout;

	[Header("Components")]
	public Guide guide;
	public MeshFilter hat;
	public MeshFilter scarf;
	public MeshFilter goggles;

	private World _world;

	private ObjectPool<Nut>[] _nutPools;
	private Nut _activeNut;
	private QuasiRandomInt _nutGenerator;
	private int _nutCurrent;
	private int _nutNext;
	private SlingshotState _state;
	private float _time;
	private float _velocity;
	private bool _enabled;

	/// <summary>
	/// Menu worlds get no pools at all. Otherwise each type's pool is filled with poolSize nuts up
	/// front; each nut is parented under the sling, configured, and handed to Release so it starts
	/// inactive and ready for Get.
	/// </summary>
	public void Configure(World world) {
		_world = world;

		if (_world.type == WorldType.Menu) return;

		for (int i = 0; i < nutDefinitions.Length; i++) {
			ObjectPool<Nut> pool = NutPool(i);

			for (int j = 0; j < poolSize; j++) {
				GameObject nut_object = Instantiate(nutDefinitions[i].prefab);
				nut_object.transform.parent = transform;

				Nut nut = nut_object.GetComponent<Nut>();
				nut.Configure(_world);

				pool.Release(nut);
			}
		}
	}

	public void Reset() {
		_nutGenerator.Reset();

		// The hat and scarf probabilities only gate whether a mesh is shown; when one is above
		// zero, a mesh is always picked. Goggles ignore the theme and appear in about half of the
		// rounds.
		if (_world.CurrentTheme.critterHatProbability > 0.0f) {
			hat.sharedMesh = _world.CurrentTheme.CritterHatMesh();
		} else {
			hat.sharedMesh = null;
		}

		if (_world.CurrentTheme.critterScarfProbability > 0.0f) {
			scarf.sharedMesh = _world.CurrentTheme.CritterScarfMesh();
		} else {
			scarf.sharedMesh = null;
		}

		if (UnityEngine.Random.value > 0.5f) {
			goggles.sharedMesh = _world.CurrentTheme.CritterGoggleMesh();
		} else {
			goggles.sharedMesh = null;
		}

		if (_world.type == WorldType.Menu) return;

		// Tutorial rounds start both slots on nut index 0, so the scripted phases decide what
		// comes next.
		if (_world.type == WorldType.Tutorial) {
			_nutCurrent = 0;
			_nutNext = 0;
		} else {
			_nutCurrent = _nutGenerator.Generate();
			_nutNext = _nutGenerator.Generate();
		}

		// The nut held from the round before goes back to its pool, the guide is hidden and the
		// sling rests, and the sling reloads the new current nut on the first running frame, as it
		// does after Awake.
		if (_activeNut != null) {
			ReleaseNut(_activeNut);
			_activeNut = null;
		}
		_state = SlingshotState.Recoiling;
		_time = 0.0f;
		guide.gameObject.SetActive(false);
		animationBone.transform.localRotation = Quaternion.Euler(baseAngle, -90.0f, 0.0f);

		_world.gameUI.UpdateNuts(_nutCurrent, _nutNext, false);
	}

	public void SetEnabled(bool enabled) {
		_enabled = enabled;
	}

	/// <summary>
	/// Replaces only the queued nut; the loaded one keeps its type.
	/// </summary>
	public void SetNextNut(NutType nut_type) {
		_nutNext = (int)nut_type;

		_world.gameUI.UpdateNuts(_nutCurrent, _nutNext, false);
	}

	/// <summary>
	/// The nut's type is used as the pool index, so it must match the nut's position in
	/// nutDefinitions.
	/// </summary>
	public void ReleaseNut(Nut nut) {
		NutPool((int)nut.type).Release(nut);
	}

	private bool ChargeInput() {
		if (!_enabled) return false;

		// A mouse press over UI returns false straight away, so the space key is not checked in
		// that frame.
		if (Mouse.current != null) {
			if (Mouse.current.leftButton.isPressed) {
				return !EventSystem.current.IsPointerOverGameObject(Mouse.current.deviceId);
			}
		}

		if (Keyboard.current != null) {
			if (Keyboard.current.spaceKey.isPressed) {
				return true;
			}
		}

		if (Touchscreen.current != null) {
			if (Touchscreen.current.primaryTouch.isInProgress) {
				return !EventSystem.current.IsPointerOverGameObject(Touchscreen.current.deviceId);
			}
		}

		return false;
	}

	/// <summary>
	/// There is no UI test here, so letting go over UI still fires.
	/// </summary>
	private bool FireInput() {
		if (!_enabled) return false;

		if (Mouse.current != null) {
			if (Mouse.current.leftButton.wasReleasedThisFrame) {
				return true;
			}
		}

		if (Keyboard.current != null) {
			if (Keyboard.current.spaceKey.wasReleasedThisFrame) {
				return true;
			}
		}

		if (Touchscreen.current != null) {
			// Like the mouse and keyboard checks, this is a one-frame edge: the frame the finger
			// lifts.
			if (Touchscreen.current.primaryTouch.press.wasReleasedThisFrame) {
				return true;
			}
		}

		return false;
	}

	private void Update() {
		if (_world == null) return;

		if (_world.State != WorldState.Playing) return;
		if (_world.type == WorldType.Menu) return;

		if (_state == SlingshotState.Idle) {
			if (ChargeInput()) {
				_velocity = velocityRange.x;
				_state = SlingshotState.Drawing;

				guide.gameObject.SetActive(true);
			}
		} else if (_state == SlingshotState.Drawing) {
			if (ChargeInput()) {
				// Speed climbs linearly and caps at velocityRange.y. With a range of (10, 20) and
				// a gain of 5, holding for one second gives 15, and two seconds or more gives 20.
				_velocity += velocityGain * Time.deltaTime;
				if (_velocity > velocityRange.y) {
					_velocity = velocityRange.y;
				}

				_activeNut.transform.position = nutBone.transform.position + fireOffset;

				guide.SetPositions(
					_activeNut.transform.position.x,
					_activeNut.transform.position.y,
					_velocity,
					_velocity);

				animationBone.transform.localRotation = Quaternion.Euler(
					baseAngle + _velocity * drawAngleScale,
					-90.0f,
					0.0f);
			}

			// Both checks run in the same frame, so the release frame fires with the speed reached
			// so far. If the sling is disabled mid-draw, neither check passes and it stays in
			// Drawing.
			if (FireInput()) {
				guide.gameObject.SetActive(false);

				Vector3 position = _activeNut.transform.position;
				position.z = depth;

				_activeNut.SetDynamic(
					position,
					_velocity,
					_velocity);

				_state = SlingshotState.Firing;

				// The queue advances before the tutorial is consulted, so the tutorial's return
				// value becomes the new queued nut.
				_nutCurrent = _nutNext;

				if (_world.type == WorldType.Tutorial) {
					_nutNext = (int)_world.tutorial.NutFired(_activeNut, position, _velocity);
				} else {
					_nutNext = _nutGenerator.Generate();
				}

				_activeNut = null;

				_world.gameUI.UpdateNuts(_nutCurrent, _nutNext, true);

				_world.UpdateNuts(1);
			}
		} else if (_state == SlingshotState.Firing) {
			// The sling swings back by draining the draw speed at fireSpeed per second, then waits
			// fireTimeout seconds in Recoiling.
			_velocity -= fireSpeed * Time.deltaTime;
			if (_velocity < 0) {
				_velocity = 0;
				_state = SlingshotState.Recoiling;
				_time = fireTimeout;
			}

			animationBone.transform.localRotation = Quaternion.Euler(
				baseAngle + _velocity * drawAngleScale,
				-90.0f,
				0.0f);
		} else if (_state == SlingshotState.Recoiling) {
			_time -= Time.deltaTime;
			// Entering Recoiling with a zero timer, as Awake and Reset do, reloads on the first
			// frame with a positive delta time.
			if (_time < 0) {
				_state = SlingshotState.Idle;

				_activeNut = NutPool(_nutCurrent).Get();
				_activeNut.transform.position = nutBone.transform.position + fireOffset;
			}
		}
	}

	/// <summary>
	/// Pools are created lazily per index, and the index must be below the four slots Awake
	/// allocates. Collection checks are on, so releasing a nut twice throws. The pool keeps at most
	/// 100 idle nuts and destroys any extras on release.
	/// </summary>
	private ObjectPool<Nut> NutPool(int index) {
		if (_nutPools[index] == null) {
			_nutPools[index] = new ObjectPool<Nut>(
				() => {
					GameObject nut_object = Instantiate(nutDefinitions[index].prefab);
					nut_object.transform.parent = transform;

					Nut nut = nut_object.GetComponent<Nut>();
					nut.Configure(_world);

					return nut;
				},
				nut => OnGet(nut),
				nut => OnRelease(nut),
				nut => OnDestroy(nut),
				true,
				poolSize,
				100);
		}

		void OnGet(Nut nut) {
			nut.gameObject.SetActive(true);
			nut.Reset();
		}

		void OnRelease(Nut nut) {
			nut.gameObject.SetActive(false);
		}

		void OnDestroy(Nut nut) {
			UnityEngine.GameObject.Destroy(nut.gameObject);
		}

		return _nutPools[index];
	}

	private void Awake() {
		_nutPools = new ObjectPool<Nut>[4];
		_activeNut = null;
		_nutCurrent = 0;
		_nutNext = 0;
		_enabled = true;
		_state = SlingshotState.Recoiling;
		_time = 0.0f;
		_velocity = velocityRange.x;

		if (guide != null) {
			guide.gameObject.SetActive(false);
		}

		// Each definition's probability seeds the weight for its index in the generator.
		_nutGenerator = new QuasiRandomInt(4, 0.2f);
		for (int i = 0; i < nutDefinitions.Length; i++) {
			_nutGenerator.SetInitial(i, nutDefinitions[i].probability);
		}
	}
}

public enum SlingshotState {
	Idle,
	Drawing,
	Firing,
	Recoiling
}

[Serializable]
public class NutDefinition {
	public GameObject prefab;
	public float probability;
}
