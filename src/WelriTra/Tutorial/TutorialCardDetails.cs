/*
 * Tutorial step that shows the scene's card-details panel with the step's localised text in Setup
 * and hides it in SetDown. Setup must run first, because it stores the panel reference that
 * SetDown uses.
 */
using UnityEngine.UI;

namespace WelriTra.Tutorial
{
	public class TutorialCardDetails : TutorialStepAction
	{
		private Image detailsPanel;

		public override void Setup()
		{
			base.Setup();

			detailsPanel = UnityEngine.Object.FindObjectOfType<TutorialSceneReferences>().CardDetailsPanel;
			detailsPanel.gameObject.SetActive(true);

			detailsPanel.GetComponentInChildren<Text>().text = Localisation.GetFormattedText(_step.TextKey);
		}

		public override void SetDown()
		{
			detailsPanel.gameObject.SetActive(false);
		}
	}
}
