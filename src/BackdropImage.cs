/*
 * Shows one of a set of backdrop textures on this object's renderer, placed in front of a followed
 * transform. Init copies the material, shuffles the texture order once and shows the first
 * texture. NextBackdrop then steps through that shuffled order and wraps at the end.
 */
using UnityEngine;

public class BackdropImage : MonoBehaviour
{
    [Header("References")]
    public Texture2D[] backdropTextures;
    public Material backdropMaterial;
    public Transform followTransform;

    public float followDepthOffset = 1.8f;

    private GameObject _gameObject;
    private Renderer _renderer;
    private Material _matInstance;
    private int _MainTexID;
    private int[] _backdropIndexes;
    private int _currentBackdropIndex = -1;

    public void Init()
    {
        _gameObject = gameObject;
        _renderer = GetComponent<Renderer>();
        // Works on a copy, so swapping textures leaves the backdropMaterial asset unchanged.
        _matInstance = new Material(backdropMaterial);
        _renderer.sharedMaterial = _matInstance;
        _MainTexID = Shader.PropertyToID("_MainTex");

        _backdropIndexes = new int[backdropTextures.Length];
        for(int i = 0; i < _backdropIndexes.Length; i++){
            _backdropIndexes[i] = i;
        }
        // The order is shuffled once per Init: with three textures, for example, the cycle might
        // run 2, 0, 1, 2, 0, 1.
        Utils.ShuffleArray(_backdropIndexes);

        NextBackdrop();
    }

    public void Enable (bool enable)
    {
        _gameObject.SetActive(enable);
    }

    public void UpdateTransform()
    {
        transform.position = followTransform.position + (followTransform.forward * followDepthOffset);
        transform.rotation = followTransform.rotation;
    }

    public void NextBackdrop ()
    {
        // The index starts at -1, so the call from Init lands on 0. backdropTextures must be
        // non-empty, because a zero length makes the modulo divide by zero.
        _currentBackdropIndex = (_currentBackdropIndex + 1) % backdropTextures.Length;
        _matInstance.SetTexture(_MainTexID, backdropTextures[_backdropIndexes[_currentBackdropIndex]]);
    }

    public Texture2D GetCurrentBackdrop ()
    {
        return backdropTextures[_backdropIndexes[_currentBackdropIndex]];
    }
}
