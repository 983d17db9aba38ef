/*
 * Holds one spline per character ID and refreshes all three each Tick. It answers position, facing
 * and distance-stepping queries on the spline that matches a given character.
 */
using UnityEngine;
using PlaygroundSplines;

public class CharacterPath : MasterBehaviour
{
    public PlaygroundSpline splinePath_characterA;
    public PlaygroundSpline splinePath_characterB;
    public PlaygroundSpline splinePath_characterC;

    public override void Tick()
    {
        base.Tick();

        splinePath_characterA.UpdateSpline();
        splinePath_characterB.UpdateSpline();
        splinePath_characterC.UpdateSpline();
    }

    private PlaygroundSpline GetSpline(Character character)
    {
        switch (character.characterID) {
            case Character.CharacterID.Character_A:
                return splinePath_characterA;
            case Character.CharacterID.Character_B:
                return splinePath_characterB;
            case Character.CharacterID.Character_C:
                return splinePath_characterC;
        }
        // Other IDs return null, and the query methods below use the result without checking it.
        return null;
    }

    public float GetNextTbyLenght(Character character, float start, float lenght, float steplenght = 0.0005f)
    {
        PlaygroundSpline spline = GetSpline(character);

        Vector3 startPosition = spline.GetPoint(start);
        Vector3 previousPointPosition = startPosition;

        float distance = 0f;
        // Walks forward from start in steps of steplenght, summing the chord lengths between
        // sampled points. It returns the first t at which the sum reaches lenght, or at which t
        // reaches 1. For example, if each step moves 0.01 units, a lenght of 0.05 takes five steps
        // and returns start + 0.0025.
        float t = start;
        while(distance < lenght && t < 1f) {
            t += steplenght;
            Vector3 currentPointPosition = spline.GetPoint(t);

            distance += Vector3.Distance(currentPointPosition, previousPointPosition);
            previousPointPosition = currentPointPosition;
        }

        return t;
    }

    public Vector3 GetPosition(Character character, float time)
    {
        PlaygroundSpline spline = GetSpline(character);
        return spline.GetPoint(time);
    }

    public Quaternion GetRotation(Character character, float time)
    {
        PlaygroundSpline spline = GetSpline(character);
        // Turns the forward axis onto the spline tangent by the shortest rotation, so roll around
        // that direction is not controlled separately.
        return Quaternion.FromToRotation(Vector3.forward, spline.GetDirection(time));
    }
}
