/*
 * Marker PropertyAttribute with no members that carries no data of its own.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute { }
