/*
 * Drives the frying sounds of the hot plate: gas loops, pan hum, oil and food sizzle, pan
 * movement, knob clicks and drop impacts. Gameplay calls set state such as gas level, oil added,
 * food moved and pan position, and LateUpdate turns that state into looping sources each frame,
 * gliding volumes toward their targets. The sizzles are timers that run from 1 down to 0, faster
 * at higher gas, and scale loudness. Loops update only when the last selected station was the hot
 * plate and the station manager has finished transitioning.
 */
using UnityEngine;

public class FryingPanAudioController : AudioController
{
    [Header("Settings")]
    public float foodInPanSizzleTimeSlowest = 20.0f;
    public float foodInPanSizzleTimeFastest = 10.0f;
    public float oilSizzleTimeSlowest = 12.0f;
    public float oilSizzleTimeFastest = 5.0f;

    private AudioHubRestaurant.Frying _audio;
    private FoodManager _foodManager;
    private StationManager _stationManager;
    private FryingTool _fryingTool;
    private FryingPan _fryingPan;
    private SASource _fryingPanLoopSource;
    private SASource _fryingPanMoveSource;
    private SASource _panMoveLoopSource;
    private SASource _foodInPanLoopSource;
    private SASource _oilInPanLoopSource;
    private SASource[] _gasLoopSources;

    private bool _isFryingStation;
    private bool _isTransitioning;
    private float _currentGasLevel;
    /// <summary>
    /// Index into gasLoops and _gasLoopSources, set by SetGasLevel.
    /// </summary>
    private int _currentGasLoopIndex;
    private float _smoothFryingPanLoopTargetVolume;
    private float _smoothFryingPanMoveTargetVolume;
    private float _smoothOilSizzleTargetVolume;
    private float _smoothAddFoodSizzleTargetVolume;
    /// <summary>
    /// Oil sizzle timer, set to 1 by AddOil and counted down to 0.
    /// </summary>
    private float _addOilT;
    /// <summary>
    /// Food sizzle timer, raised by adding, moving or shaking food.
    /// </summary>
    private float _addOrMoveFoodT;
    /// <summary>
    /// Countdown that holds back the sizzle after new food appears.
    /// </summary>
    private float _delayedAddFoodT;
    private int _currentFoodsInScene;
    /// <summary>
    /// Food count used for sizzle intensity; it lags behind additions by the delay.
    /// </summary>
    private int _delayedCurrentFoodsInScene;
    /// <summary>
    /// Play IDs of the last impact sounds; -1 means there is nothing to stop.
    /// </summary>
    private int _foodDroppedInPanHeavyID = -1;
    private int _foodDroppedInPanLightID = -1;
    private Vector3 _previousFryingPanPosition;
    private Vector3 _fryingPanPosition;

    private void Start()
    {
        _audio = AudioHub.restaurant.frying;
        _foodManager = Game.Instance.foodManager;
        _stationManager = Game.Instance.stationManager;
        _fryingTool = Game.Instance.toolManager.ToolTypeToTool(ToolType.FryingTool) as FryingTool;
        _fryingPan = _fryingTool.fryingPan;
        _stationManager.onStationSelect += OnChangeStation;

        // One source slot per gas loop, so each level keeps its own source.
        _gasLoopSources = new SASource[_audio.gasLoops.Length];
    }

    private void OnChangeStation()
    {
        // Marks a pending change so the gas start effect plays once the transition ends.
        _isTransitioning = true;
        if (_stationManager.station.type == StationType.HotPlate)
        {
            if (!_isFryingStation)
            {
                
            }
            _isFryingStation = true;
        }
        else
        {
            if (_isFryingStation)
            {
                
            }
            _isFryingStation = false;
        }
    }

