/*
 * Fills the research list once, on Awake, with one item for each research entry, giving each item
 * its entry and the shared controller; entries added later get no item.
 */
using UnityEngine;

namespace Game.Hud.Menu
{
	public class ResearchPanel : MonoBehaviour
	{
		public ResearchController ResearchController;
		public ResearchPanelItem ResearchPanelItemPrefab;
		public GameObject Content;

		void Awake()
		{
			foreach (var pair in ResearchController.ResearchProgress)
			{
				var researchPanelItem = Instantiate(ResearchPanelItemPrefab);
				researchPanelItem.transform.SetParent(Content.transform, false);
				researchPanelItem.SetResearchItem(pair.Value);
				researchPanelItem.ResearchController = ResearchController;
			}
		}
	}
}
