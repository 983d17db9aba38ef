/*
 * Drives a rendered chair by copying three named joints, every late tick, from one of three
 * animated chairs chosen by character ID. After a switch it blends from the previous chair over
 * one second. SwitchChair picks the source and starts the blend, RemoveFromChair clears it, and
 * copying happens only while both a source chair and a character are set.
 */
using UnityEngine;

public class ServingChair : MasterBehaviour
{
	#region ----------------FIELDS----------------
	[Header("Rendered Chair")]
	public Transform renderedChair;
	[Header("Animated Chair")]
	public Animator chairCharachter_a;
	public Animator chairCharachter_b;
	public Animator chairCharachter_c;

	[System.NonSerialized]
	private Character _usingCharacter;

	[System.NonSerialized]
	private Transform _oldChair;

	[System.NonSerialized]
	private Transform _activeChair;

	private float _transition;

	/// <summary>
	/// These joint names are searched under the active, previous and rendered chairs every frame.
	/// </summary>
	string[] _syncingTransforms = new string[]{"chairBase_JNT", "chairSeat_JNT", "chairTop_CTR"};
	#endregion

	#region ---- Chair ---- 
	public bool IsSyncedToCharacter()
	{
		return _usingCharacter != null;
	}

	/// <summary>
	/// Returns null for any other character ID.
	/// </summary>
	public Animator GetAnimator(Character character)
	{
		switch(character.characterID)
		{
		case Character.CharacterID.Character_A:
			return chairCharachter_a;
		case Character.CharacterID.Character_B:
			return chairCharachter_b;
		case Character.CharacterID.Character_C:
			return chairCharachter_c;
		}
			
		return null;
	}

	/// <summary>
	/// With crossFade false, the transition starts at 1, so the old chair is ignored at once. An
	/// unlisted ID keeps the current chair but still records the character.
	/// </summary>
	public void SwitchChair(Character character, bool crossFade = true)
	{
		_oldChair = _activeChair;
		_transition = crossFade ? 0f : 1f;

		switch(character.characterID)
		{
		case Character.CharacterID.Character_A:
			_activeChair = chairCharachter_a.transform;
			break;
		case Character.CharacterID.Character_B:
			_activeChair = chairCharachter_b.transform;
			break;
		case Character.CharacterID.Character_C:
			_activeChair = chairCharachter_c.transform;
			break;
		}
		_usingCharacter = character;
	}

	/// <summary>
	/// Only clears the chair when the given character is the one now using it.
	/// </summary>
	public void RemoveFromChair(Character character)
	{
		if (character == _usingCharacter)
		{
			_activeChair = null;
			_usingCharacter = null;
		}
	}
	#endregion

	public override void LateTick ()
	{
		// The blend weight reaches 1 one second after a switch; at 0.5 seconds, the joints sit
		// halfway between the two chairs.
		_transition = Mathf.MoveTowards(_transition, 1f, Time.deltaTime);

		if (_activeChair != null && _usingCharacter != null)
		{
			for(int i=0; i < _syncingTransforms.Length; i++)
			{
				var searchName = _syncingTransforms[i];
				Vector3 targetPosition;
				Quaternion targetRotation;

				var relevantNewChildTransform = _activeChair.FindRecursively(searchName);

				if (_transition < 1f && _oldChair != null)
				{
					var relevantOldChildTransform = _oldChair.FindRecursively(searchName);
					targetPosition = Vector3.Lerp(relevantOldChildTransform.position, relevantNewChildTransform.position, _transition);
					targetRotation = Quaternion.Lerp(relevantOldChildTransform.rotation, relevantNewChildTransform.rotation, _transition);
				}
				else
				{
					targetPosition = relevantNewChildTransform.position;
					targetRotation = relevantNewChildTransform.rotation;
				}

				var targetTransform = renderedChair.FindRecursively(searchName);
				targetTransform.SetPositionAndRotation(targetPosition, targetRotation);
			}
		}
	}
}
