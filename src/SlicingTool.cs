/*
 * Turns a finger drag across the screen into cuts through 2D food pieces. Touch callbacks measure
 * how fast the finger moves and call TryCut. TryCut raycasts for a food instance and splits it
 * through SliceFood, SliceHull and MeshSlice, which produce two recentred meshes, two hull
 * outlines and two attachment lists and give each to its own piece. TryCut then pushes the pieces
 * apart, plays particles and sound, and starts a trail animation that Tick advances each frame.
 * ShortenFood uses the same path but keeps only one piece, and CheckMinArea throws away pieces
 * that have become too small.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The base Tool supplies _toolTrail, _foodManager, ScreenToWorldPos and the touch callbacks that
/// this class overrides.
/// </summary>
public class SlicingTool : Tool {
    /// <summary>
    /// While true, the slicing code draws debug lines, and every hull split in SliceHullPaths calls
    /// Debug.Break, which pauses the editor.
    /// </summary>
    public static bool debugSlicing = false;

    [Header("Particles")]
    public ParticleSystem sliceFoodChunkParticlesPrefab;
    /// <summary>
    /// Init creates one instance of this prefab under the tool and reuses it for every cut. TryCut
    /// moves it to the contact point and activates it.
    /// </summary>
    public ParticleSystem sliceActionParticlesPrefab;
    ParticleSystem _sliceActionParticles;

    [Header("Audio")]
    public SlicingToolAudioController audioController;

    /// <summary>
    /// Stores Time.time from the last successful cut. TryCut ignores new cuts for 0.2 s after it,
    /// unless the cut comes from OnTouchStart.
    /// </summary>
    float _lastCutTime;

    #region CONSTANTS
    /// <summary>
    /// Smallest GetSide magnitude trusted as a real side. GetSide grows with the length of the cut
    /// direction vector, so this threshold is not a fixed distance.
    /// </summary>
    const float MIN_VALID_SIGN = 0.01f;
    #endregion

    /// <summary>
    /// Set by SliceHullPaths and used only to turn local hull points into world positions for debug
    /// drawing.
    /// </summary>
    Transform _foodTrans;

    /// <summary>
    /// Buffers reused by MeshSlice and cleared at the start of each root slice. The lists in a
    /// MeshSliceResult point at these same objects, so they hold valid data only until the next
    /// root slice.
    /// </summary>
    List<FoodInstance> attachmentsSideA = new List<FoodInstance>(20);
    List<FoodInstance> attachmentsSideB = new List<FoodInstance>(20);

    /// <summary>
    /// Reusable vertex buffers for SliceHullPaths. They are copied with ToArray before each result
    /// is returned.
    /// </summary>
    List<Vector2> hullVertsA = new List<Vector2>(50);
    List<Vector2> hullVertsB = new List<Vector2>(50);

    /// <summary>
    /// Holds -1 while ShortenFood runs and 0 otherwise. It is passed to Slicer.SliceMesh, and
    /// SliceTrashFood uses it to pick the last argument of ThrowAwayFood.
    /// </summary>
    float _centerOffsetSign = 0;

    /// <summary>
    /// True only inside OnTouchStart for a touch that is already sliding. It lets OnTouchUpdate and
    /// TryCut skip both the speed threshold and the cooldown for that one call.
    /// </summary>
    bool _doCutFromFoodTouchDrag;
    StationManager _stationManager;
    TrayManager _trayManager;

    AnimationCurveHub.Tools _curves;
    float _sliceSpeed;
    /// <summary>
    /// Endpoints of the trail animation that Tick plays. TryCut sets them from the trail position
    /// and the cut contact point.
    /// </summary>
    Vector3 _sliceTrailStartPos, _sliceTrailTarget;
    float _sliceTrailAnimationDuration;
    /// <summary>
    /// A negative value means no trail animation is running. TryCut sets it to 0 to start one, and
    /// Tick resets it to -1 when the curve ends.
    /// </summary>
    float _sliceTrailAnimationTime = -1;
    bool _slicedFromTouch;

    /// <summary>
    /// Caches the managers and the curve hub, and creates the hidden action particle. The trail
    /// curve length is read once here, so Tick knows when the animation is over.
    /// </summary>
    public override void Init() {
        base.Init();

        _stationManager = Game.Instance.stationManager;
        _trayManager = Game.Instance.trayManager;

        _sliceActionParticles = Instantiate(sliceActionParticlesPrefab, transform);
        _sliceActionParticles.gameObject.SetActive(false);

        _curves = Game.Instance.animationCurveHub.tools;
        _sliceTrailAnimationDuration = _curves.cutTrailReachTargetCurve.Duration();

        audioController.SetTrailTransform(_toolTrail.transform);
    }

    /// <summary>
    /// Advances the trail animation with unscaled time, so a change to the game time scale does not
    /// slow the trail. The curve is sampled at the elapsed time and used as the lerp factor between
    /// start and target.
    /// </summary>
    public override void Tick() {
        base.Tick();

        if (_sliceTrailAnimationTime >= 0) {
            _sliceTrailAnimationTime += Game.unscaledDeltaTime;
            _toolTrail.transform.position = Vector3.Lerp(_sliceTrailStartPos, _sliceTrailTarget, 
                Game.Instance.animationCurveHub.tools.cutTrailReachTargetCurve.Evaluate(_sliceTrailAnimationTime)
            );

            // Once the elapsed time passes the curve duration, setting -1 stops Tick from moving
            // the trail again until the next animated cut.
            if (_sliceTrailAnimationTime > _sliceTrailAnimationDuration) {
                _sliceTrailAnimationTime = -1;
            }
        }
    }

    /// <summary>
    /// Accepts every touch a station forwards, so the knife always gets drag input.
    /// </summary>
    public override bool IsInterestedInReceivingTouchFromStation(STTouch touch) {
        return true;
    }

    /// <summary>
    /// Resets the per-touch flag that records whether this touch has already cut something.
    /// OnTouchEnd reads that flag.
    /// </summary>
    public override void OnTouchStart(STTouch touch) {
        base.OnTouchStart(touch);

        _slicedFromTouch = false;

        // A touch that arrives already sliding gets one immediate cut attempt. The flag lets that
        // attempt bypass the speed and cooldown checks, and it is cleared at once.
        if (touch.Slided) {
            _doCutFromFoodTouchDrag = true;
            OnTouchUpdate(touch);
            _doCutFromFoodTouchDrag = false;
        }

        audioController.KnifeSoundsStart();
    }

    /// <summary>
    /// Converts the previous and current touch positions to world space and treats the segment
    /// between them as the knife stroke.
    /// </summary>
    public override void OnTouchUpdate(STTouch touch) {
        base.OnTouchUpdate(touch);

        Vector3 worldMousePos = ScreenToWorldPos(touch.PrevPosition);
        Vector3 worldMousePosCurrent = ScreenToWorldPos(touch.Position);

        // Squared distance divided by frame time, so it is not a true speed. For example, a move
        // of 0.05 units in a 1/60 s frame gives 0.0025 × 60 = 0.15, which is above the 0.1
        // threshold, and TryCut receives 0.015.
        _sliceSpeed = (worldMousePosCurrent - worldMousePos).sqrMagnitude / Time.deltaTime;

        if (_doCutFromFoodTouchDrag || (_sliceSpeed > 0.1f)) {
            TryCut(worldMousePos, worldMousePosCurrent, _sliceSpeed / 10f);
        }

        // Knife audio is updated every frame, whether or not a cut happened.
        audioController.KnifeSoundsUpdate(touch);
    }

    /// <summary>
    /// Handles a release that comes soon after the touch began, as a quick swipe, and cuts along
    /// the straight line from the start position to the end.
    /// </summary>
    public override void OnTouchEnd(STTouch touch) {
        base.OnTouchEnd(touch);

        // The window is five tap durations. If this touch already cut during the drag, the factor
        // is 0, so the elapsed time can never be below it and no release cut happens.
        if (Game.time - touch.StartTime < (_slicedFromTouch ? 0 : 5f) * STTouch.timeForTap) {
            // Restamps the touch start time to now once the release cut is taken.
            touch.StartTime = Game.time;

            Vector3 worldMousePos = ScreenToWorldPos(touch.StartPosition);
            Vector3 worldMousePosCurrent = ScreenToWorldPos(touch.Position);

            float normalizedSpeed = _sliceSpeed / 10f;

            // Only a touch that slid gets the release cut. TryCut is asked to animate the trail
            // toward the contact point.
            if (touch.Slided) {
                normalizedSpeed = 1f;
                TryCut(worldMousePos, worldMousePosCurrent, _sliceSpeed, true);
            }
        }
    }

    /// <summary>
    /// Cuts foodInstance along startCut→endCut and returns one surviving piece, or null. Whenever
    /// the cut succeeds, the higher piece (by world y) is kept and the lower one is destroyed. If
    /// no cut happens, the food is destroyed when its position is below startCut, and returned
    /// whole otherwise.
    /// </summary>
    public FoodInstance ShortenFood(FoodInstance foodInstance, Vector3 startCut, Vector3 endCut) {
        FoodInstance foodShorted = null;

        if ((foodInstance != null) && (foodInstance.foodGameObject != null)) {
            Vector3 sliceDirection = (endCut - startCut);

            // Marks this slice as a shortening cut for Slicer.SliceMesh and SliceTrashFood. It is
            // reset to 0 once the work ends.
            _centerOffsetSign = -1;
            FoodInstance foodSlicedByChef = SliceFood(foodInstance, startCut, sliceDirection);

            foodShorted = foodInstance;
            FoodInstance foodInHand = foodSlicedByChef;

            var posSlicedF = foodInstance.foodGameObject.transform.position;

            if (foodSlicedByChef != null) {
                var posSlicedChild = foodSlicedByChef.foodGameObject.transform.position;

                // The default is to keep the original piece and destroy the new one. The roles
                // swap when the original sits lower than the new piece.
                if (posSlicedF.y < posSlicedChild.y) {
                    foodShorted = foodSlicedByChef;
                    foodInHand = foodInstance;
                }
            } else {
                // No split happened. The whole food counts as the "hand" part and is removed if
                // its centre is below the start of the cut.
                if (posSlicedF.y < startCut.y) {
                    foodInHand = foodInstance;
                    foodShorted = foodSlicedByChef;
                }
            }

            if (foodInHand != null) {
                _foodManager.DestroyFoodInstance(foodInHand, true);
            }

            // Even the kept piece is thrown away if it fails the size limits, this time including
            // the collider-bounds check, and the method then returns null.
            if ((foodShorted != null) && CheckMinArea(foodShorted, SliceToPlane(startCut, endCut), true)) {
                foodShorted = null;
            }

            _centerOffsetSign = 0;
        }

        return foodShorted;

    }

    /// <summary>
    /// Converts the world-space cut to the food's local space and runs SliceHull. On success, both
    /// pieces keep the original cut group ID, so LimitFoodCuts can treat them as one group.
    /// </summary>
    FoodInstance SliceFood(FoodInstance foodInstance, Vector3 startCut, Vector3 sliceDirection) {
        startCut = foodInstance.transform.InverseTransformPoint(startCut);
        sliceDirection = foodInstance.transform.InverseTransformVector(sliceDirection);

        int originalCutPiecesGroupID = foodInstance.cutPiecesGroupID;
        // SliceHull receives two local points, start and start+direction, rather than a direction.
        FoodInstance splittedRight = SliceHull(foodInstance, startCut, startCut + sliceDirection);

        if (splittedRight != null) {
            splittedRight.cutPiecesGroupID = originalCutPiecesGroupID;
            foodInstance.cutPiecesGroupID = originalCutPiecesGroupID;
            _foodManager.LimitFoodCuts(splittedRight.cutPiecesGroupID);
        }

        return splittedRight;
    }

    /// <summary>
    /// Builds the cut plane through startCut whose normal is the cut direction turned a quarter
    /// turn in XY. For direction (0,1,0) the normal is (1,0,0), so the positive side is the same
    /// one where GetSide returns positive values.
    /// </summary>
    Plane SliceToPlane(Vector3 startCut, Vector3 endCut) {
        var direction = (endCut - startCut).normalized;
        return new Plane(new Vector3(direction.y, -direction.x, 0f), startCut);
    }

    /// <summary>
    /// Main cut routine. It finds food along the stroke, slices it, and either throws the two
    /// pieces apart with effects or, when the food itself cannot be split, tries to chip trash
    /// attachments.
    /// </summary>
    void TryCut(Vector3 startCut, Vector3 endCut, float normalizedSpeed = 1f, bool animateTrail = false) {
        // Cooldown: a second cut within 0.2 s of the last one is ignored, unless it is the
        // immediate cut from OnTouchStart.
        if ((_doCutFromFoodTouchDrag == false) && (Time.time - _lastCutTime < 0.2f)) { return; }

        var dir = (endCut - startCut).normalized;
        var ray = new Ray(startCut, dir);

        // Only food within 0.3 world units along the stroke direction from startCut can be hit.
        float castDistance = .3f;
        FoodInstance hitFoodInstance = _foodManager.Raycast(ray, castDistance);

        if (hitFoodInstance != null) {
            // Cut plane used later to locate the contact point and to decide which way undersized
            // pieces are thrown.
            var plane = new Plane(new Vector3(dir.y, -dir.x, 0f), startCut);

            // Passes the normalized world direction. SliceFood converts it into local space
            // together with startCut.
            FoodInstance newFood = SliceFood(hitFoodInstance, startCut, dir);

            if (newFood != null) {

                if ((hitFoodInstance != null) && (hitFoodInstance.foodGameObject != null)) { hitFoodInstance.foodGameObject.ForceRender(); }
                if ((newFood != null) && (newFood.foodGameObject != null)) { newFood.foodGameObject.ForceRender(); }

                _lastCutTime = Time.time;
                _slicedFromTouch = true;

                // A piece with no game object has no rigidbody or transform to animate, so the
                // physics and effects below are skipped for it.
                if (hitFoodInstance.foodGameObject == null) { return; }

                // Intersects the line between the two piece centres with the cut plane to get a
                // contact point on the cut. Both pieces react to a collision at that point.
                Vector3 position1 = hitFoodInstance.foodGameObject.transform.position, position2 = newFood.foodGameObject.transform.position;
                Ray differenceRay = new Ray(position1, position2 - position1);
                float planeEnter;
                plane.Raycast(differenceRay, out planeEnter);
                Vector3 contactPoint = differenceRay.GetPoint(planeEnter);

                newFood.foodGameObject.ReactToCollision(contactPoint, 1f);
                hitFoodInstance.foodGameObject.ReactToCollision(contactPoint, 1f);

                // The trail starts from where it is shown now, or from the cut start if it is
                // hidden. The target overshoots the contact point by 0.1 units along the same
                // heading.
                _sliceTrailStartPos = _toolTrail.gameObject.activeSelf? _toolTrail.transform.position : startCut;
                _sliceTrailTarget = contactPoint + (contactPoint - _sliceTrailStartPos).normalized * 0.1f;

                if (animateTrail) { _sliceTrailAnimationTime = 0; }

                Game.Instance.foodAudioController.PlayCutEffects(hitFoodInstance);

                // Both pieces get their velocity and spin from the original rigidbody, which the
                // new piece does not share.
                var newRigidbody = newFood.foodGameObject.foodRigidbody;
                var oldRigidbody = hitFoodInstance.foodGameObject.foodRigidbody;

                Vector2 vel = oldRigidbody.velocity;
                float speed = vel.magnitude;

                // The curve maps stroke speed to a cut strength. The angular multiplier runs from
                // 1 at strength 0 to 10 at strength 1, so strength 0.5 gives 5.5.
                float strength = Game.Instance.animationCurveHub.tools.cuttingSpeedToStrengthCurve.Evaluate(normalizedSpeed);
                float angularVelocityMultiplier = Mathf.Lerp(1, 10f, strength);

                // The two pieces spin in opposite directions with the same scaled magnitude.
                newRigidbody.angularVelocity = oldRigidbody.angularVelocity * angularVelocityMultiplier;
                oldRigidbody.angularVelocity = -oldRigidbody.angularVelocity * angularVelocityMultiplier;

                // Points from the new piece toward the old one. Adding it to the old piece and
                // subtracting it from the new piece pushes them apart.
                Vector2 splitVelocity = (position1 - position2);
                splitVelocity.Normalize();

                // Adds a push along the stroke plus a vertical kick of ±2×strength that follows
                // the stroke's vertical direction.
                Vector2 extraVelocity = (Vector2)(dir.normalized * (strength * 5f));
                extraVelocity.y += (dir.y > 0 ? 2f : -2f) * strength;

                // Half the inherited velocity is kept. A piece that was almost still (speed below
                // about 0.03) gets a random split speed of 0.5 to 1, a larger vertical kick and a
                // smaller horizontal one, so a resting food visibly pops apart.
                vel *= 0.5f;
                if (vel.sqrMagnitude < 0.001f) {
                    speed = Random.Range(.5f, 1f);

                    extraVelocity.y *= 2;
                    extraVelocity.x *= 0.5f;

                    extraVelocity.y = extraVelocity.y + Random.Range(.5f, 1f) * strength;
                }

                // Both pieces share the inherited velocity and the extra push, and the split term
                // is mirrored between them.
                oldRigidbody.velocity = vel + splitVelocity * speed + extraVelocity;
                newRigidbody.velocity = vel + splitVelocity * -speed + extraVelocity;

                // Wakes both bodies so the new velocities act even if the physics engine had put
                // them to sleep.
                newRigidbody.WakeUp();
                oldRigidbody.WakeUp();

                // Orients the effects against the stroke direction. The contact point is moved to
                // the trail's depth and nudged 0.01 along the rotated local x axis.
                Quaternion lookRot = Quaternion.LookRotation(-dir, Vector3.forward);
                contactPoint.z = _sliceTrailTarget.z;
                contactPoint += lookRot * new Vector3(-0.01f, 0f, 0f);

                _sliceActionParticles.transform.SetPositionAndRotation(contactPoint, lookRot);
                _sliceActionParticles.gameObject.SetActive(true);

                // Food-bit particles use meshes from the food manager and the hit food's material.
                // They are set up only when the pooled system is idle, so a burst already playing
                // keeps its look.
                Mesh[] bitMeshes = _foodManager.GetParticleBitMeshes(hitFoodInstance);
                if (bitMeshes != null) {
                    var ps = Game.Instance.particleEffectsManager.GetParticleFx(EffectType.SlicingToolFoodBits).GetParticleSystem();
                    if (ps != null) {
                        if (ps.isPlaying == false) {
                            var renderer = ps.GetComponent<ParticleSystemRenderer>();
                            renderer.SetMeshes(bitMeshes, bitMeshes.Length);
                            renderer.material = hitFoodInstance.foodGameObject.meshRenderer.sharedMaterial;

                            ps.transform.SetPositionAndRotation(contactPoint, lookRot);
                            ps.gameObject.SetActive(true);
                        }
                    }
                }

                Tracking.ingredientsCuts += 1;
            } else {
                // The food itself did not split, so the stroke instead chips its trash
                // attachments. The loop runs backwards because RemoveAttachment removes by index.
                for (int attachmentIndex = hitFoodInstance.foodAttachments.Count - 1; attachmentIndex >= 0; attachmentIndex--) {
                    FoodInstance attachmentFood = hitFoodInstance.foodAttachments[attachmentIndex].connectedPoint.ownerInstance;
                    if (attachmentFood.blueprint.TrashObject) {
                        attachmentFood.FetchTRS();
                        // Converts the stroke ray into the attachment's local space, as two
                        // points, before testing it against the trash mesh.
                        if (SliceTrashFood(attachmentFood, attachmentFood.worldToLocalMatrix.MultiplyPoint3x4(ray.origin), attachmentFood.worldToLocalMatrix.MultiplyPoint3x4(ray.origin + (Vector3)ray.direction), attachmentFood.localToWorldMatrix)) {
                            _foodManager.RemoveAttachment(hitFoodInstance, attachmentIndex);
                        }
                    }
                }
            }

            // Both pieces are checked against the size limits after every cut attempt. A null
            // newFood returns false without any effect.
            CheckMinArea(hitFoodInstance, plane);
            CheckMinArea(newFood, plane);
        }
    }

    /// <summary>
    /// Throws a food piece away and returns true when its hull polygon area, its mesh XY bounds
    /// diagonal or, optionally, its collider bounds size falls below the limits in limitsHub. Null
    /// pieces and pieces without a game object always return false.
    /// </summary>
    bool CheckMinArea(FoodInstance foodInstance, Plane slicePlane, bool checkColliderArea = false) {
        if ((foodInstance != null) && (foodInstance.foodGameObject != null)) {
            var originalMeshBounds = (Vector2)foodInstance.displayMesh.bounds.size;

            var limits = Game.Instance.limitsHub;
            if ((foodInstance.foodGameObject.polygonArea < limits.minFoodArea) ||
                (originalMeshBounds.magnitude < limits.minFoodMeshArea) ||
                (checkColliderArea && (foodInstance.foodGameObject.polygonCollider.bounds.size.sqrMagnitude <= limits.minFoodColliderSqrArea))
            ) {
                // Random throw mostly upward. The horizontal part is flipped by the piece's side
                // of the cut plane, so pieces on opposite sides are thrown in opposite horizontal
                // directions.
                Vector3 force = new Vector3(Random.Range(.2f, .3f), Random.Range(.5f, .7f), 0);
                force.x *= slicePlane.GetSide(foodInstance.foodGameObject.transform.position) ? -1 : 1;

                _foodManager.ThrowAwayFood(foodInstance, force, true);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Draws every closed path in the hull list (the last vertex links back to the first), shifted
    /// along local z by offset. It only draws when debugSlicing is on.
    /// </summary>
    void DebugDrawPath(List<Vector2[]> path, float offset, Color color) {
        if (debugSlicing) {
            for (int i = 0; i < path.Count; i++) {
                for (int j = 0; j < path[i].Length; j++) {
                    Debug.DrawLine(
                        _foodTrans.TransformPoint((Vector3)path[i][j] + Vector3.forward * offset),
                        _foodTrans.TransformPoint((Vector3)path[i][(j + 1) % path[i].Length] + Vector3.forward * offset),
                        color
                    );
                }
            }
        }
    }

    /// <summary>
    /// Splits both the collision hull outline and the render mesh of foodInstance along a local
    /// line, then matches them up. Each mesh piece must get the hull half on its own side and the
    /// attachments that sat on that side. Returns the new piece, or null when the mesh cut was
    /// invalid.
    /// </summary>
    FoodInstance SliceHull(FoodInstance foodInstance, Vector2 localStart, Vector2 localEnd) {
        // Reverse of the start→end direction. It is passed as the ray direction to both slicers.
        Vector2 localDir = (localStart - localEnd);

        foodInstance.FetchTRS();

        // Saved before MeshSlice moves the instance. Later attachment-side tests map attachments
        // into this pre-cut local space.
        var oldInstanceLocalToWorld = foodInstance.localToWorldMatrix;

        // 1) Slice hull path
        var hullPathSlices = SliceHullPaths(foodInstance, new Ray(localStart, localDir));

        if (SlicingTool.debugSlicing) {
            DebugDrawPath(hullPathSlices.hullPathsA, 0.5f, Color.red);
            DebugDrawPath(hullPathSlices.hullPathsB, 1f, Color.blue);
        }

        // 2) Slice mesh
        MeshSliceResult newMeshSlice = MeshSlice(foodInstance, localStart, localDir);
        // A null new instance means MeshSlice rejected the cut (see IsInvalidCut), and nothing has
        // been changed.
        var newFoodInstance = newMeshSlice.newFoodInstance;

        if (newFoodInstance != null) {
            var oldFoodInstanceCenter = foodInstance.displayMesh.bounds.center - newMeshSlice.oldFoodInstanceOffset;
            // Sign of the recentred old mesh's bounds centre relative to the cut line. This tells
            // which side mesh piece A ended up on.
            float side = GetSide(foodInstance.displayMesh.bounds.center - newMeshSlice.oldFoodInstanceOffset, localStart, localEnd);
            var sideMagnitude = Mathf.Abs(side);

            // // 3) Compare the hullPath slice side to the meshSlice side
            float hullPathSliceSide = GetSide(hullPathSlices.hullPathsACenter, localStart, localEnd);
            // SliceHullPaths names as A the side of the first hull vertex, not a fixed side. Its
            // centre's sign has to be compared with the mesh side before the halves are assigned.
            var hullPathSliceSideMagnitude = Mathf.Abs(hullPathSliceSide);

            // if hull path side is wrong, take the abract side
            if (hullPathSliceSideMagnitude < MIN_VALID_SIGN) {
                // If the A centre lies almost on the line, the B centre with its sign flipped is
                // used, as long as it is further from the line.
                float invertedHullPathSliceSide = -GetSide(hullPathSlices.hullPathsBCenter, localStart, localEnd);
                if (Mathf.Abs(invertedHullPathSliceSide) > hullPathSliceSideMagnitude) {
                    hullPathSliceSide = invertedHullPathSliceSide;
                }
            }

            // If the mesh side result is invalid, compare to the abstract side
            if (sideMagnitude < MIN_VALID_SIGN) {
                // Same fallback for the mesh: the new piece's bounds centre with its sign flipped
                // stands in for the old piece's side.
                float invertedSide = -GetSide(newFoodInstance.displayMesh.bounds.center - newMeshSlice.newFoodInstanceOffset, localStart, localEnd);

                // we should really think about choosing the closest node that is not zero instead of this
                if (Mathf.Abs(invertedSide) > sideMagnitude) {
                    side = invertedSide;
                }

                // If during all this process we still have any zero value, we check the 'worse' case, which is the new meshSlice instance vertices side
                if (Mathf.Abs(side) < MIN_VALID_SIGN) {
                    // Last resort: the first vertex of the new mesh that lies clearly off the line
                    // gives the side, again with its sign flipped. If none does, side keeps its
                    // weak value.
                    List<Vector3> vertices = newFoodInstance.displayMesh.GetVertices();
                    Matrix4x4 localToWorld = oldInstanceLocalToWorld;
                    for (int i = 0; i < vertices.Count; i++) {
                        float invertedVerticeSide = -GetSide(vertices[i] - newMeshSlice.newFoodInstanceOffset, localStart, localEnd);
                        if (Mathf.Abs(invertedVerticeSide) > MIN_VALID_SIGN) {
                            side = invertedVerticeSide;
                            break;
                        }
                    }
                }
            }

            // Opposite signs mean hull half A belongs to the new mesh piece, so the two halves are
            // swapped.
            if (hullPathSliceSide * side < 0) {
                var leftHullPaths = hullPathSlices.hullPathsB;
                hullPathSlices.hullPathsB = hullPathSlices.hullPathsA;
                hullPathSlices.hullPathsA = leftHullPaths;
            }

            // attachments
            if (newMeshSlice.oldFoodAttachments != null) {
                // The first non-empty attachment list serves as the reference. trashSide records
                // whether that list belongs to the old piece (+1) or the new piece (-1), so its
                // sign can be compared with side.
                List<FoodInstance> trashFoods, goodFoods;
                float trashSide = 1;
                if (newMeshSlice.oldFoodAttachments.Count > 0) {
                    trashFoods = newMeshSlice.oldFoodAttachments;
                    goodFoods = newMeshSlice.newFoodAttachments;
                } else if (newMeshSlice.newFoodAttachments.Count > 0) {
                    trashFoods = newMeshSlice.newFoodAttachments;
                    goodFoods = newMeshSlice.oldFoodAttachments;
                    trashSide = -1;
                } else {
                    trashFoods = null;
                    goodFoods = null;
                }

                if (trashFoods != null) {
                    FoodInstance originalTrashFood = trashFoods[0];
                    // Maps the reference attachment into the pre-cut local space of the sliced
                    // food. For a trash object the mesh bounds centre is used, otherwise the
                    // attachment's origin.
                    Matrix4x4 matrix = oldInstanceLocalToWorld.inverse * originalTrashFood.localToWorldMatrix;
                    Vector3 trashCenter;
                    if (originalTrashFood.blueprint.TrashObject) {
                        trashCenter = matrix.MultiplyPoint3x4(originalTrashFood.displayMesh.bounds.center);
                    } else {
                        trashCenter = matrix.MultiplyPoint3x4(Vector3.zero);
                    }

                    // Multiplying by trashSide keeps the test relative to the old piece even when
                    // the reference came from the new list.
                    float trashObjectSide = trashSide * GetSide(trashCenter, localStart, localEnd);

                    var trashObjectSideMagnitude = Mathf.Abs(trashObjectSide);
                    if (trashObjectSideMagnitude < MIN_VALID_SIGN) {
                        if (debugSlicing) {

                            Debug.DrawRay(oldInstanceLocalToWorld.MultiplyPoint3x4(trashCenter), Vector3.forward * 10000, Color.black);
                            Debug.DrawRay(oldInstanceLocalToWorld.MultiplyPoint3x4(trashCenter), Vector3.up * 10000, Color.black);
                        }
                        // search center on the new food
                        if ((goodFoods != null) && (goodFoods.Count > 0)) {
                            FoodInstance originalGoodFood = goodFoods[0];
                            trashCenter = (oldInstanceLocalToWorld.inverse * originalGoodFood.localToWorldMatrix).MultiplyPoint3x4(Vector3.zero);
                            float newTrashObjectSide = -trashSide * GetSide(trashCenter, localStart, localEnd);

                            // The same weak-sign fallback as above: a first attachment from the
                            // other list, with its sign flipped, replaces a value that lies too
                            // close to the line.
                            if (Mathf.Abs(newTrashObjectSide) > trashObjectSideMagnitude) {
                                trashObjectSide = newTrashObjectSide;
                            }

                            if (debugSlicing) {
                                Debug.DrawRay(oldInstanceLocalToWorld.MultiplyPoint3x4(trashCenter), Vector3.forward * 10000, Color.grey);
                                Debug.DrawRay(oldInstanceLocalToWorld.MultiplyPoint3x4(trashCenter), Vector3.up * 10000, Color.grey);
                            }
                        }
                    }

                    // If the attachments' side disagrees with the mesh side, the lists are swapped
                    // so each piece gets the attachments on its side.
                    if (side * trashObjectSide < 0) {
                        List<FoodInstance> leftAttachments = newMeshSlice.oldFoodAttachments;
                        newMeshSlice.oldFoodAttachments = newMeshSlice.newFoodAttachments;
                        newMeshSlice.newFoodAttachments = leftAttachments;
                    }

                    // Properly assign attachments
                    foodInstance.AttachFoodInstances(newMeshSlice.oldFoodAttachments, newMeshSlice.oldFoodInstanceOffset);
                    newFoodInstance.AttachFoodInstances(newMeshSlice.newFoodAttachments, newMeshSlice.oldFoodInstanceOffset);
                }
            }

            // Check for swapping sides
            if (hullPathSlices.hullPathsA == null) {
                // This and the next check only act when a hull half is null. A null half is
                // replaced with a copy of that piece's stored hull paths, or an empty list.
                hullPathSlices.hullPathsA = CheckHullPath(hullPathSlices.hullPathsA, foodInstance);
            }

            if (hullPathSlices.hullPathsB == null) {
                hullPathSlices.hullPathsB = CheckHullPath(hullPathSlices.hullPathsB, newFoodInstance);
            }


            // Complete side A
            CompleteSide(foodInstance, hullPathSlices.hullPathsA, newMeshSlice.oldFoodInstanceOffset); // center left
            // Each hull half is shifted by its own mesh recentring offset and stored on its piece,
            // so the outline lines up with the recentred mesh.
            CompleteSide(newFoodInstance, hullPathSlices.hullPathsB, newMeshSlice.newFoodInstanceOffset); // center right

            return newFoodInstance;
        }

        return null;
    }

    /// <summary>
    /// Makes a fresh list from the food's stored hull paths. The list is new, but it holds the same
    /// arrays.
    /// </summary>
    List<Vector2[]> CheckHullPath(List<Vector2[]> hullPath, FoodInstance foodInstance) {
        if (foodInstance.hullPaths == null) { return new List<Vector2[]>(); }
        return new List<Vector2[]>(foodInstance.hullPaths);
    }

    /// <summary>
    /// The order matters. The offset must be applied before UpdateHullPaths, or the stored hull
    /// would not match the recentred mesh.
    /// </summary>
    void CompleteSide(FoodInstance foodInstance, List<Vector2[]> hullPaths, Vector2 offset) {
        ApplyOffsetToPath(hullPaths, offset);
        foodInstance.UpdateHullPaths(hullPaths);
    }

    /// <summary>
    /// Shifts every vertex in place. The Vector2[] arrays are changed directly, so every list that
    /// holds them sees the shift.
    /// </summary>
    void ApplyOffsetToPath(List<Vector2[]> path, Vector2 offset) {
        for (int i = 0; i < path.Count; i++) {
            for (int j = 0; j < path[i].Length; j++) {
                path[i][j].x += offset.x;
                path[i][j].y += offset.y;
            }
        }
    }

    /// <summary>
    /// A side that kept every original vertex cut nothing off, and a side with fewer than 3
    /// vertices cannot form a triangle. For example, with a 24-vertex mesh, a side of 24 or 2
    /// vertices rejects the cut.
    /// </summary>
    bool IsInvalidCut(int sliceVertexCount, int originalVertices) { return (sliceVertexCount == originalVertices || sliceVertexCount < 3); }

    /// <summary>
    /// Tests a cut against a trash attachment. Each stroke that crosses its mesh bounds uses up one
    /// of its cuts, and when the count drops below zero the attachment is thrown away and true is
    /// returned.
    /// </summary>
    bool SliceTrashFood(FoodInstance attachmentFood, Vector3 localStart, Vector3 localEnd, Matrix4x4 localToWorld) {
        var originalMeshBounds = attachmentFood.displayMesh.bounds;
        // Flattens the line to the mesh's centre depth, so the bounds test works in the mesh's own
        // plane.
        localStart.z = originalMeshBounds.center.z;
        localEnd.z = originalMeshBounds.center.z;

        var ray = new Ray(localStart, localEnd - localStart);
        if (originalMeshBounds.IntersectRay(ray)) {
            var center = attachmentFood.displayMesh.bounds.center;
            var localDir = localEnd - localStart;

            var side = GetSide(attachmentFood.objectToRootLocalMatrix.MultiplyPoint3x4(center), localStart, localEnd);
            // With a count of 1, the first crossing leaves 0 and the second leaves -1, which
            // triggers the throw.
            attachmentFood.cutsBeforeDisappear--;

            if (attachmentFood.cutsBeforeDisappear < 0) {
                var s = Mathf.Sign(side);
                // The throw goes perpendicular to the cut, toward the side where the attachment's
                // centre lies. It is then converted to world space.
                var forceDir = new Vector3(s * localDir.y, -s * localDir.x, s * localDir.z);
                forceDir = localToWorld.MultiplyVector(forceDir).normalized;
                // The vertical part is made non-negative and lifted by 0.5, and the horizontal
                // part is halved, so the throw arcs up rather than down.
                forceDir.y = Mathf.Abs(forceDir.y + 0.5f);
                forceDir.x = forceDir.x * 0.5f;

                // The last argument is true except during ShortenFood, when _centerOffsetSign is
                // -1.
                _foodManager.ThrowAwayFood(
                    attachmentFood, forceDir,
                    _centerOffsetSign == 0f
                );

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Output of MeshSlice. The old instance keeps mesh A and the new one gets mesh B. The offsets
    /// are the recentring shifts from BuildMesh, and the attachment lists are the shared side
    /// buffers, or null for a non-root instance.
    /// </summary>
    public struct MeshSliceResult {
        public FoodInstance oldFoodInstance;
        public FoodInstance newFoodInstance;
        public Vector3 oldFoodInstanceOffset;
        public Vector3 newFoodInstanceOffset;
        public List<FoodInstance> oldFoodAttachments;
        public List<FoodInstance> newFoodAttachments;
    }

    /// <summary>
    /// Cuts the render mesh of oldFoodInstance, builds the two new meshes, recursively cuts or
    /// sorts its attachments, and creates the second instance with the same placement.
    /// oldFoodInstance itself is changed: it receives mesh A and moves so that the piece does not
    /// visibly shift.
    /// </summary>
    MeshSliceResult MeshSlice(FoodInstance oldFoodInstance, Vector3 localStart, Vector3 localSliceDirection) {
        MeshSliceResult attachmentResult = default(MeshSliceResult);
        MeshSliceResult result = new MeshSliceResult() {
            oldFoodInstance = oldFoodInstance, newFoodInstance = null
        };

        oldFoodInstance.FetchTRS();

        // World-space copies of the cut, used to build the ray below.
        Vector3 sliceStartPointLocal = oldFoodInstance.localToWorldMatrix.MultiplyPoint3x4(localStart);
        Vector3 sliceDirLocal = oldFoodInstance.localToWorldMatrix.MultiplyVector(-localSliceDirection);

        Ray ray = new Ray(sliceStartPointLocal, sliceDirLocal);
        Vector3 localEnd = localStart + localSliceDirection;

        Mesh originalMesh = oldFoodInstance.displayMesh;
        Matrix4x4 instanceLocalToWorld = oldFoodInstance.localToWorldMatrix;
        Bounds originalMeshBounds = oldFoodInstance.GetOriginalMeshBounds();

        // Chooses the UV projection axis from how far the cut runs across each axis of the mesh,
        // relative to the mesh bounds.
        bool xOrYIsMostSignificantProjection = ComputeMostSignificantProjection(localStart, localEnd, originalMeshBounds);
        oldFoodInstance.GetUVInfo(xOrYIsMostSignificantProjection, out var uvTopLeft, out var uvScale, out var isSphere);

        // Returns lists rather than arrays, so the color list below can be padded.
        List<Vector3> vertices = originalMesh.GetVertices();
        List<int> triangles = originalMesh.GetTriangles();
        List<Vector3> normals = originalMesh.GetNormals();
        List<Color32> colors = originalMesh.GetColors();
        List<Vector2> uvs = originalMesh.GetUVs();

        // Perform the slice
        int originalVertexCount = originalMesh.vertexCount;
        int originalTriangleCount = triangles.Count / 3;

        int originalUVCount = uvs.Count;
        int originalVertexCount2 = vertices.Count;
        int originalColorCount = colors.Count;
        // Pads missing vertex colors with transparent black, so the color list has at least one
        // entry per vertex.
        var diff = originalVertexCount2 - originalColorCount;
        if (diff > 0) {
            // something just went wrong with the colors, create at least enough colorshs
            var clearColor = new Color32(0, 0, 0, 0);
            for (int i = originalColorCount; i < originalVertexCount2; i++) { colors.Add(clearColor); }
        }

        var hasMeshCenter = oldFoodInstance.IsConcaveMesh();

        // Slicer.SliceMesh reports vertex counts and the hull centre, and leaves the two pieces'
        // geometry in Slicer.sliceA and Slicer.sliceB, which are read right after.
        MeshSlicerOutput sliceMeshOutput = Slicer.SliceMesh(vertices, triangles, uvs, normals, colors,
            localStart, localEnd, xOrYIsMostSignificantProjection, isSphere, originalMeshBounds.min, originalMeshBounds.max,
            uvTopLeft, uvScale,
            oldFoodInstance.fillSliceHoles,
            oldFoodInstance.offsetSliceHoles,
            _centerOffsetSign,
            hasMeshCenter
        );

        // Either side failing IsInvalidCut returns a result with a null new instance, before
        // anything has been changed.
        if (IsInvalidCut(sliceMeshOutput.verticesACount, vertices.Count) || IsInvalidCut(sliceMeshOutput.verticesBCount, vertices.Count)) {
            return result;
        }

        Vector3 sliceMeshCenter = new Vector3(sliceMeshOutput.hullCenterX, sliceMeshOutput.hullCenterY, sliceMeshOutput.hullCenterZ);

        // Create build mesh A
        Mesh fooInstancemesh = BuildMesh(Slicer.sliceA, out var meshAOffset);
        // BuildMesh recentres each piece and returns the shift that was applied. The instance
        // transforms are corrected by these shifts further down.
        result.oldFoodInstanceOffset = meshAOffset;

        Mesh foodInstancemesh = BuildMesh(Slicer.sliceB, out var meshBOffset);
        result.newFoodInstanceOffset = meshBOffset;

        // Move attachments
        List<FoodInstance> leftFoodAttachments = null;
        List<FoodInstance> rightFoodAttachments = null;
        // Only the root instance sorts attachments into the shared side buffers. In recursive
        // calls for attachments these stay null.
        if (oldFoodInstance.rootFoodInstance == oldFoodInstance) {
            leftFoodAttachments = attachmentsSideA;
            rightFoodAttachments = attachmentsSideB;

            attachmentsSideA.Clear();
            attachmentsSideB.Clear();

            for (int i = 0; i < oldFoodInstance.foodAttachments.Count; i++) {
                var attachment = oldFoodInstance.foodAttachments[i];
                var attachmentFood = attachment.connectedPoint.ownerInstance;
                // Only attachments that have no game object of their own are cut or sorted here.
                if (attachmentFood.foodGameObject == null) {
                    attachmentFood.FetchTRS();
                    // The inverse of objectToRootLocalMatrix maps the cut from the root's local
                    // space into the attachment's local space.
                    var attachmentFoodWorldToLocal = attachmentFood.objectToRootLocalMatrix.inverse;

                    float d = 0.0f;

                    // Attachments flagged destroyOnCut are removed. Both result fields are nulled
                    // and d stays 0, so nothing is added to the side lists.
                    if (attachmentFood.destroyOnCut) {
                        attachmentResult.oldFoodInstance = null;
                        attachmentResult.newFoodInstance = null;
                        _foodManager.DestroyFoodInstance(attachmentFood, true);
                    } else if (attachmentFood.blueprint.TrashObject) {
                        attachmentResult.oldFoodInstance = attachmentFood;
                        attachmentResult.newFoodInstance = null;

                        var attachmentCenter = attachmentFood.displayMesh.bounds.center;
                        d = GetSide(attachmentFood.objectToRootLocalMatrix.MultiplyPoint3x4(attachmentCenter), localStart, localEnd);

                        // The start and end points are passed reversed here, compared with the
                        // other calls.
                        if (SliceTrashFood(attachmentFood, attachmentFoodWorldToLocal.MultiplyPoint3x4(localEnd), attachmentFoodWorldToLocal.MultiplyPoint3x4(localStart), attachmentFood.localToWorldMatrix)) {
                            attachmentResult.oldFoodInstance = null;
                        }
                    } else {
                        // Ordinary attachments are cut recursively with the same line, expressed
                        // in their local space. The side of each resulting piece is measured in
                        // the root's local space.
                        var localS = attachmentFoodWorldToLocal.MultiplyPoint3x4(localStart);
                        var localD = attachmentFoodWorldToLocal.MultiplyVector(localSliceDirection);

                        var inst1 = oldFoodInstance.transform.localToWorldMatrix;
                        var inst2 = oldFoodInstance.transform.localToWorldMatrix * attachmentFood.objectToRootLocalMatrix;

                        attachmentResult = this.MeshSlice(attachmentFood, localS, localD);

                        // The origin of the attachment's old piece, mapped into the root's local
                        // space, gives the side.
                        var cc = (oldFoodInstance.worldToLocalMatrix * attachmentResult.oldFoodInstance.localToWorldMatrix).MultiplyPoint3x4(Vector3.zero);

                        d = GetSide(cc, localStart, localEnd);

                        var dm = Mathf.Abs(d);
                        // Weak sign: the new piece's origin with its sign flipped is used if it
                        // lies further from the line.
                        if (dm < MIN_VALID_SIGN) {
                            if (attachmentResult.newFoodInstance != null) {

                                cc = (oldFoodInstance.worldToLocalMatrix * attachmentResult.newFoodInstance.localToWorldMatrix).MultiplyPoint3x4(Vector3.zero);
                                var ddd = -GetSide(cc, localStart, localEnd); ;
                                if (Mathf.Abs(ddd) > dm) {
                                    d = ddd;
                                }
                            }
                        }
                    }

                    // A positive d puts the attachment's old piece on side A and its new piece on
                    // side B. Otherwise the pieces go the other way.
                    if (d > 0f) {
                        if (attachmentResult.oldFoodInstance != null) { attachmentsSideA.Add(attachmentResult.oldFoodInstance); }
                        if (attachmentResult.newFoodInstance != null) { attachmentsSideB.Add(attachmentResult.newFoodInstance); }
                    } else {
                        if (attachmentResult.oldFoodInstance != null) { attachmentsSideB.Add(attachmentResult.oldFoodInstance); }
                        if (attachmentResult.newFoodInstance != null) { attachmentsSideA.Add(attachmentResult.newFoodInstance); }
                    }
                }
            }
        }

        // Trash attachments lose their own attachment lists before the sliced food's list is
        // emptied.
        for (int i = 0; i < oldFoodInstance.foodAttachments.Count; i++) {
            var attachment = oldFoodInstance.foodAttachments[i];
            var attachmentPoint = attachment.connectedPoint;
            var attachmentFood = attachmentPoint.ownerInstance;

            if (attachmentFood.blueprint.TrashObject) {
                attachmentFood.foodAttachments.Clear();
            }
        }

        // After the loops above, every attachment reference lives in the side lists. SliceHull
        // reattaches them to the correct piece.
        oldFoodInstance.foodAttachments.Clear();

        oldFoodInstance.UpdateDisplayMesh(fooInstancemesh);

        // Captures the pre-cut world placement. Both pieces start from it and are shifted by their
        // recentring offsets.
        Vector3 finalPos = instanceLocalToWorld.MultiplyPoint3x4(Vector3.zero);
        Quaternion finalRot = instanceLocalToWorld.rotation;
        Vector3 finalScale = instanceLocalToWorld.lossyScale;
        // Local recentring offsets converted to world vectors, scaled and rotated by the instance
        // matrix.
        Vector3 centerOffsetA = instanceLocalToWorld.MultiplyVector(result.oldFoodInstanceOffset);
        Vector3 centerOffsetB = instanceLocalToWorld.MultiplyVector(result.newFoodInstanceOffset);

        if (oldFoodInstance.foodGameObject != null) {
            // The mesh was shifted by the offset (minus its centre), so the object moves the
            // opposite way and the geometry stays put. For a piece centred at local x 0.2, the
            // offset is -0.2 and the object moves +0.2.
            oldFoodInstance.transform.position = finalPos - centerOffsetA;
            oldFoodInstance.FetchTRS();
        } else {
            // Instances without a game object have no transform, so the same correction is applied
            // to objectToRootLocalMatrix. The cached world matrices are then rebuilt from the
            // root.
            var positionDiff = -result.oldFoodInstanceOffset;

            oldFoodInstance.objectToRootLocalMatrix = oldFoodInstance.objectToRootLocalMatrix * Matrix4x4.Translate(positionDiff);

            oldFoodInstance.localToWorldMatrix = oldFoodInstance.rootFoodInstance.localToWorldMatrix * oldFoodInstance.objectToRootLocalMatrix;
            oldFoodInstance.worldToLocalMatrix = oldFoodInstance.localToWorldMatrix.inverse;
        }

        // Debug drawing of the reshaped piece's bounds for destroyOnCut food.
        if (oldFoodInstance.destroyOnCut) {
            Bounds newWorldBounds = fooInstancemesh.bounds;
            newWorldBounds.center = oldFoodInstance.localToWorldMatrix.MultiplyPoint3x4(newWorldBounds.center);
            newWorldBounds.size = oldFoodInstance.localToWorldMatrix.MultiplyVector(newWorldBounds.size);
            Utils.DrawBounds(newWorldBounds, Color.blue, 0f);
            Debug.DrawRay(oldFoodInstance.localToWorldMatrix.MultiplyPoint3x4(Vector3.zero), new Vector3(0f, 1f, 1f), Color.magenta);
        }

        // Creates the second piece from the original. It copies the interaction time, scale factor
        // and destroyOnCut flag.
        FoodInstance otherFoodInstance = _foodManager.CreateFoodInstance(oldFoodInstance);
        oldFoodInstance.lastInteractionTime = Game.time;
        otherFoodInstance.lastInteractionTime = Game.time;

        otherFoodInstance.scaleFactor = oldFoodInstance.scaleFactor;
        otherFoodInstance.destroyOnCut = oldFoodInstance.destroyOnCut;

        // When the blueprint has no hull data, the new piece starts with the old piece's hull
        // paths. SliceHull later replaces them with its half.
        if (oldFoodInstance.blueprint.HullData == null) {
            otherFoodInstance.UpdateHullPaths(oldFoodInstance.hullPaths);
        }

        // move fooInstance B
        if (oldFoodInstance.foodGameObject != null) {
            // A free-standing food gets its own game object at the pre-cut placement, shifted by
            // offset B.
            var food = _foodManager.CreateFood(otherFoodInstance);
            food.transform.SetPositionAndRotation(finalPos - centerOffsetB, finalRot);
            food.transform.localScale = finalScale;
            otherFoodInstance.FetchTRS();
        } else {
            // An attached piece has no game object, so it shares the root. Its matrix is the old
            // piece's matrix, which already holds -offsetA, shifted by offsetA - offsetB, giving a
            // total shift of -offsetB.
            otherFoodInstance.rootFoodInstance = oldFoodInstance.rootFoodInstance;

            var positionDiff = result.oldFoodInstanceOffset - result.newFoodInstanceOffset;

            otherFoodInstance.objectToRootLocalMatrix = oldFoodInstance.objectToRootLocalMatrix * Matrix4x4.Translate(positionDiff);

            otherFoodInstance.localToWorldMatrix = otherFoodInstance.rootFoodInstance.localToWorldMatrix * otherFoodInstance.objectToRootLocalMatrix;
            otherFoodInstance.worldToLocalMatrix = otherFoodInstance.localToWorldMatrix.inverse;
        }

        // The mesh is set only after the placement is in place.
        otherFoodInstance.UpdateDisplayMesh(foodInstancemesh);

        // The attachment lists are the shared buffers, or null when the sliced food is not its own
        // root.
        result.newFoodInstance = otherFoodInstance;
        result.oldFoodAttachments = leftFoodAttachments;
        result.newFoodAttachments = rightFoodAttachments;

        if (oldFoodInstance.destroyOnCut) {
            Bounds newWorldBounds = foodInstancemesh.bounds;
            newWorldBounds.center = result.newFoodInstance.localToWorldMatrix.MultiplyPoint3x4(newWorldBounds.center);
            newWorldBounds.size = result.newFoodInstance.localToWorldMatrix.MultiplyVector(newWorldBounds.size);
            Utils.DrawBounds(newWorldBounds, Color.green, 0f);
        }

        return result;
    }

    /// <summary>
    /// Builds a Mesh from one slice group and recentres it in XY. The returned offset is minus the
    /// old bounds centre, and its z is dropped.
    /// </summary>
    Mesh BuildMesh(SliceGroup sliceGroup, out Vector2 meshCenterOffset) {
        List<Vector3> vertices = sliceGroup.vertices;
        List<Vector2> uvs = sliceGroup.UVs;
        List<int> indices = sliceGroup.indices;
        List<Vector3> normals = sliceGroup.normals;
        List<Color32> colors = sliceGroup.vertexColors;

        Mesh meshA = new Mesh();

        // Mesh data is set only when the index count is a whole number of triangles. Otherwise the
        // mesh stays empty, its bounds centre is zero and the offset is zero.
        if (indices.Count % 3 == 0) { //3 points for each triangle
            meshA.SetVertices(vertices);
            meshA.SetUVs(0, uvs);

            meshA.SetNormals(normals);
            meshA.SetColors(colors);

            meshA.SetTriangles(indices, 0, true);
        }

        meshA.MarkDynamic();

        meshCenterOffset = Vector2.zero;
        // The implicit conversion to Vector2 drops z, so only x and y are recentred and the depth
        // is left as it is.
        meshCenterOffset = -meshA.bounds.center;

        // Shifts the slice group's own vertex list in place and then uploads it again.
        for (int i = 0; i < vertices.Count; i++) {
            Vector3 vertex = vertices[i];
            vertex.x += meshCenterOffset.x;
            vertex.y += meshCenterOffset.y;
            vertices[i] = vertex;
        }

        // Bounds are recalculated so the mesh bounds centre is now at the XY origin.
        meshA.SetVertices(vertices);
        meshA.RecalculateBounds();

        return meshA;
    }

    /// <summary>
    /// Output of the hull split: the closed outlines on each side of the line and the mean of the
    /// first outline on each side. A and B depend on the order of the hull vertices, not on which
    /// side of the line they lie.
    /// </summary>
    public struct HullPathSliceResult {
        public List<Vector2[]> hullPathsA;
        public List<Vector2[]> hullPathsB;
        public Vector2 hullPathsACenter;
        public Vector2 hullPathsBCenter;
    }

    /// <summary>
    /// Splits the food's stored hull paths along a local ray. Later passes would split side A again
    /// and merge the halves by the sign of their centres. The nbIter &gt; trapCounter test stops
    /// the loop, and with trapCounter at 0 only one pass runs.
    /// </summary>
    public HullPathSliceResult SliceHullPaths(FoodInstance foodInstance, Ray localRay) {
        // Set before any debug drawing, because the drawing helpers use this transform.
        _foodTrans = foodInstance.transform;

        List<Vector2[]> pathList = foodInstance.hullPaths;
        HullPathSliceResult oldHullPathSlicing = new HullPathSliceResult();

        Vector2 localStart = localRay.origin;
        Vector2 localEnd = localRay.origin + localRay.direction;

        int nbIter = 0;
        int trapCounter = 0;
        while (pathList.Count > 0) {
            var newHullPath = SliceHullPaths(pathList, localRay);
            if (oldHullPathSlicing.hullPathsA != null) {
                // se compara el lado izquierdo, solo si son iguales hay que combinarlo
                var aSide = GetSide(oldHullPathSlicing.hullPathsACenter, localStart, localEnd);
                var bSide = GetSide(newHullPath.hullPathsACenter, localStart, localEnd);

                // Same-signed centres on both passes mean A means the same side on both passes, so
                // B outlines are appended. Otherwise the halves are crossed over into the opposite
                // lists.
                if ((bSide * aSide) > 0) {
                    if (newHullPath.hullPathsA.Count > 0) {
                        oldHullPathSlicing.hullPathsA = newHullPath.hullPathsA;
                    }

                    if (oldHullPathSlicing.hullPathsB.Count > 0) {
                        oldHullPathSlicing.hullPathsB.AddRange(newHullPath.hullPathsB);
                    }
                } else {
                    if (newHullPath.hullPathsB.Count > 0) {
                        oldHullPathSlicing.hullPathsA.AddRange(newHullPath.hullPathsB);
                    }
                    if (newHullPath.hullPathsA.Count > 0) {
                        oldHullPathSlicing.hullPathsB.AddRange(newHullPath.hullPathsA);
                    }
                }
            } else {
                // The first pass simply becomes the result.
                oldHullPathSlicing = newHullPath;
            }

            // The next pass would split only the side A outlines from this pass.
            pathList = newHullPath.hullPathsA;
            nbIter++;

            if (nbIter > trapCounter) {
                break;
            }
        }

        return oldHullPathSlicing;
    }

    /// <summary>
    /// Walks each closed path vertex by vertex, splitting it into side A and side B outlines along
    /// the ray's line. At each sign change it adds the crossing point to both sides, so each side
    /// closes along the cut. Each side comes out as a single combined array.
    /// </summary>
    public HullPathSliceResult SliceHullPaths(List<Vector2[]> hullPaths, Ray ray) {
        List<Vector2[]> hullPathSideA = new List<Vector2[]>();
        List<Vector2[]> hullPathSideB = new List<Vector2[]>();

        if (debugSlicing) {
            Debug.DrawRay(_foodTrans.TransformPoint(ray.origin), _foodTrans.TransformDirection(ray.direction) * 100f, Color.magenta);
        }

        // Treats the ray as an infinite 2D line through origin and origin + direction.
        Vector2 localStart = ray.origin;
        Vector2 localEnd = localStart + (Vector2)ray.direction;

        Color sideAColor = Color.red;
        Color sideBColor = Color.green;
        // A collects vertices first, so side A is whichever side of the line the first vertex lies
        // on.
        bool isSideA = true;

        // Both vertex buffers are cleared at the start of every call.
        hullVertsA.Clear();
        hullVertsB.Clear();

        List<Vector2> currentHullPath = hullVertsA;

        for (int pathIndex = 0; pathIndex < hullPaths.Count; pathIndex++) {
            Vector2[] hullPath = hullPaths[pathIndex];

            // Starts from the last vertex, so the closing edge (last → first) is also tested for a
            // crossing.
            float side1P = GetSide(hullPath[hullPath.Length - 1], localStart, localEnd);
            int previousIndex = hullPath.Length - 1;

            for (int i = 0; i < hullPath.Length; i++) {
                // Example: square (-1,-1),(1,-1),(1,1),(-1,1) cut along x=0. A gets
                // (-1,-1),(0,-1),(0,1),(-1,1) and B gets (0,-1),(1,-1),(1,1),(0,1).
                float sideP = GetSide(hullPath[i], localStart, localEnd);

                if (debugSlicing) {
                    Debug.DrawRay(_foodTrans.TransformPoint(hullPath[i]), Vector3.forward * 0.1f, (sideP < 0) ? Color.yellow : Color.cyan);
                }

                // A vertex lying on the line takes the previous vertex's sign, so it cannot cause
                // a spurious crossing.
                if (Mathf.Abs(sideP) < 0.0001f) { sideP = side1P; }

                // A product below zero means this edge crosses the line. The current output
                // switches sides, and the crossing point is added to both outlines.
                if ((sideP * side1P) < 0) {
                    isSideA = !isSideA;
                    currentHullPath = isSideA ? hullVertsA : hullVertsB;

                    // Compute intersection
                    Vector2 slicePoint = FindSlicePoint(ray, hullPath[i], hullPath[previousIndex]);

                    // Sharing the crossing point makes both halves end and restart on the cut
                    // line.
                    hullVertsA.Add(slicePoint);
                    hullVertsB.Add(slicePoint);
                }

                // The vertex itself goes only to the side that is current after any switch.
                currentHullPath.Add(hullPath[i]);

                if (debugSlicing) {
                    Debug.DrawLine(_foodTrans.TransformPoint(hullPath[previousIndex]) + new Vector3(0f, 0f, 0.05f), _foodTrans.TransformPoint(hullPath[i]) + new Vector3(0f, 0f, 0.05f), isSideA ? sideAColor : sideBColor);
                }

                // Continue to next iteration
                side1P = sideP;
                // This vertex is the start of the next edge.
                previousIndex = i;
            }
        }

        // All paths end up as one array per side. This array is a copy, so the buffers can be
        // reused.
        hullPathSideA.Add(hullVertsA.ToArray());
        hullPathSideB.Add(hullVertsB.ToArray());

        if (hullPathSideA.Count == 0) {
            hullPathSideA = hullPathSideB;
            hullPathSideB = new List<Vector2[]>();
        }

        // Each centre is the average of the first outline on its side. In the square example, A's
        // centre is (-0.5, 0).
        var result = new HullPathSliceResult {
            hullPathsA = hullPathSideA,
            hullPathsB = hullPathSideB
        };

        result.hullPathsACenter = ComputeCenter(result.hullPathsA, sideAColor);
        result.hullPathsBCenter = ComputeCenter(result.hullPathsB, sideBColor);

        if (debugSlicing) {
            Debug.Break();
        }

        return result;
    }

    /// <summary>
    /// Averages the vertices of only the first path in the list, and returns zero for an empty
    /// list. The shared crossing points count like any other vertex.
    /// </summary>
    Vector2 ComputeCenter(List<Vector2[]> path, Color debugColor) {
        Vector2 result = Vector2.zero;
        if (path.Count > 0) {
            var maxCount = path[0].Length;

            for (int i = 0; i < maxCount; i++) {
                result += path[0][i];

                if (debugSlicing) {
                    Debug.DrawLine(
                        _foodTrans.TransformPoint(path[0][i]) + new Vector3(0f, 0, -0.5f),
                        _foodTrans.TransformPoint(path[0][(i + 1) % path[0].Length]) + new Vector3(0f, 0, -0.5f),
                        debugColor
                    );
                }
            }

            // The mean is taken over that one path's length, since only path[0] is summed.
            result /= maxCount;
        }

        return result;
    }

    /// <summary>
    /// Perpendicular distance from point to the ray's infinite line. Unity's Ray stores a unit
    /// direction, so the cross product's length is that distance.
    /// </summary>
    public static float DistanceToRay(Ray ray, Vector3 point) {
        return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
    }

    /// <summary>
    /// Finds where the ray's line crosses edge a–b. It tries a→b and then b→a, because
    /// RayToSegmentIntersection accepts only one edge orientation. If both fail, it returns the
    /// endpoint nearer the line.
    /// </summary>
    public Vector2 FindSlicePoint(Ray r, Vector2 a, Vector2 b) {
        Vector2 intersection;
        if (!RayToSegmentIntersection(r, a, b, out intersection)) {
            // preventive work: use the point that is closer to the ray

            if (!RayToSegmentIntersection(r, b, a, out intersection)) {
                if (SlicingTool.debugSlicing) {
                    Debug.DrawLine(_foodTrans.TransformPoint(a), _foodTrans.TransformPoint(b), Color.black);
                    Debug.DrawRay(_foodTrans.TransformPoint((Vector2)r.origin), -_foodTrans.TransformDirection((Vector2)r.direction) * 100f, Color.blue);

                    Debug.LogError("This shouldn't happen!!");
                }
                // Fallback: the edge endpoint closer to the cut line stands in for the crossing.
                return DistanceToRay(r, a) < DistanceToRay(r, b) ? a : b;
            }
        }

        return intersection;
    }

    /// <summary>
    /// 2D cross product of (point − rayA) and (rayB − rayA). It is positive for points to the right
    /// of A→B, negative on the left and zero on the line. Its size is the distance times |B − A|.
    /// Example: A (0,0), B (0,1) and point (1,0) give 1.
    /// </summary>
    public float GetSide(Vector2 point, Vector2 rayA, Vector2 rayB) {
        return (point.x - rayA.x) * (rayB.y - rayA.y) - (point.y - rayA.y) * (rayB.x - rayA.x);
    }

    /// <summary>
    /// Intersects the ray's 2D line with segment a–b. u is where the crossing lies along the
    /// segment (0 at a, 1 at b). Because t takes an absolute value divided by d, t has d's sign, so
    /// the t ≥ 0 test accepts only edges whose orientation gives d &gt; 0.
    /// </summary>
    public bool RayToSegmentIntersection(Ray ray, Vector2 a, Vector2 b, out Vector2 point) {
        point = Vector2.zero;

        var r = (Vector2)ray.origin;
        var s = (Vector2)ray.direction;

        // qmp goes from a to the ray origin, and q_p goes along the segment.
        var qmp = r - a;
        var q_p = b - a;

        // The ray direction turned a quarter turn. d is the segment's component along it, and d is
        // zero when the segment runs parallel to the ray.
        var normalRay = new Vector2(-s.y, s.x);
        var d = Vector2.Dot(q_p, normalRay);
        // A parallel segment never crosses, so false is returned and point stays zero.
        if (Mathf.Abs(d) < Mathf.Epsilon) {
            return false;
        }

        // Example: ray (0,0)→(0,1), segment a (1,-1), b (-1,-1). Then d = 2, t = 1 and u = 0.5, so
        // the point is (0,-1). Swapping a and b makes d = -2 and t = -1, and that orientation is
        // rejected.
        var t = Mathf.Abs(q_p.x * qmp.y - q_p.y * qmp.x) / d;
        var u = Vector2.Dot(qmp, normalRay) / d;

        if ((t >= 0) && (0 <= u) && (u <= 1)) {
            // Find slice point
            point = a + (b - a) * u;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true when the cut spans a larger share of the mesh's half-width than of its
    /// half-height. MeshSlice uses this to choose the UV projection axis. Example: start (0,0,0),
    /// end (1,0.2,0), extents (2,1). deltaX = 1/2 = 0.5 and deltaY = 0.2/1 = 0.2, so the result is
    /// true.
    /// </summary>
    bool ComputeMostSignificantProjection(Vector3 start, Vector3 end, Bounds originalMeshBounds) {
        Plane xPlane = new Plane(Vector3.up, Vector3.zero);
        Plane yPlane = new Plane(Vector3.right, Vector3.zero);

        var aX = ProjectPointToPlane(start, xPlane, Vector3.zero);
        var bX = ProjectPointToPlane(end, xPlane, Vector3.zero);

        var aY = ProjectPointToPlane(start, yPlane, Vector3.zero);
        var bY = ProjectPointToPlane(end, yPlane, Vector3.zero);

        // Projecting onto the plane with normal up removes y, so deltaX measures the cut's x and z
        // extent. The next line likewise removes x for deltaY.
        var deltaX = (aX - bX).magnitude / originalMeshBounds.extents.x;
        var deltaY = (bY - aY).magnitude / originalMeshBounds.extents.y;
        var xOrYIsMostSignificantProjection = deltaX > deltaY;
        return xOrYIsMostSignificantProjection;
    }

    /// <summary>
    /// Removes from point its component along the plane normal, measured from pointInPlane. The
    /// plane argument contributes only its normal.
    /// </summary>
    Vector3 ProjectPointToPlane(Vector3 point, Plane plane, Vector3 pointInPlane) {
        Vector3 dir = point - pointInPlane;
        float d = Vector3.Dot(dir, plane.normal);

        return (point - d * plane.normal);
    }
}