    private void LateUpdate()
    {
        if (!_isFryingStation || _stationManager.IsTransitioning())
        {
            return;
        }

        // On the first frame after arriving, gas ignition plays once.
        if (!_stationManager.IsTransitioning() && _isTransitioning)
        {
            AudioManager.PlayEffect(_audio.gasStart);
            _isTransitioning = false;
        }

        // Each loop's source is passed back in and replaced by the returned one every frame.
        _gasLoopSources[_currentGasLoopIndex] = AudioManager.PlayLoop(_audio.gasLoops[_currentGasLoopIndex], _gasLoopSources[_currentGasLoopIndex]);

        // A Lerp by deltaTime covers a fraction of the gap each frame; the clamp keeps the hum
        // target at least 0.2 even with the gas off.
        _smoothFryingPanLoopTargetVolume = Mathf.Lerp(_smoothFryingPanLoopTargetVolume, Mathf.Clamp(_currentGasLevel, 0.2f, 1.0f), Time.deltaTime);
        _fryingPanLoopSource = AudioManager.PlayLoop(_audio.fryingPanLoop, _fryingPanLoopSource, 0.0f, _smoothFryingPanLoopTargetVolume);

        if (_addOilT > 0.0f)
        {
            // Drains over Lerp(12, 5, gas) seconds; at gas 0.5 that is 8.5 seconds.
            _addOilT -= Time.deltaTime / Mathf.Lerp(oilSizzleTimeSlowest, oilSizzleTimeFastest, _currentGasLevel);
            // The target is gas times the remaining timer, floored at 0.05.
            _smoothOilSizzleTargetVolume = Mathf.Lerp(_smoothOilSizzleTargetVolume, Mathf.Clamp(_currentGasLevel * _addOilT, 0.05f, 1.0f), 2 * Time.deltaTime);
            _oilInPanLoopSource = AudioManager.PlayLoop(_audio.oilInPanLoop, _oilInPanLoopSource, 0.0f, _smoothOilSizzleTargetVolume);
        }

        int _numFoodsInScene = _foodManager.sceneFoods.Count;
        // When there are more foods than before, a 0.5 s delay starts and the sizzle begins when
        // it runs out.
        if (_numFoodsInScene > _currentFoodsInScene)
        {
            _delayedAddFoodT = 0.5f;
            _currentFoodsInScene = _numFoodsInScene;
        }
        else if (_numFoodsInScene < _currentFoodsInScene)
        {
            // With fewer foods both counts update at once; with none left the food sizzle timer is
            // zeroed.
            _currentFoodsInScene = _numFoodsInScene;
            _delayedCurrentFoodsInScene = _numFoodsInScene;
            if (_numFoodsInScene == 0)
            {
                _addOrMoveFoodT = 0.0f;
                _currentFoodsInScene = 0;
                _delayedCurrentFoodsInScene = 0;
            }
        }
        if (_delayedAddFoodT > 0.0f)
        {
            _delayedAddFoodT -= Time.deltaTime;
            if (_delayedAddFoodT < 0.0f)
            {
                // If the food is gone by the end of the delay, no sizzle starts.
                if (_numFoodsInScene > 0)
                {
                    _addOrMoveFoodT = 1.0f;
                    _delayedCurrentFoodsInScene = _currentFoodsInScene;
                }
                else
                {
                    _delayedCurrentFoodsInScene = 0;
                }
            }
        }
        if (_addOrMoveFoodT > 0.0f)
        {
            // Drains over Lerp(20, 10, gas) seconds.
            _addOrMoveFoodT -= Time.deltaTime / Mathf.Lerp(foodInPanSizzleTimeSlowest, foodInPanSizzleTimeFastest, _currentGasLevel);
            // Each food adds 0.125 before the timer scales the sum. Example: gas 0.6 with two
            // foods gives 0.85 times the timer.
            float _fryingIntensity = (_currentGasLevel + (_delayedCurrentFoodsInScene * 1.0f / 4.0f) * 0.5f) * _addOrMoveFoodT;
            _smoothAddFoodSizzleTargetVolume = Mathf.Lerp(_smoothAddFoodSizzleTargetVolume, Mathf.Clamp(_fryingIntensity, 0.1f, 1.0f),  2 * Time.deltaTime);
            _smoothAddFoodSizzleTargetVolume = Mathf.Clamp01(_smoothAddFoodSizzleTargetVolume);
            _foodInPanLoopSource = AudioManager.PlayLoop(_audio.foodInPanLoop, _foodInPanLoopSource, 0.0f, _smoothAddFoodSizzleTargetVolume);
        }

        // Reacts only when the position from OnFryingPanMove differs from the last one handled.
        if (!Vector3Extensions.Approximately(_previousFryingPanPosition, _fryingPanPosition))
        {
            // Calculate pan noise volume based on movement speed
            Vector3 delta = _previousFryingPanPosition - _fryingPanPosition;
            // Distance since the last handled position times 100, so a step of 0.01 units reaches
            // full move volume.
            float _movementSpeed = delta.magnitude * 100;
            if (_movementSpeed > 0.1f)
            {
                _smoothFryingPanMoveTargetVolume = Mathf.Lerp(_smoothFryingPanMoveTargetVolume, Mathf.Clamp01(_movementSpeed), 10 * Time.deltaTime);
                _fryingPanMoveSource = AudioManager.PlayLoop(_audio.panMoveLoop, _fryingPanMoveSource, 0.0f, _smoothFryingPanMoveTargetVolume);
                if (_numFoodsInScene > 0)
                {
                    // Shaking the pan with food in it boosts the food sizzle in proportion to
                    // speed and food count, capped at 1.
                    _addOrMoveFoodT += _movementSpeed * _numFoodsInScene * Time.deltaTime;
                    _addOrMoveFoodT = Mathf.Clamp01(_addOrMoveFoodT);
                }
            }
            else if (_smoothFryingPanMoveTargetVolume > 0.0f)
            {
                // Slow moves fade the move volume target by 2 per second.
                _smoothFryingPanMoveTargetVolume -= Time.deltaTime * 2.0f;
            }
            _previousFryingPanPosition = _fryingPanPosition;
        }
    }

