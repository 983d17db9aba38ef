/*
 * Generic parameterless factory delegate that creates and returns a T.
 */
using UnityEngine;

public delegate T InitReusableDelegate<T>();
