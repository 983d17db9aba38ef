/*
 * An asset that picks a Resources texture path by device filter, checking high, then medium, then
 * default. The texture is loaded lazily on the first GetTexture call and cached.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

[CreateAssetMenu]
public class ProxyTexture : ScriptableObject
{
	public DeviceLockFilter highResFilter;
	public DeviceLockFilter mediumResFilter;
	public string highResTexture;
	public string mediumResTexture;
	[FormerlySerializedAs("DefaultResTexture")]
	public string defaultResTexture;

	private Texture2D _texture;
	
	public Texture2D GetTexture()
	{
		if (_texture == null)
		{
			this.Load();
		}

		return _texture;
	}

	public void Load()
	{
		// An unassigned filter counts as not passed.
		if (highResFilter != null && highResFilter.Passed)
		{
			_texture = Resources.Load<Texture2D>(highResTexture);
		}
		else if (mediumResFilter != null && mediumResFilter.Passed)
		{
			_texture = Resources.Load<Texture2D>(mediumResTexture);
		}
		else
		{
			_texture = Resources.Load<Texture2D>(defaultResTexture);
		}
	}

	public void Unload()
	{
		if (_texture != null)
		{
			Resources.UnloadAsset(_texture);
		}
	}
}