    public void AddOil()
    {
        _addOilT = 1.0f;
    }

    public void MoveFood()
    {
        _addOrMoveFoodT = 1.0f;
    }

    public void AddFoodImpact(SceneFood sceneFood)
    {
        Food food = sceneFood as Food;
        Vector3 _pos = food.transform.position;
        // Mass divided by 0.4, so masses above 0.08 count as heavy. Example: mass 0.1 gives force
        // 0.25, a heavy drop at volume 0.375.
        float _impactForce = food.foodRigidbody.mass / 0.4f;
        float _volume = Mathf.Clamp(_impactForce * 1.5f, 0.2f, 1.0f);
        if (_impactForce > 0.2f)
        {
            // Stops the previous heavy drop before the new one plays.
            if (_foodDroppedInPanHeavyID > -1)
            {
                SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_foodDroppedInPanHeavyID);
            }
            _foodDroppedInPanHeavyID = AudioManager.PlayEffect(_audio.foodDroppedInPanHeavy, _pos, _volume).PlayID;
        }
        else
        {
            if (_foodDroppedInPanLightID > -1)
            {
                SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_foodDroppedInPanLightID);
            }
            _foodDroppedInPanLightID = AudioManager.PlayEffect(_audio.foodDroppedInPanLight, _pos, _volume).PlayID;
        }
    }

    public void FirePanKnobTouchStart(STTouch touch)
    {
        AudioManager.PlayEffect(_audio.knobTouchStart, touch);
    }

    public void FirePanKnobTouchEnd(STTouch touch)
    {
        AudioManager.PlayEffect(_audio.knobTouchEnd, touch);
    }

    public void SetGasLevel(float level)
    {
        // Maps level to a loop index; level 0.4 gives round(1.2) = 1, and levels from 0 to 1 cover
        // indices 0 to 3.
        int _index = Mathf.RoundToInt(level * 3);
        if (_index != _currentGasLoopIndex)
        {
            // Clicks only when the step changes; each step rises two notes, and the click is
            // panned left.
            float _pitch = AudioManager.GetPitchFromNote(_index * 2);
            AudioManager.PlayEffect(_audio.knobIntensityLevelClick, -0.4f, 1.0f, _pitch);
        }
        _currentGasLoopIndex = _index;
        _currentGasLevel = level;
    }

    public void FryingPanTouchStart(STTouch touch)
    {
        AudioManager.PlayEffect(_audio.liftPan, touch);
    }

    public void OnFryingPanMove(Vector3 fryingPanPosition)
    {
        _fryingPanPosition = fryingPanPosition;
    }

    public void FryingPanTouchEnd(STTouch touch)
    {
        AudioManager.PlayEffect(_audio.dropPan, touch);
    }
}
