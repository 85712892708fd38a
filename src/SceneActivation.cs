/*
 * Shows or hides a scene's root objects as a group, driven by Loading. Awake records which listed
 * roots start active and hides them if Loading asks. Activate and Desactivate later touch only
 * those recorded roots, so roots that began inactive stay inactive.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneActivation : MonoBehaviour
{
	[SerializeField] bool _requirePlayerInfo;
	[SerializeField] bool _requireMap;

	public GameObject[] roots;

	List<GameObject> _rootsToTarget = new List<GameObject>();

	void Awake()
	{
		foreach (GameObject g in roots.WhereNonNull())
			if (g.activeSelf)
				_rootsToTarget.Add(g);

		if (Loading.ShouldDesactivateScene(_requirePlayerInfo, _requireMap))
			Desactivate();
	}

	public void Activate()
	{
		SceneSetActive(true);
	}

	public void Desactivate()
	{
		SceneSetActive(false);
	}

	public void SceneSetActive(bool active)
	{
		foreach (GameObject g in _rootsToTarget)
			if (g != null)
				g.SetActive(active);
	}
}
