/*
 * Scripts the tutorial as a chain of phases, from a practice shot through critters and each
 * special nut to a powerup and the end buttons. Other systems report events such as a landing, a
 * hit, an escape or an expiry. Each handler acts only in the phases it cares about: it spawns
 * critters, switches the slingshot on or off, or calls SetState to advance. FixedUpdate counts
 * down automatic hints and animates the pointer arrow.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour {
	[Header("Components")]
	public TextMeshProUGUI text;
	public Image image;
	public MeshFilter arrow;
	public Mesh arrowStatic;
	public Mesh arrowBound;
	public GameObject buttons;
	public GameObject skipFrame;
	public GameObject skipButton;

	[Header("Content")]
	public string[] stateTexts;
	public Sprite[] stateImages;
	public Sprite[] stateImagesMobile;
	public HintInfo[] stateHintInfo;
	public ArrowState[] stateArrows;
	public float timeout;

	[Header("Fading")]
	public Image fadeImage;

	private TutorialState _state;
	private ArrowType _arrow;
	private float _lastSpeed;

	private Critters _critters;
	private Critter _critter;
	private Transform _target;

	private Settings _settings;
	private World _world;
	private int _fired;
	private bool _firedAcorn;
	private bool _hitPistachio;
	private float _hintTime;
	private bool _hasHint;

	/// <summary>
	/// SetState runs before _world is set, which works because it touches only this component's UI.
	/// </summary>
	public void Configure(World world) {
		SetState(TutorialState.Slingshot);

		_critters = world.critters;
		_critter = null;
		_target = null;

		_world = world;
		_world.gameUI.ToggleGameUI(false);

		_fired = 0;
		_firedAcorn = false;
		_hitPistachio = false;
	}

	/// <summary>
	/// Marks the tutorial as seen and saves before the scene fade starts, as ButtonMenu also does.
	/// </summary>
	public void ButtonPlay() {
		_settings.TutorialSeen = true;
		_settings.Save();

		StartCoroutine(_world.ChangeScene("Game", fadeImage));
	}

	public void ButtonMenu() {
		_settings.TutorialSeen = true;
		_settings.Save();

		StartCoroutine(_world.ChangeScene("Menu", fadeImage));
	}

	public void ButtonSkip() {
		skipFrame.SetActive(true);
		_world.Pause();
	}

	public void ButtonDecline() {
		skipFrame.SetActive(false);
		_world.Resume();
	}

	/// <summary>
	/// Each escape respawns the same critter type at the left edge, a bit slower while the speed is
	/// above a floor. Walking goes 1.25, 1.05, 0.85, 0.65, 0.45 and then stays; running goes 1.75,
	/// 1.5, 1.25, 1.0 and then stays.
	/// </summary>
	public void EscapeCritter() {
		_critter = null;
		_target = null;

		if (_state == TutorialState.Walking) {
			if (_lastSpeed > 0.55f) _lastSpeed -= 0.2f;

			Vector3 pos = Vector3.zero;
			pos.x = -_world.size;

			_critter = _critters.SpawnCritter(3, pos, _lastSpeed, CritterState.Walking);
			_target = _critter.transform;

			ShowHint();
		} else if (_state == TutorialState.Running) {
			if (_lastSpeed > 1.0f) _lastSpeed -= 0.25f;

			Vector3 pos = Vector3.zero;
			pos.x = -_world.size;

			_critter = _critters.SpawnCritter(4, pos, _lastSpeed, CritterState.Walking);
			_target = _critter.transform;

			ShowHint();
		}
	}

	public void HitPowerup() {
		if (_state == TutorialState.Powerup) {
			SetState(TutorialState.Done);

			_world.gameUI.ToggleGameUI(false);

			buttons.SetActive(true);
			skipButton.SetActive(false);
		}
	}

	/// <summary>
	/// Hits advance Critter to Walking to Running to Acorn, and each step brings in a part of the
	/// game UI.
	/// </summary>
	public void HitCritter() {
		_critter = null;
		_target = null;

		if (_state == TutorialState.Critter) {
			SetState(TutorialState.Walking);

			Vector3 pos = Vector3.zero;
			pos.x = -_world.size;

			_critter = _critters.SpawnCritter(3, pos, _lastSpeed, CritterState.Walking);
			_target = _critter.transform;

			_world.gameUI.ToggleGameUIComponent(true, GameUIComponent.Lives, 0.5f);
		} else if (_state == TutorialState.Walking) {
			SetState(TutorialState.Running);

			// speed up running critters a little for trickier slingshot
			_lastSpeed = 1.75f;

			Vector3 pos = Vector3.zero;
			pos.x = -_world.size;

			_critter = _critters.SpawnCritter(4, pos, _lastSpeed, CritterState.Walking);
			_target = _critter.transform;
		} else if (_state == TutorialState.Running) {
			SetState(TutorialState.Acorn);

			_world.slingshot.SetNextNut(NutType.Coconut);

			_world.gameUI.ToggleGameUIComponent(true, GameUIComponent.Nuts, 0.5f);
		}
	}

	public void TimeoutCritter() {
		// Acts only after NutExpiring has set _hitPistachio.
		if (!_hitPistachio) return;

		if (_state == TutorialState.Pistachio) {
			_world.slingshot.SetEnabled(true);

			SetState(TutorialState.Powerup);

			Vector3 pos = Vector3.zero;
			pos.x = 5.0f;
			pos.y = _world.powerups.spawnY.y + 2;

			_world.powerups.SpawnPowerup(0, pos);
		}
	}

	public void HitGround(Vector3 position, int bounces) {
		// Only the first impact counts; landings after a bounce are ignored.
		if (bounces != 0) return;

		if (_state == TutorialState.Slingshot) {
			// The practice shot must land at an x of 5 or more to move on.
			if (position.x < 5.0f) {
				ShowHint();
			} else {
				SetState(TutorialState.Critter);

				// speed up initial critter for faster flow
				_lastSpeed = 1.25f;

				Vector3 pos = Vector3.zero;
				pos.x = 5.0f;
				pos.y = _critters.fallHeight.x;

				_critters.SpawnCritter(2, pos, 0.0f, CritterState.Falling);

				_world.gameUI.ToggleGameUIComponent(true, GameUIComponent.Scoreboard, 0.5f);
			}
		}
	}

	/// <summary>
	/// _fired is raised by every branch of NutFired except Acorn and Coconut, which return early.
	/// Nothing below runs until the count reaches zero after an acorn has been fired.
	/// </summary>
	public void NutExpiring() {
		_fired--;

		if (_fired > 0) return;
		if (!_firedAcorn) return;

		if (_state == TutorialState.Acorn) {
			// acorn didn't hit, so just enable the slingshot for another attempt
			_world.slingshot.SetEnabled(true);

			SetState(TutorialState.Coconut);
		} else if (_state == TutorialState.Pistachio) {
			// acorn always missed in the pistachio phase, so now the player just
			// has to dodge the critter - but the player can hit the critter
			// this time as a pity alternative to needing the pistachio
			_hitPistachio = true;
		}
	}

	public void PowerupExpiring() {
		if (_state == TutorialState.Powerup) {
			ShowHint();

			Vector3 pos = Vector3.zero;
			pos.x = 5.0f;
			pos.y = _world.powerups.spawnY.y + 2;

			_world.powerups.SpawnPowerup(0, pos);
		}
	}

	public void ObstacleExpiring() {
		// The Coconut and Walnut phases end when the obstacle expires. Any critter still alive is
		// removed, and the slingshot is re-enabled for the next phase.
		if (_state == TutorialState.Coconut) {
			if (_critter != null) {
				_critter.Kill(Vector3.zero, 0, false, false, false);
				_critter = null;
				_target = null;
			}

			_world.slingshot.SetEnabled(true);

			SetState(TutorialState.Walnut);
		} else if (_state == TutorialState.Walnut) {
			if (_critter != null) {
				_critter.Kill(Vector3.zero, 0, false, false, false);
				_critter = null;
				_target = null;
			}

			_world.slingshot.SetEnabled(true);

			SetState(TutorialState.Pistachio);
		}
	}

	/// <summary>
	/// Returns the type that Slingshot queues next. Each scripted phase shot disables the slingshot
	/// until a later event re-enables it.
	/// </summary>
	public NutType NutFired(Nut nut, Vector3 position, float velocity) {
		if (_state == TutorialState.Acorn) {
			// only allow one acorn to be fired to avoid edge-case of two acorns
			// hitting the critter falling at the same time
			_world.slingshot.SetEnabled(false);

			_firedAcorn = true;

			_hasHint = true;

			return NutType.Walnut;
		} else if (_state == TutorialState.Coconut) {
			_world.slingshot.SetEnabled(false);

			_hasHint = true;

			Vector3 pos = Vector3.zero;
			// The critter starts 8 units left of the predicted landing point.
			pos.x = SolveNut(nut, position, velocity) - 8.0f;

			_critter = _critters.SpawnCritter(1, pos, 1.0f, CritterState.Walking);
			_target = _critter.transform;

			SetArrow(ArrowType.Bound, pos);

			return NutType.Pistachio;
		} else if (_state == TutorialState.Walnut) {
			_world.slingshot.SetEnabled(false);

			_hasHint = true;

			Vector3 pos = Vector3.zero;
			pos.x = SolveNut(nut, position, velocity) - 8.0f;

			_critter = _critters.SpawnCritter(0, pos, 2.0f, CritterState.Walking);
			_target = _critter.transform;

			SetArrow(ArrowType.Bound, pos);
		} else if (_state == TutorialState.Pistachio) {
			_world.slingshot.SetEnabled(false);

			_hasHint = true;

			Vector3 pos = Vector3.zero;
			pos.x = SolveNut(nut, position, velocity) + 2.25f;

			// Critters 2, 3 and 4 are placed further and further right. Starting from the landing
			// x plus 2.25, adding 0.5, 0.75 and 1.0 puts them at plus 2.75, 3.5 and 4.5. Only the
			// last one is tracked and pointed at.
			for (int i = 2; i < 5; i++) {
				pos.x += i * 0.25f;
				_critter = _critters.SpawnCritter(i, pos, 0.0f, CritterState.Walking);
				_target = _critter.transform;
			}

			SetArrow(ArrowType.Bound, pos);
		}

		_fired++;

		return NutType.Acorn;
	}

	/// <summary>
	/// Solves y + v t + (g/2) t² = baseline for t, using one speed for both axes as Slingshot does,
	/// and returns x + v t. With gravity -10, v 10 and y at the baseline, t = (-10 - 10) / -10 = 2,
	/// so the nut lands 20 units right. A negative discriminant gives NaN.
	/// </summary>
	private float SolveNut(Nut nut, Vector3 position, float velocity) {
		float a = nut.gravity * 0.5f;
		float b = velocity;
		float c = position.y - nut.baseline;

		float t = (-b - Mathf.Sqrt(b * b - 4 * a * c)) / (2 * a);

		return position.x + velocity * t;
	}

	/// <summary>
	/// The enum value indexes every content array, so each array needs one entry per TutorialState
	/// in the same order. Auto hints start a countdown of timeout seconds; the others wait for an
	/// event to call ShowHint.
	/// </summary>
	private void SetState(TutorialState state) {
		int index = (int)state;

		_state = state;
		_hasHint = false;

		if (stateHintInfo[index].auto) {
			_hintTime = timeout;
		} else {
			_hintTime = 0;
		}

		text.text = stateTexts[index];

		Sprite sprite = null;
		if (Platform.IsMobilePlatform()) {
			sprite = stateImagesMobile[index];
		} else {
			sprite = stateImages[index];
		}

		image.gameObject.SetActive(sprite != null);
		image.sprite = sprite;

		SetArrow(
			stateArrows[index].type,
			stateArrows[index].position);
	}

	/// <summary>
	/// Setting _hasHint also stops the countdown in FixedUpdate.
	/// </summary>
	private void ShowHint() {
		_hasHint = true;

		text.text = stateHintInfo[(int)_state].hint;
	}

	private void SetArrow(ArrowType type, Vector3 position) {
		_arrow = type;

		if (_arrow == ArrowType.None) {
			arrow.gameObject.SetActive(false);
		} else {
			arrow.gameObject.SetActive(true);

			arrow.transform.position = position;
			arrow.transform.rotation = Quaternion.identity;
		}

		// None keeps the last mesh, since the arrow is hidden anyway.
		if (_arrow == ArrowType.Static) {
			arrow.sharedMesh = arrowStatic;
		} else if (_arrow == ArrowType.Bound) {
			arrow.sharedMesh = arrowBound;
		}
	}

	private void FixedUpdate() {
		if (_world.State != WorldState.Playing) return;

		// if the player isn't able to figure it out, provide a hint
		if (!_hasHint && _hintTime > 0) {
			// In FixedUpdate, Time.deltaTime is the fixed step. The hint shows once, on the step
			// where the timer drops below zero.
			_hintTime -= Time.deltaTime;

			if (_hintTime < 0) {
				ShowHint();
			}
		}

		if (_arrow == ArrowType.Bound) {
			// If the target is gone or inactive, the arrow stays where it was.
			if (_target == null) return;
			if (!_target.gameObject.activeSelf) return;

			Vector3 pos = _target.position;
			// Hovers 5.5 units above the target and bobs 0.25 up and down.
			pos.y += 5.5f + Mathf.Sin(Time.time * 5.0f) * 0.25f;
			arrow.transform.position = pos;
		} else if (_arrow == ArrowType.Static) {
			arrow.transform.rotation = Quaternion.Euler(0.0f, 0.0f, Mathf.Sin(Time.time * 5.0f) * 5.0f);
		}
	}

	private void Awake() {
		_settings = Settings.Instance;
	}
}

/// <summary>
/// Order matters, because SetState uses these values as indexes into the content arrays.
/// </summary>
public enum TutorialState {
	Slingshot,
	Critter,
	Walking,
	Running,
	Acorn,
	Coconut,
	Walnut,
	Pistachio,
	Powerup,
	Done
}

public enum ArrowType {
	None,
	Static,
	Bound
}

[System.Serializable]
public struct HintInfo {
	public bool auto;
	public string hint;
}

[System.Serializable]
public struct ArrowState {
	public ArrowType type;
	public Vector3 position;
}
