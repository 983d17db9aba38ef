/*
 * Runs a hose-shaped food dispenser whose handle can be dragged by touch or pressed automatically,
 * and which spawns food once a press has been held long enough. ShapeMachineHose forwards touches
 * to two sub-components: HoseEnd, a handle pulled by a TargetJoint2D, and Hose, drawn as chains of
 * stretched segments. The shared spawn timer lives here, and HoseEnd reads and writes it directly.
 * When interactWithShapeMachine is false, the rolling tool drives the machine through
 * SpawnRiceStart and SpawnRiceUpdate, and Tick plays a down, loop and up motion. Setup must run
 * before Tick, because it caches the curves and durations that Tick evaluates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PlaygroundSplines;

public class ShapeMachineHose : ShapeToolGUI {
	[Header("References")]
	public Hose hose;
	public HoseEnd hoseEnd;
	public Leg[] legs;
	public Leg[] arms;
	public Transform bodyPivot;
	[NonSerialized]
	public AnimationCurveHub curves;
	public RollLayerBlueprint foodToSpawnBlueprint;

	[Header("Configuration")]
	public bool interactWithShapeMachine = true;
	
	/// <summary>
	/// Full value of the spawn countdown. The food pivot's grow-in factor is measured against it;
	/// ReactToSpawnFood re-randomises it.
	/// </summary>
	float _spawnRiceDuration = 0.5f;
	/// <summary>
	/// Animation clocks in this class use -1 for idle; any value of zero or more is the elapsed
	/// time of a running animation.
	/// </summary>
	float _legsAppearAnimationTime = -1f;
	float _legsDisappearAnimationTime = -1f;
	bool _legsDisappeared = true;
	float _armsPoopAnimationTime = -1f;
	/// <summary>
	/// The three rice phases run one after another: down, then loop, then up. At most one of them
	/// is at zero or more, and IsUsedByRollingTool reads them to decide whether the sequence is
	/// running.
	/// </summary>
	float _spawnRiceDownTime = -1f;
	float _spawnRiceLoopTime = -1f;
	float _spawnRiceUpTime = -1f;
	// --
	TouchableSubComponent[] _touchables;
	/// <summary>
	/// Set only by CanPress and cleared at the end of every Tick, so the spawn timer counts down
	/// only on frames where a press happened.
	/// </summary>
	bool _isPressing = false;
	float _spawnRiceTimer = 0f;
	float _legsAppearAnimationDuration;
	float _legsDisappearAnimationDuration;
	Vector3 _legsAppearOffset;
	float _legsAppearRot;
	/// <summary>
	/// World Y of the hose end at Setup. Tick shows the legs while the hose end is below this
	/// height.
	/// </summary>
	float _legsAppearY;
	float _armsPoopAnimationDuration;
	// --
	float _spawnRiceThroughAnimationDownDuration;
	float _spawnRiceThroughAnimationLoopDuration;
	float _spawnRiceThroughAnimationUpDuration;
	/// <summary>
	/// Set by SpawnRiceUpdate and cleared by Tick on every frame the rice sequence runs, so the
	/// caller must repeat it each frame to keep the loop going.
	/// </summary>
	bool _riceButtonHold = false;
	// --
	AnimationCurve _spawnRiceThroughAnimationUpCurve;
	AnimationCurve _spawnRiceThroughAnimationLoopCurve;
	AnimationCurve _spawnRiceThroughAnimationDownCurve;
	Vector3 _spawnRiceOriginalPosition;
	float _spawnRiceThroughAnimationDownEndHeight;
	Utils.OnSomethingDelegate _onSpawnRiceDelegate;


	public bool IsUsedByRollingTool() {
		return _spawnRiceDownTime >= 0f || _spawnRiceLoopTime >= 0f || _spawnRiceUpTime >= 0f;
	}


	/// <summary>
	/// Passes the two sub-components by reference so the base class can initialise them before
	/// Setup reads their fields.
	/// </summary>
	public override void Init() {
		base.Init();
		InitSubComponent(ref hoseEnd);
		InitSubComponent(ref hose);
	}


	public override void OnStationEnd() {
		base.OnStationEnd();
		// Ends any rice spawn that the shaper tool still has running when the station ends.
		var tool = RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.ShaperTool) as ShaperTool;
		if (tool != null) {
			tool.CancelRiceSpawn();
		}
	}


	public override void Setup() {
		base.Setup();

		// Touch events are forwarded in this order: the handle first, then the hose body.
		_touchables = new TouchableSubComponent[] { hoseEnd, hose };
		curves = RootBehaviour<Game>.Instance.animationCurveHub;

		_legsAppearAnimationDuration = curves.shapeMachine.ricePooperLegsAppearCurve.Duration();
		_legsDisappearAnimationDuration = curves.shapeMachine.ricePooperLegsDisappearCurve.Duration();
		_armsPoopAnimationDuration = curves.shapeMachine.ricePooperArmsSpawnFoodCurve.Duration();
		
		legs[0].Setup();
		legs[1].Setup();
		arms[0].Setup();
		arms[1].Setup();
		// Must be read after the legs are set up and before any drag moves the hose end, because
		// it is the resting height that Tick compares against.
		_legsAppearY = hoseEnd.trans.position.y;

		// These curves and the original position are only needed when the rolling tool drives the
		// machine, so they stay unset otherwise.
		if (!interactWithShapeMachine) {
			hoseEnd.rigidbody.simulated = false;

			_spawnRiceThroughAnimationDownCurve  = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ricePooperGoDownCurve;
			_spawnRiceThroughAnimationDownDuration = _spawnRiceThroughAnimationDownCurve.Duration();
			_spawnRiceThroughAnimationDownEndHeight = _spawnRiceThroughAnimationDownCurve.EndValue();

			_spawnRiceThroughAnimationLoopCurve = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ricePooperDownLoopCurve;
			_spawnRiceThroughAnimationLoopDuration = _spawnRiceThroughAnimationLoopCurve.Duration();

			_spawnRiceThroughAnimationUpCurve  = RootBehaviour<Game>.Instance.animationCurveHub.rollTool.ricePooperGoUpCurve;
			_spawnRiceThroughAnimationUpDuration = _spawnRiceThroughAnimationUpCurve.Duration();

			// Base for every z offset in the rice sequence. It is captured only in this branch.
			_spawnRiceOriginalPosition = transform.position;
		}
	}


	/// <summary>
	/// Starts the down phase only when the sequence is idle or rising. When it is rising, the down
	/// curve is searched for the current height, so the motion reverses without a jump. If the
	/// search fails, the call is ignored and the rise goes on. Calls made during the down or loop
	/// phase change nothing.
	/// </summary>
	public void SpawnRiceStart(Utils.OnSomethingDelegate onRiceSpawnDelegate) {
		if (_spawnRiceDownTime < 0f && _spawnRiceLoopTime < 0f && _spawnRiceUpTime < 0f) {
			_spawnRiceDownTime = 0f;
			_spawnRiceLoopTime = -1f;
			_spawnRiceUpTime = -1f;
			_onSpawnRiceDelegate = onRiceSpawnDelegate;
		} else if (_spawnRiceUpTime >= 0f) {
			float curveValue = _spawnRiceThroughAnimationUpCurve.Evaluate(_spawnRiceUpTime);
			if (_spawnRiceThroughAnimationDownCurve.FindFirstTimeOfValue(curveValue, out float outTime, 0.01f, 200)) {
				_spawnRiceDownTime = outTime;
				_spawnRiceLoopTime = -1f;
				_spawnRiceUpTime = -1f;
				_onSpawnRiceDelegate = onRiceSpawnDelegate;
			}
		}
	}


	/// <summary>
	/// Only marks the button as held for the current frame; the loop phase in Tick consumes the
	/// flag.
	/// </summary>
	public void SpawnRiceUpdate(Utils.OnSomethingDelegate onRiceSpawnDelegate) {
		_riceButtonHold = true;
	}


	public override void Tick() {
		base.Tick();

		// The z offset is rebuilt from the original position each frame, so phases never build on
		// one another.
		if (_spawnRiceDownTime >= 0f || _spawnRiceLoopTime >= 0f || _spawnRiceUpTime >= 0f) {
			Vector3 position = _spawnRiceOriginalPosition;
			float originalOffset = position.z;

			if (_spawnRiceDownTime >= 0f) {
				float prevDownTime = _spawnRiceDownTime;
				_spawnRiceDownTime += Game.deltaTime;

				// Down and up curve values are offsets from the original z.
				position.z = originalOffset + _spawnRiceThroughAnimationDownCurve.Evaluate(_spawnRiceDownTime);
				PressButton();

				if (_spawnRiceDownTime >= _spawnRiceThroughAnimationDownDuration) {
					_spawnRiceDownTime = -1f;
					// The down time has just been set to -1, and the Max with zero clamps the
					// remainder, so the loop phase starts at time 0.
					_spawnRiceLoopTime = Mathf.Max(_spawnRiceDownTime % (_spawnRiceThroughAnimationDownDuration), 0f);
				}
			}
			if (_spawnRiceLoopTime >= 0f) {
				float prevLoopTime = _spawnRiceLoopTime;
				_spawnRiceLoopTime += Game.deltaTime;

				// The loop curve is applied on top of the height where the down curve ended, so
				// the handover from down to loop stays continuous.
				position.z = originalOffset + _spawnRiceThroughAnimationDownEndHeight + _spawnRiceThroughAnimationLoopCurve.Evaluate(_spawnRiceLoopTime);

				float dropDuration = _spawnRiceThroughAnimationLoopDuration * 0.25f;

				// Fires the callback once per loop, on the frame that crosses a quarter of the
				// loop. Example: a 0.8 s loop fires when loop time passes 0.2.
				if (prevLoopTime < dropDuration && _spawnRiceLoopTime >= dropDuration) {
					if (_onSpawnRiceDelegate != null) {
						_onSpawnRiceDelegate();
					}
				}

				PressButton();
				// With the button held, the loop wraps: 0.83 % 0.8 leaves 0.03. Without it, the
				// loop time is set to -1 and Max clamps the remainder, so the up phase starts at
				// 0.
				if (_spawnRiceLoopTime >= _spawnRiceThroughAnimationLoopDuration) {
					if (_riceButtonHold) {
						_spawnRiceLoopTime = _spawnRiceLoopTime % (_spawnRiceThroughAnimationLoopDuration);
					} else {
						_spawnRiceLoopTime = -1;
						_spawnRiceUpTime = Mathf.Max(_spawnRiceLoopTime % (_spawnRiceThroughAnimationLoopDuration), 0f);
					}
				}
			}
			_riceButtonHold = false;
			if (_spawnRiceUpTime >= 0f) {
				float prevDownTime = _spawnRiceDownTime;
				_spawnRiceUpTime += Game.deltaTime;

				position.z = originalOffset + _spawnRiceThroughAnimationUpCurve.Evaluate(_spawnRiceUpTime);

				if (_spawnRiceUpTime >= _spawnRiceThroughAnimationUpDuration) {
					_spawnRiceDownTime = -1f;
					_spawnRiceLoopTime = -1f;
					_spawnRiceUpTime = -1f;
				}
			}
			transform.position = position;
		}

		// The timer drops below zero only after presses on enough frames in a row; between presses
		// it eases back toward _spawnRiceDuration at one unit per second.
		if (_isPressing) {
			_spawnRiceTimer -= Time.deltaTime;
		} else {
			_spawnRiceTimer = Mathf.MoveTowards(_spawnRiceTimer, _spawnRiceDuration, Time.deltaTime);
		}
		_isPressing = false;

		// True while the hose end hangs below its resting height; this starts the leg appear
		// animation once per descent.
		bool force = hoseEnd.transform.position.y < _legsAppearY;
		
		if(force) {
			if(_legsDisappeared) {
				_legsAppearAnimationTime = 0f;
				_legsDisappeared = false;
			}
		} else {
			// Starts the disappear animation only if the legs are out and it is not already
			// running; it also cancels any appear animation still playing.
			if(!_legsDisappeared && _legsDisappearAnimationTime < 0f) {
				_legsDisappearAnimationTime = 0;
				_legsAppearAnimationTime = -1f;
			}
		}

		if(_legsAppearAnimationTime >= 0f) {
			_legsAppearAnimationTime += Game.deltaTime;
			// The appear curve packs the leg offset into x and y and the rotation into z.
			Vector3 pos2d = curves.shapeMachine.ricePooperLegsAppearCurve.Evaluate(_legsAppearAnimationTime);
			_legsAppearRot = pos2d.z;
			_legsAppearOffset = new Vector3(pos2d.x, pos2d.y, 0f);
			legs[0].Update(_legsAppearOffset, _legsAppearRot);
			legs[1].Update(_legsAppearOffset, _legsAppearRot);
			if(_legsAppearAnimationTime > _legsAppearAnimationDuration) {
				_legsAppearAnimationTime = -1f;
			}
		}

		if(_legsDisappearAnimationTime >= 0f) {
			_legsDisappearAnimationTime += Game.deltaTime;
			var pos2d = curves.shapeMachine.ricePooperLegsDisappearCurve.Evaluate(_legsDisappearAnimationTime);
			// The disappear curve's components multiply the last appear pose. For example, with z
			// at 0.5, the legs sit at half of their appear rotation.
			float rot = _legsAppearRot * pos2d.z;
			var offset = Vector3.Scale(_legsAppearOffset, pos2d);
			legs[0].Update(offset, rot);
			legs[1].Update(offset, rot);
			if(_legsDisappearAnimationTime > _legsDisappearAnimationDuration) {
				_legsDisappearAnimationTime = -1f;
				_legsDisappeared = true;
			}
		}

		if(_armsPoopAnimationTime >= 0f) {
			_armsPoopAnimationTime += Game.deltaTime;
			float rot = curves.shapeMachine.ricePooperArmsSpawnFoodCurve.Evaluate(_armsPoopAnimationTime);
			arms[0].Update(rot);
			arms[1].Update(rot);
			if(_armsPoopAnimationTime > _armsPoopAnimationDuration) {
				_armsPoopAnimationTime = -1f;
			}
		}
	}


	/// <summary>
	/// A touch counts only if it lands within about 0.28 units of the handle, since the square root
	/// of 0.08 is about 0.283; the check runs at the handle's depth.
	/// </summary>
	public override bool IsInterestedInTouch(STTouch touch) {
		if(hoseEnd == null || hoseEnd.transform == null) {
			return false;
		}

		Vector3 handlePos = hoseEnd.transform.position;
		Vector3 touchPos = touch.ScreenPositionAtZ(handlePos.z);
		return Vector3.SqrMagnitude(touchPos - handlePos) < 0.08f;
	}


	public override void OnTouchStart(STTouch touch) {
		base.OnTouchStart(touch);

		for(int idx = 0; idx < _touchables.Length; ++idx) {
			_touchables[idx].OnTouchStart(touch);
		}
	}

	public override void OnTouchUpdate(STTouch touch) {
		base.OnTouchUpdate(touch);

		for(int idx = 0; idx < _touchables.Length; ++idx) {
			_touchables[idx].OnTouchUpdate(touch);
		}
	}

	public override void OnTouchEnd(STTouch touch) {
		base.OnTouchEnd(touch);

		for(int idx = 0; idx < _touchables.Length; ++idx) {
			_touchables[idx].OnTouchEnd(touch);
		}
	}


	/// <summary>
	/// Records a press for this frame and always reports success.
	/// </summary>
	public bool CanPress() {
		_isPressing = true;
		return true;
	}


	/// <summary>
	/// Forwards to the handle, which treats the call as a pressed button for this frame only.
	/// </summary>
	public bool PressButton() {
		hoseEnd.PressButton();
		return true;
	}


	/// <summary>
	/// Food may spawn only after the press countdown has gone below zero.
	/// </summary>
	public bool CanCreateFood() {
		return _spawnRiceTimer < 0f;
	}


	/// <summary>
	/// Restarts the countdown at a random value between 0.5 and 0.8. Because the duration is set to
	/// the same value, the food pivot's factor drops back to 0.
	/// </summary>
	public void ReactToSpawnFood() {
		_spawnRiceTimer = UnityEngine.Random.Range(0.5f, 0.8f);
		_spawnRiceDuration = _spawnRiceTimer;
		hoseEnd.SpawnFood();
	}


	/// <summary>
	/// The shaper tool spawns food only when the machine is interactive and no station transition
	/// is under way; the arm animation plays in either case but never restarts while it is running.
	/// </summary>
	public void SpawnFoodThroughHole() {
		if (interactWithShapeMachine && !RootBehaviour<Game>.Instance.stationManager.IsTransitioning()) {
			shaperTool.SpawnFoodThroughHose(foodToSpawnBlueprint.foodBlueprint);
		}
		if (_armsPoopAnimationTime < 0f) {
			_armsPoopAnimationTime = 0f;
		}
	}

	/////////////

	[Serializable]
	public class Leg {
		public Transform transform;
		public float sign;
		[NonSerialized]
		public Vector3 startPos;
		[NonSerialized]
		public Quaternion startRot;

		public void Setup() {
			startPos = transform.localPosition;
			startRot = transform.localRotation;
		}

		/// <summary>
		/// Offset and rotation are relative to the pose stored by Setup. Example: with sign -1, an
		/// x offset of 0.1 is applied as -0.1, and the rotation turns the other way.
		/// </summary>
		public void Update(Vector3 pos, float rot) {
			pos.x *= sign;
			transform.localPosition = startPos + pos;
			transform.localRotation = startRot * Quaternion.AngleAxis(rot * sign, Vector3.forward);
		}

		/// <summary>
		/// Rotation-only variant used by the arms; the position stays where it is.
		/// </summary>
		public void Update(float rot) {
			transform.localRotation = startRot * Quaternion.AngleAxis(rot * sign, Vector3.forward);
		}
	}
	
	//

	public class ChainUnit {
		public Rigidbody2D rigidbody;
		public Transform middle;
		public Transform end;
		public Transform transform;

		public float rescaleFactor;
		public ChainUnit child;
    
		public void Update() {
			if (child != null) {
				var pos = transform.position;
				var childPos = child.transform.position;

				// LookRotation aims local z at the child, and the 90-degree turn about x then
				// moves that aim onto local y.
				var rotation = Quaternion.LookRotation(childPos - pos, Vector3.up) * Quaternion.AngleAxis(90f, Vector3.right);

				middle.SetPositionAndRotation(Vector3.Lerp(pos, childPos, 0.5f), rotation);
				end.SetPositionAndRotation(pos, rotation);

				float distance = Vector3.Distance(pos, child.transform.position);

				var scale = middle.localScale;
				// Keeps the middle's y scale proportional to the gap. Example: a scale of 0.5 at a
				// gap of 0.25 gives a factor of 2, so a gap of 0.3 gives a scale of 0.6.
				scale.y = distance * rescaleFactor;
				middle.localScale = scale;
			}
		}

		/// <summary>
		/// The factor is fixed at link time from the current scale and gap, so the chain has to be
		/// in its rest pose when this runs. A null argument leaves the unit without a child, and
		/// Update then does nothing.
		/// </summary>
		public void SetChild(ChainUnit chainUnit) {
			if (chainUnit != null) {
				child = chainUnit;
				rescaleFactor = middle.localScale.y / Vector3.Distance(child.transform.position, transform.position);
			}
		}
	}

	//

	[Serializable]
	public class Hose : TouchableSubComponent {
		[Header("References")]
		public Transform chainPhysicsPivot;
		public PlaygroundSpline fakePhysicsPath;
		public Transform fakePhysicsPivot;

		/// <summary>
		/// Clock of the suction bulge; -1 means idle.
		/// </summary>
		float _suctionPosAnimationTime = -1f;
		
		ChainUnit[] _chainUnits;
		ChainUnit[] _fakeChainUnits;
		ShapeMachineHose _shapeMachineHose;

		MaterialCache _materialCache;
		float _suctionPosAnimationDuration;
		int _deformPosID;
		Vector3 _localToControlPanelPos;
		Vector3 _offset;
		Transform _attachmentPivot;

		public override void Setup() {
			_shapeMachineHose = master as ShapeMachineHose;
			
			SetupPhysicsChain();
			SetupNonPhysicsChain();

			_materialCache = new MaterialCache();
			_materialCache.CacheRenderers(fakePhysicsPivot.parent);
			_deformPosID = Shader.PropertyToID("_DeformPosition");
			_suctionPosAnimationDuration = _shapeMachineHose.curves.shapeMachine.hoseSuctionBulgeCurve.Duration();

			// The fake chain follows the control panel's vibration group. LateTick uses the local
			// point and the offset stored here.
			_attachmentPivot = _shapeMachineHose.shaperTool.controlPanel.vibrationGroup;
			// Samples the spline just before its end and keeps the pivot's offset from that point.
			Vector3 localToControlPanelPos = fakePhysicsPath.GetPoint(0.999f);
			_offset = fakePhysicsPivot.position - localToControlPanelPos;
			_localToControlPanelPos = _attachmentPivot.InverseTransformPoint(localToControlPanelPos);
		}

		/// <summary>
		/// Builds one unit per Rigidbody2D under the pivot, plus a last unit for the handle's chain
		/// pivot. Example: 5 bodies give 6 units, with index 5 on the handle.
		/// </summary>
		public void SetupPhysicsChain() {
			if (!_shapeMachineHose.interactWithShapeMachine) {
				return;
			}

			var elements = chainPhysicsPivot.GetComponentsInChildren<Rigidbody2D>();
			_chainUnits = new ChainUnit[elements.Length + 1];

			_chainUnits[_chainUnits.Length - 1] = new ChainUnit() {
				transform = _shapeMachineHose.hoseEnd.chainPivot,
				end = _shapeMachineHose.hoseEnd.chainPivot
			};
			// Runs from the end backward so that each unit's child exists before SetChild measures
			// the gap to it. Each body needs its middle segment as child 0 and its end as child 1.
			for(int idx = _chainUnits.Length - 2; idx >= 0; --idx) {
				var trans = elements[idx].transform;
				var child = _chainUnits[idx + 1];
				var element = new ChainUnit {
					rigidbody = elements[idx],
					transform = elements[idx].transform,
					end = trans.GetChild(1),
					middle = trans.GetChild(0)
				};
				element.SetChild(child);
				// Keeps the joint's configured distance instead of letting Unity recompute it.
				element.rigidbody.GetComponent<SpringJoint2D>().autoConfigureDistance = false;
				_chainUnits[idx] = element;
			}
		}

		/// <summary>
		/// Lays copies of the first child of fakePhysicsPivot along the spline, then links every
		/// child into a chain.
		/// </summary>
		public void SetupNonPhysicsChain() {
			if (!_shapeMachineHose.interactWithShapeMachine) {
				return;
			}

			var original = fakePhysicsPivot.GetChild(0);
			Transform prevTransform = original;

			// The for-step is zero; the inner while loop advances t.
			for(float t = 0f; t < 1f; t += 0f) {
				var pos = fakePhysicsPath.GetPoint(t);
				var rot = Quaternion.LookRotation(fakePhysicsPath.GetDirection(t), Vector3.up) * Quaternion.AngleAxis(90f, Vector3.right);

				if (prevTransform == null) {
					prevTransform = Instantiate(original, pos, rot, original.parent);
				} else {
					prevTransform.transform.SetPositionAndRotation(pos, rot);
				}
				// Only the first placement reuses the original; every later one instantiates a
				// copy under the same parent.
				prevTransform = null;

				// Place an element every 0.07m, stepping 0.01 along the path
				float distance = 0f;
				Vector3 lastPos = pos;
				// Steps along the path in increments of 0.01 until at least 0.07 units of distance
				// have been covered or the path ends.
				while(distance < 0.07f && t < 1f) {
					t += 0.01f;
					pos = fakePhysicsPath.GetPoint(t);
					distance += Vector3.Distance(lastPos, pos);
					lastPos = pos;
				}
			}

			_fakeChainUnits = new ChainUnit[fakePhysicsPivot.childCount];
			// Linked backward like the physics chain. The last child gets a null child, so it is
			// placed but never stretched.
			for(int idx = fakePhysicsPivot.childCount - 1; idx >= 0; --idx) {
				var t = fakePhysicsPivot.GetChild(idx);
				var chainUnit = idx < fakePhysicsPivot.childCount - 1 ? _fakeChainUnits[idx + 1] : null;
				var element = new ChainUnit {
					transform = t,
					end = t.GetChild(1),
					middle = t.GetChild(0)
				};
				element.SetChild(chainUnit);
				_fakeChainUnits[idx] = element;
			}
		}

		public void AnimateBulge() {
			if(_suctionPosAnimationTime < 0f) {
				_suctionPosAnimationTime = 0f;
			}
		}

		/// <summary>
		/// Both chains update every frame. The bulge position is sent to every cached renderer
		/// through the _DeformPosition vector while the suction curve plays.
		/// </summary>
		public override void Tick() {
			if (!_shapeMachineHose.interactWithShapeMachine) {
				return;
			}

			for (int idx = 0; idx < _chainUnits.Length; ++idx) {
				_chainUnits[idx].Update();
			}
			for (int idx = 0; idx < _fakeChainUnits.Length; ++idx) {
				_fakeChainUnits[idx].Update();
			}

			if (_suctionPosAnimationTime >= 0f) {
				_suctionPosAnimationTime += Time.deltaTime;

				float animationTime = _shapeMachineHose.curves.shapeMachine.hoseSuctionBulgeCurve.Evaluate(_suctionPosAnimationTime);
				Vector3 suctionPos = GetSuctionPosition(animationTime);
				_materialCache.SetVector(_deformPosID, suctionPos);
				if(_suctionPosAnimationTime > _suctionPosAnimationDuration) {
					_suctionPosAnimationTime = -1f;
				}
			}
		}

		public override void LateTick() {
			if (!_shapeMachineHose.interactWithShapeMachine) {
				return;
			}

			// Runs after Tick so that the fake chain lands on the control panel's final position
			// for the frame.
			fakePhysicsPivot.position = _attachmentPivot.TransformPoint(_localToControlPanelPos) + _offset;
		}
		
		/// <summary>
		/// Maps a curve value between 0 and 1 onto the fake chain followed by the physics chain.
		/// Example: 10 fake and 6 physics units make 16; a time of 0.7 gives index 11, which is
		/// physics unit 1. Its slot starts at 0.6875, so factor 0.2 gives 20% of the way from its
		/// end to its child's end.
		/// </summary>
		Vector3 GetSuctionPosition(float time) {
			int totalElements = _fakeChainUnits.Length + _chainUnits.Length;

			int index = Utils.Clamp(Mathf.FloorToInt(totalElements * time), 0, totalElements - 1);
			int arrayIndex;
			ChainUnit[] arrayToUse;
			if(index >= _fakeChainUnits.Length) {
				arrayIndex = index - _fakeChainUnits.Length;
				arrayToUse = _chainUnits;
			} else {
				arrayIndex = index;
				arrayToUse = _fakeChainUnits;
			}

			float oneOverTotal = 1f / totalElements;
			float startTime = index * oneOverTotal;
			float factor = (time - startTime) / oneOverTotal;
			var element = arrayToUse[arrayIndex];

			Vector3 start = element.end.position;
			// A unit without a child has no next point, so the position is taken one unit along
			// its up axis.
			Vector3 end   = element.child != null ? element.child.end.position : start + element.transform.up;
			return Vector3.Lerp(start, end, factor);
		}
	}

	//

	[Serializable]
	public class HoseEnd : TouchableSubComponent {
		// ---
		[Header("References")]
		public Rigidbody2D rigidbody;
		public Transform chainPivot;
		public TargetJoint2D targetJoint;
		public Transform holePivot;
		public Transform foodPivot;
		[NonSerialized]public Transform transform;
		// ---

		ShapeMachineHose _hose;
		float _pressAnimationTime = -1f;
		float _pressChargingReadyAnimationTime = -1f;
		float _forceSpawnTime = -1f;
		//
		float _bodyAppearAnimationTime = -1f;
		float _bodyDisappearAnimationTime = -1f;

		//
		Collider2D _collider;
		Vector3 _originalPosition;
		Collider2D[] _results;
		ContactFilter2D _contactFilter;
		Vector2 _force;
		bool _forceSpawnOfPiece;

		///
		bool _isCharging;
		bool _isEmptyCharging;
		float _pressAnimatedValue;
		AnimationCurve _pressAnimationCurve;
		float _pressAnimationDuration;
		float _pressAnimationStart;
		float _pressAnimationEnd;
		float _pressSpawnFoodAnimationTime;
		float _pressSpawnFoodAnimationDuration;
		float _pressChargingAnimationTime;
		float _pressChargingWeight;
		float _bodyAppearRotation;
		float _bodyDisappearAnimationDuration;
		Quaternion _bodyStartRotation;
		NormalizedVector3AnimationCurve _spawnFoodCurve;
		///
		bool _isPressingButton;
		bool _prevIsPressingButton;
		Vector3 _pressedButtonTarget;
		STTouch _touch;
		
		/// <summary>
		/// Caches the handle's transform, rest position and owner. Only the first of up to two
		/// attached colliders is kept.
		/// </summary>
		public override void Setup() {
			transform = rigidbody.transform;
			_originalPosition = transform.position;
			_hose = master as ShapeMachineHose;

			_contactFilter = new ContactFilter2D();

			_results = new Collider2D[2];
			rigidbody.GetAttachedColliders(_results);
			_collider = _results[0];

			_pressSpawnFoodAnimationDuration = _hose.curves.shapeMachine.hoseSpawnFoodCurve.Duration();
			_bodyDisappearAnimationDuration = _hose.curves.shapeMachine.ricePooperBodyDisappearRotationCurve.Duration();
			float _bodyAppearDuration = _hose.curves.shapeMachine.ricePooperBodyAppearRotationCurve.Duration();
			// Target used by button presses, which have no touch: 0.8 units below the hole.
			_pressedButtonTarget = holePivot.position + new Vector3(0f, -0.8f, 0f);

			// Turns the body back by the appear curve's final value, so a finished appear
			// animation leaves it at its authored rotation.
			_hose.bodyPivot.localRotation *= Quaternion.AngleAxis(-_hose.curves.shapeMachine.ricePooperBodyAppearRotationCurve.Evaluate(_bodyAppearDuration), Vector3.up);
			_bodyStartRotation = _hose.bodyPivot.localRotation;
		}

		public override void Tick() {
			base.Tick();

			// A real touch takes priority and discards any button presses.
			if(_touch != null) {
				_isPressingButton = false;
				_prevIsPressingButton = false;
			} else {
				// Without a real touch, per-frame PressButton calls become touch events with a
				// null touch; the body rotates in on press and out on release.
				if(!_prevIsPressingButton && _isPressingButton) {
					OnTouchStart(null);
					_bodyAppearAnimationTime = 0f;
					_bodyDisappearAnimationTime = -1f;
				} else if(_prevIsPressingButton && _isPressingButton) {
					OnTouchUpdate(null);
				} else if(_prevIsPressingButton && !_isPressingButton) {
					OnTouchEnd(null);

					if(_bodyDisappearAnimationTime < 0f) {
						_bodyDisappearAnimationTime = 0f;
						_bodyAppearAnimationTime = -1f;
					}
				}
				_prevIsPressingButton = _isPressingButton;
				_isPressingButton = false;
			}

			// ---

			if (_forceSpawnOfPiece) {
				if(_forceSpawnTime < 0f) {
					_forceSpawnTime = 0f;
				}
				_forceSpawnTime += Time.deltaTime;

				bool cancel = false;
				if(PressShape() || _forceSpawnTime < 1f) {
					if(_hose.CanCreateFood()) {
						cancel = true;
						_forceSpawnOfPiece = false;
					}
				} else {
					cancel = true;
				}

				// A station transition stops the press and refills the timer, so UnpressShape
				// below finds CanCreateFood false and no food spawns.
				if(_hose.interactWithShapeMachine && RootBehaviour<Game>.Instance.stationManager.IsTransitioning()) {
					cancel = true;
					_hose._spawnRiceTimer = _hose._spawnRiceDuration;
				}

				if(cancel) {
					UnpressShape();
					_forceSpawnOfPiece = false;
				}
			} else {
				_forceSpawnTime = -1f;
			}

			// Animation
			if(_pressAnimationTime >= 0f) {
				_pressAnimationTime += Time.deltaTime;
				// Runs the press curve between the stored start and target, then reshapes the
				// result with hosePressNormalizedValues.
				float animatedValue = Mathf.LerpUnclamped(_pressAnimationStart, _pressAnimationEnd, _pressAnimationCurve.Evaluate(_pressAnimationTime));
				_pressAnimatedValue = _hose.curves.shapeMachine.hosePressNormalizedValues.Evaluate(animatedValue);

				if(_pressAnimationTime >= _pressAnimationDuration) {
					_pressAnimationTime = -1f;
				}
			}

			if(_bodyAppearAnimationTime >= 0f) {
				_bodyAppearAnimationTime += Game.deltaTime;
				_bodyAppearRotation = _hose.curves.shapeMachine.ricePooperBodyAppearRotationCurve.Evaluate(_bodyAppearAnimationTime);
				_hose.bodyPivot.localRotation = _bodyStartRotation * Quaternion.AngleAxis(_bodyAppearRotation, Vector3.up);
			}

			if(_bodyDisappearAnimationTime >= 0f) {
				_bodyDisappearAnimationTime += Game.deltaTime;
				var disapperAnim = _hose.curves.shapeMachine.ricePooperBodyDisappearRotationCurve.Evaluate(_bodyDisappearAnimationTime);
				_hose.bodyPivot.localRotation = _bodyStartRotation * Quaternion.AngleAxis(_bodyAppearRotation * disapperAnim, Vector3.up);
				if(_bodyDisappearAnimationTime > _bodyDisappearAnimationDuration) {
					_bodyDisappearAnimationTime = -1f;
				}
			}

			float finalPressedValue = _pressAnimatedValue;

			// The charging-ready clock starts when a charge that is not empty begins and resets
			// when charging stops.
			if(_pressChargingReadyAnimationTime >= 0f) {
				_pressChargingReadyAnimationTime += Time.deltaTime;
				if(!_isCharging || _isEmptyCharging) {
					_pressChargingReadyAnimationTime = -1f;
				}
			} else {
				if(_isCharging && !_isEmptyCharging) {
					_pressChargingReadyAnimationTime = 0f;
				}
			}

			// The charging curve advances only while charging has weight, and it is slowed by the
			// ready curve unless the charge is empty.
			_pressChargingAnimationTime += Time.deltaTime * _pressChargingWeight * (_isEmptyCharging ? 1f : _hose.curves.shapeMachine.hoseChargingReadyCurve.Evaluate(_pressChargingReadyAnimationTime));
			// Eases the weight toward 1 while pressed and toward 0 otherwise, at a rate of ten
			// times the frame time; PressShape must set _isCharging again every frame.
			_pressChargingWeight = Mathf.LerpUnclamped(_pressChargingWeight, _isCharging ? 1f : 0f, Time.deltaTime * 10f);
			_isCharging = false;
			var animCurveToUse = _isEmptyCharging ? _hose.curves.shapeMachine.hoseEmptyChargingFeedbackCurve : _hose.curves.shapeMachine.hoseChargingCurve;
			finalPressedValue += _pressChargingWeight * animCurveToUse.Evaluate(_pressChargingAnimationTime);

			if(_pressSpawnFoodAnimationTime >= 0f) {
				_pressSpawnFoodAnimationTime += Time.deltaTime;

				if(_pressSpawnFoodAnimationTime >= _pressSpawnFoodAnimationDuration) {
					_pressSpawnFoodAnimationTime = -1f;
				}

				finalPressedValue += _hose.curves.shapeMachine.hoseSpawnFoodCurve.Evaluate(_pressSpawnFoodAnimationTime);
			}


			// Grows the food in as the timer runs down. Example: a timer of 0.5 with a duration of
			// 0.5 gives factor 0, and a timer of 0 gives factor 1.
			float factor = 1f - _hose._spawnRiceTimer / _hose._spawnRiceDuration;
			var posScaleValues = RootBehaviour<Game>.Instance.animationCurveHub.shapeMachine.hoseSpawnRiceTransitionCurve.Evaluate(factor);
			foodPivot.localPosition = Vector3.up * posScaleValues.x;
			foodPivot.localScale = new Vector3(posScaleValues.y, posScaleValues.z, posScaleValues.y);
		}

		/// <summary>
		/// Adds one frame of press pressure: it counts the press, eases the press pose and marks
		/// charging. The hose bulges only when the press is accepted.
		/// </summary>
		public bool PressShape() {
			bool success = _hose.CanPress();
			Animate(0.2f, _hose.curves.shapeMachine.hosePressCurve, clampForever: true);

			if(success) {
				_hose.hose.AnimateBulge();
			}

			_isCharging = true;
			_isEmptyCharging = !success;
			return success;
		}

		private void UnpressShape() {
			if (_hose.CanCreateFood()) {
				_hose.SpawnFoodThroughHole();
			}
		}

		/// <summary>
		/// Does nothing if the same curve is already playing. Example: OnTouchStart targets 0.4
		/// with hosePressCurve, so a later PressShape call asking for 0.2 with the same curve is
		/// ignored. With clampForever the animation never expires.
		/// </summary>
		void Animate(float target, AnimationCurve curve, bool clampForever = false) {
			if(_pressAnimationCurve != curve) {
				_pressAnimationStart = _pressAnimatedValue;
				_pressAnimationEnd = target;
				_pressAnimationCurve = curve;
				_pressAnimationDuration = clampForever ? float.PositiveInfinity : curve.Duration();
				_pressAnimationTime = 0f;
			}
		}

		/// <summary>
		/// Adds a kick of 2 along the handle's up axis and plays the spawn bump on the press pose.
		/// </summary>
		public void SpawnFood() {
			var force = transform.up;
			AddForce(force * 2.0f);
			_pressSpawnFoodAnimationTime = 0f;
		}

		public void PressButton() {
			_isPressingButton = true;
		}

		/// <summary>
		/// Only a real touch is stored, so button presses do not block themselves in Tick.
		/// </summary>
		public override void OnTouchStart(STTouch touch) {
			if(touch != null) {
				_touch = touch;
			}

			targetJoint.enabled = true;
			targetJoint.target = TouchToPosition(touch);
			_forceSpawnOfPiece = false;
			Animate(0.4f, _hose.curves.shapeMachine.hosePressCurve, clampForever: true);
		}

		public override void OnTouchUpdate(STTouch touch) {
			targetJoint.enabled = true;
			Vector2 position = TouchToPosition(touch);
			// The stored force shifts the joint target and then decays at a rate of five times the
			// frame time.
			targetJoint.target = position + _force * Time.deltaTime;
			_force = Vector2.Lerp(_force, Vector2.zero, Time.deltaTime * 5.0f);

			if(PressShape()) {
				if(_hose.CanCreateFood()) {
					_hose.SpawnFoodThroughHole();
				}
			}
		}

		public override void OnTouchEnd(STTouch touch) {
			if(touch != null) {
				_touch = null;
			}

			targetJoint.enabled = false;
			// Any force left over at release is handed to the rigidbody so the handle keeps
			// moving.
			if (_force.sqrMagnitude > 0f) {
				rigidbody.AddForce(_force);
			}

			if(touch != null) {
				// A tap, or a pull more than 0.5 units below the rest height, queues the forced
				// spawn that Tick handles.
				if (touch.Tapped || _originalPosition.y - _hose.hoseEnd.transform.position.y > 0.5f) {
					_forceSpawnOfPiece = true;
				}
			}

			UnpressShape();
			Animate(0f, _hose.curves.shapeMachine.hoseReleaseCurve);
		}

		/// <summary>
		/// A null touch means a button press and returns the fixed press target. Horizontal
		/// movement is soft-clamped by its size, with the sign restored afterwards, so both sides
		/// behave the same.
		/// </summary>
		public override Vector3 TouchToPosition(STTouch touch) {
			if(touch == null) {
				return _pressedButtonTarget;
			}

			var position = touch.ScreenPositionAtZ(trans.position.z);
			var movedX = position.x - _originalPosition.x;
			var direction = movedX < 0f ? -1 : 1;
			position.x = _originalPosition.x + direction * Utils.SoftClampPositional(direction * movedX, 0.7f, 0.2f);
			return position;
		}

		/// <summary>
		/// Forces add up until touch updates decay them or a release applies them.
		/// </summary>
		public void AddForce(Vector2 force) {
			_force += force;
		}
	}
}
