/*
 * Gathers the scene's character paths, standing positions and magic wall joint in one place so
 * other components can look them up.
 */
using UnityEngine;

public class PathManager : MonoBehaviour
{
    [Header("Paths")]
    public CharacterPath enterPath;
    public CharacterPath walkingToServingPath;
    public CharacterPath exitPath;
    public CharacterPath exitedPath;

    [Space]
    [Header("Positions")]
    public CharacterPosition fridgePosition;
    public CharacterPosition servingPosition;
    public CharacterPosition exitPosition;

    [Space]
    [Header("Magic Wall jJoint")]
    public Transform magicWallJoint;
}
