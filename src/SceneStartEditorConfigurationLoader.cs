/*
 * Component that only holds a reference to a scene start configuration.
 */
using UnityEngine;

public class SceneStartEditorConfigurationLoader : MonoBehaviour 
{
    public SceneStartEditorConfiguration startEditorConfiguration;

}
