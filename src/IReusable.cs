/*
 * Declares retain counting (Retain, Unretain, GetRetainCount) plus a hook run before recycling.
 */
using UnityEngine;

public interface IReusable
{
	void PrepareForRecycle();
	void Unretain();
	void Retain();
	int GetRetainCount();
}
