/*
 * Marker attribute for fields; it carries no data of its own.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public sealed class PercentageAttribute : PropertyAttribute
{
}
