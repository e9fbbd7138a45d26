/*
 * An empty ScriptableObject type that holds no fields or behavior.
 */
using UnityEngine;

public class UpdateConfig : ScriptableObject
{
}
