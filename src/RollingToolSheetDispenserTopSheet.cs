/*
 * Shows one of four sheet variants on a dispenser sheet and passes its animation events to the
 * parent dispenser. SetActiveSheet enables only the matching sheet object and records the food
 * type for later queries. The event methods forward only when sendEvents is set, so only sheets
 * flagged that way report back.
 */
using System;
using UnityEngine;

[Serializable]
public class RollingToolSheetDispenserTopSheet : MonoBehaviour
{
	[Header("Sheets ")]
	public GameObject noriSheet;

	public GameObject leafSheet;

	public GameObject breadSheet;

	public GameObject tofuSheet;

	[Header("TopSheet ref")]
	public Transform sheetTransform;

	[Header("Animation")]
	public Animator animator;

	[Header("Events")]
	public bool sendEvents;

	private RollingToolSheetDispenser _sheetDispenser;

	private FoodType _currentFoodType;

	private void Start()
	{
		// Found in Start, so the events rely on Start having run.
		_sheetDispenser = GetComponentInParent<RollingToolSheetDispenser>();
	}

	public void SetActiveSheet(FoodType foodType)
	{
		switch (foodType)
		{
		case FoodType.LEAF_SHEET:
			noriSheet.SetActive(false);
			leafSheet.SetActive(true);
			breadSheet.SetActive(false);
			tofuSheet.SetActive(false);
			break;
		case FoodType.BREAD_SHEET:
			noriSheet.SetActive(false);
			leafSheet.SetActive(false);
			breadSheet.SetActive(true);
			tofuSheet.SetActive(false);
			break;
		case FoodType.TOFU_SHEETS:
			noriSheet.SetActive(false);
			leafSheet.SetActive(false);
			breadSheet.SetActive(false);
			tofuSheet.SetActive(true);
			break;
		// Any other food type falls back to the nori sheet.
		default:
			noriSheet.SetActive(true);
			leafSheet.SetActive(false);
			breadSheet.SetActive(false);
			tofuSheet.SetActive(false);
			break;
		}
		_currentFoodType = foodType;
	}

	public void SwitchStackComplete()
	{
		if (sendEvents)
		{
			_sheetDispenser.StackSwitched();
		}
	}

	public void AddToWorkSpaceComplete()
	{
		if (sendEvents)
		{
			_sheetDispenser.AddedToWorkStation();
		}
	}

	public void StartWave()
	{
		if (sendEvents)
		{
			_sheetDispenser.StartWave();
		}
	}

	public FoodType GetCurrentFoodType()
	{
		return _currentFoodType;
	}
}
