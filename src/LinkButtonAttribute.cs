/*
 * Declares an empty property attribute that carries no data of its own.
 */
using UnityEngine;

public class LinkButtonAttribute : PropertyAttribute
{
}
