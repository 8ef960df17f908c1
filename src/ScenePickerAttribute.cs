/*
 * Field-only marker property attribute carrying no data.
 */
using System;

[AttributeUsage( AttributeTargets.Field)]
public class ScenePickerAttribute : UnityEngine.PropertyAttribute
{
}
