/*
 * Empty component that only forces a Button onto its GameObject through RequireComponent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tools
{
	[RequireComponent(typeof(Button))]
	public class ClickOnEscapeOrBack : MonoBehaviour
	{
	}
}
