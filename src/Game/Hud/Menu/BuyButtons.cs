/*
 * Puts the buy menu into platform mode: disables the platform button, shows it as selected and
 * tells the buy controller to buy platforms.
 */
using Game.Board;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu
{
	public class BuyButtons : MonoBehaviour
	{
		public Colors Colors;
		public Button BuyPlatformButton;
		public BuyController BuyController;

		public void BuyPlatform()
		{
			BuyPlatformButton.enabled = false;
			BuyPlatformButton.image.sprite = Colors.SelectedMenuButton;
			BuyController.SetTypeToBuy(BuyController.TypeToBuy.Platform);
		}
	}
}
