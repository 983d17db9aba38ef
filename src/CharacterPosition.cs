/*
 * Returns the transform marking where a given character stands, and can keep this object at a
 * fixed offset from the path manager's magic wall joint. Setup records the offset from the joint,
 * and each Tick reapplies it when keepMagicWallOffset is set, so Setup must run before Tick.
 */
using UnityEngine;

public class CharacterPosition : MasterBehaviour {
    [Header("Positions")]
    public Transform position_characterA;
    public Transform position_characterB;
    public Transform position_characterC;

    [Header("Keep magic wall offset")]
    public bool keepMagicWallOffset;
    private Transform _magicWallJoint;
    private Vector3 _magicWallOffset;

    public Transform GetPosistion(Character character)
    {
        switch (character.characterID) {
            case Character.CharacterID.Character_A:
                return position_characterA;
            case Character.CharacterID.Character_B:
                return position_characterB;
            case Character.CharacterID.Character_C:
                return position_characterC;
        }
        return null;
    }

    public override void Setup()
    {
        base.Setup();

        PathManager pathManager = Game.Instance.pathManager;
        _magicWallJoint = pathManager.magicWallJoint;
        // Captured once, so the offset reflects the layout at the moment Setup runs.
        _magicWallOffset = transform.position - _magicWallJoint.position;
    }

    public override void Tick()
    {
        base.Tick();

        if (keepMagicWallOffset) {
            transform.position = _magicWallJoint.position + _magicWallOffset;
        }
    }
}
