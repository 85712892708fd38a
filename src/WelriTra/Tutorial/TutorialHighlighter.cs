/*
 * A tutorial step action that, on Setup, gathers the renderers of one configured group of scene
 * objects and hands them to the scene's TutorialPlayer to highlight. The group comes from the
 * serialized enum, and Setup logs an error and returns before calling base.Setup when no
 * TutorialPlayer exists. GetHighlightPosition reports a world position for that same group,
 * falling back to the origin.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelriTra.Tutorial {
	public class TutorialHighlighter : TutorialStepAction {

		/// <summary>
		/// None matches no case in Setup, so a step set to None highlights nothing.
		/// </summary>
		[SerializeField] private HighlightTarget _highlightTarget;

		public enum HighlightTarget {
			None,
			EnemiesCountdowns,
			Spells,
			TeamSpeed,
			EnemySpells,
            Spike,
            Hole
		}

		/// <summary>
		/// Only the TeamSpeed case in Setup fills this list, so GetHighlightPosition needs Setup to
		/// run first for TeamSpeed.
		/// </summary>
		private List<Renderer> _renderersToHighlight;


		public override void Setup() {

			if(FindObjectOfType<TutorialPlayer>() == null) {
				Debug.LogError("No tutorial player object found by tutorial highlighter.");
				return;
			}

			base.Setup();

			switch(_highlightTarget) {
				case HighlightTarget.EnemiesCountdowns:
					foreach(var enemy in Game.Instance.LivingEnemies) {
						FindObjectOfType<TutorialPlayer>().HighlightObjects(enemy.CountDownNumberRenderers);
						foreach(var renderer in enemy.CountDownNumberRenderers) {
							// Besides being highlighted, each countdown renderer has its
							// AnimateTextColor component enabled when one is present.
							var animator = renderer.gameObject.GetComponent<AnimateTextColor>();
							if(animator != null) {
								animator.enabled = true;
							}
						}
					}
					break;
				case HighlightTarget.EnemySpells:
					foreach(var enemy in Game.Instance.LivingEnemies) {
						FindObjectOfType<TutorialPlayer>().HighlightObjects(enemy.SpellLogosRedenrers);
					}
					break;
				case HighlightTarget.Spells:
					var spells = FindObjectsOfType<SpellOrb>();
					foreach(var spell in spells) {
						FindObjectOfType<TutorialPlayer>().HighlightObject(spell.GetComponent<SpriteRenderer>());
					}
					break;
				case HighlightTarget.TeamSpeed:
					_renderersToHighlight = FindObjectOfType<TutorialSceneReferences>().TeamSpeed;
					foreach(var renderer in _renderersToHighlight) {
						FindObjectOfType<TutorialPlayer>().HighlightObject(renderer);
					}
					break;
                // Spike and Hole both scan every Monument and highlight the first child
                // SpriteRenderer of those whose ActionType matches: Damage for Spike, Hole for
                // Hole.
                case HighlightTarget.Spike:
                    Monument[] spikeMonuments = FindObjectsOfType<Monument>();
                    foreach (var m in spikeMonuments)
                    {
                        if (m.ActionType == Monument.Action.Damage)
                        {
                            FindObjectOfType<TutorialPlayer>().HighlightObject(m.GetComponentInChildren<SpriteRenderer>());
                        }
                    }
                    break;
                case HighlightTarget.Hole:
                    var holeMonuments = FindObjectsOfType<Monument>();
                    foreach (var m in holeMonuments)
                    {
                        if (m.ActionType == Monument.Action.Hole)
                        {
                            FindObjectOfType<TutorialPlayer>().HighlightObject(m.GetComponentInChildren<SpriteRenderer>());
                        }
                    }
                    break;
			}
		}

		public override void SetDown() {

		}

		/// <summary>
		/// The enemy cases use the first living enemy, Spells uses the first SpellOrb found, and
		/// TeamSpeed uses the first stored renderer. Spike, Hole and None all return Vector3.zero.
		/// </summary>
		public Vector3 GetHighlightPosition() {
			switch(_highlightTarget) {
				case HighlightTarget.EnemiesCountdowns:
				case HighlightTarget.EnemySpells:
					return Game.Instance.LivingEnemies[0].transform.position;
				case HighlightTarget.Spells:
					return FindObjectOfType<SpellOrb>().transform.position;
				case HighlightTarget.TeamSpeed:
					return _renderersToHighlight[0].transform.position;
			}

			return Vector3.zero;
		}

	}
}
