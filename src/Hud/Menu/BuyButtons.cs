/*
 * Buy-mode toolbar with a single tool: choosing platform disables and tints its button and tells
 * BuyController to buy platforms.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu {
    public class BuyButtons : MonoBehaviour {
        public Board.Colors Colors;
        public Button BuyPlatformButton;
        public BuyController BuyController;

        public void BuyPlatform() {
            BuyPlatformButton.enabled = false;
            BuyPlatformButton.GetComponent<Image>().color = Colors.SelectedButtonColor;

            BuyController.SetTypeToBuy(BuyController.TypeToBuy.Platform);
        }
    }
}
