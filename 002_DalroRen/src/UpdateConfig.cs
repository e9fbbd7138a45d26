/*
 * An empty ScriptableObject type that holds no fields or behavior.
 */
using UnityEngine;
using UnityEditor;

public class UpdateConfig : ScriptableObject
{
}
