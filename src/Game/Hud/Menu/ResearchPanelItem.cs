/*
 * Shows one research entry and refreshes its title, description, point count and progress slider
 * from the entry every frame; the button starts that research.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu
{
	public class ResearchPanelItem : MonoBehaviour
	{
		public TextMeshProUGUI Title;

		public TextMeshProUGUI Description;

		public TextMeshProUGUI ProgressText;

		public Slider Slider;

		public Button ResearchButton;

		public ResearchController ResearchController;

		ResearchController.ResearchItem item;

		public void SetResearchItem(ResearchController.ResearchItem researchItemValue)
		{
			item = researchItemValue;
		}

		void Update()
		{
			// Nothing is drawn until the owning panel assigns an entry.
			if (item == null)
			{
				return;
			}

			Title.text = item.Title;
			Description.text = item.Description;
			ProgressText.text = $"{item.Points} / {item.PointsNeeded}";
			Slider.minValue = 0;
			Slider.maxValue = item.PointsNeeded;
			Slider.value = item.Points;

			// While this entry is the current research, the button is disabled and its first
			// child's label reads Done or In progress. Otherwise the button is enabled and reads
			// Research.
			if (ResearchController.CurrentResearch != null &&
			    ResearchController.CurrentResearch.Research == item.Research)
			{
				ResearchButton.enabled = false;
				ResearchButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text =
					item.IsFinished() ? "Done" : "In progress";
			}
			else
			{
				ResearchButton.enabled = true;
				ResearchButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "Research";
			}
		}

		[JetBrains.Annotations.UsedImplicitly]
		public void ReseachButtonClicked()
		{
			ResearchController.StartResearch(item.Research);
		}
	}
}
