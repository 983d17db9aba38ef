/*
 * Copies the table material's _ColorTweak colour into the global shader property once at Start.
 */
using UnityEngine;

public class RenderingManager : MonoBehaviour
{
    public Material tableMaterial;

    private int _colorTweakID;

	private void Start ()
	{
	    _colorTweakID = Shader.PropertyToID("_ColorTweak");

        SetColorTweak();
    }

    private void SetColorTweak()
    {
        Shader.SetGlobalColor(_colorTweakID, tableMaterial.GetColor(_colorTweakID));
    }
}
