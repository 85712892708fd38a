/*
 * An empty component: it declares no fields or methods.
 */
using UnityEngine;

namespace WelriTra
{
	public class TutorialPanel : MonoBehaviour
	{

	}
}
