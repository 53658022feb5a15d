/*
 * Main Build and Buy toggle buttons. Each click first hides both secondary panels. Clicking the
 * active mode's button returns to the default mode; clicking the other button opens its panel,
 * switches mode and selects the first tool. ChangeMode turns off the previous mode in
 * GameController and recolours the buttons. Update enables both buttons only when the current
 * level allows building.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu {
    public class GameButtons : MonoBehaviour {
        private enum GameMode {
            Default,
            Build,
            Buy
        }

        public GameController GameController;
        public LevelController LevelController;
        public Board.Colors Colors;

        public Button BuyButton;
        public Button BuildButton;

        public CanvasGroup BuyButtonsPanel;
        public CanvasGroup BuildButtonsPanel;

        public BuildButtons BuildButtons;
        public BuyButtons BuyButtons;

        private GameMode activeMode;
        private bool buildMode;
        private bool buyMode;

        private void Update() {
            // This reads CurrentLevel every frame, so a level must be loaded while this menu is
            // enabled.
            var interactable = LevelController.CurrentLevel.IsBuildingEnabled;
            BuildButton.interactable = interactable;
            BuyButton.interactable = interactable;
        }


        public void BuildClicked() {
            DeactivateAll();

            if (activeMode == GameMode.Build) {
                ChangeMode(GameMode.Default);
                return;
            }

            ActivateSecondaryMenu(BuildButtonsPanel);
            // ChangeMode has to run before BuildModeOn. Leaving buy mode calls BuyModeOff, which
            // sets routing and normal time, so running it afterwards would undo build mode.
            ChangeMode(GameMode.Build);
            GameController.BuildModeOn();
            BuildButtons.BuildTrack();
        }


        public void BuyClicked() {
            DeactivateAll();

            if (activeMode == GameMode.Buy) {
                ChangeMode(GameMode.Default);
                return;
            }

            ActivateSecondaryMenu(BuyButtonsPanel);
            ChangeMode(GameMode.Buy);
            GameController.BuyModeOn();
            BuyButtons.BuyPlatform();
        }

        private void DeactivateAll() {
            DeactivateSecondaryMenu(BuildButtonsPanel);
            DeactivateSecondaryMenu(BuyButtonsPanel);
        }

        /// <summary>
        /// Leaving Default needs no call. Only a Build or Buy target gets its button tinted.
        /// </summary>
        private void ChangeMode(GameMode newMode) {
            switch (activeMode) {
                case GameMode.Build:
                    GameController.BuildModeOff();
                    BuildButton.image.color = Color.white;
                    break;
                case GameMode.Buy:
                    GameController.BuyModeOff();
                    BuyButton.image.color = Color.white;
                    break;
                case GameMode.Default:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (newMode) {
                case GameMode.Build:
                    BuildButton.image.color = Colors.SelectedButtonColor;
                    break;
                case GameMode.Buy:
                    BuyButton.image.color = Colors.SelectedButtonColor;
                    break;
                default:
                    break;
            }

            activeMode = newMode;
        }

        private void ActivateSecondaryMenu(CanvasGroup canvasGroup) {
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;
        }

        private void DeactivateSecondaryMenu(CanvasGroup canvasGroup) {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }
    }
}
