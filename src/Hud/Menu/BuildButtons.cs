/*
 * Tool selector for build mode: picking track or semaphore tells GameGrid what to build and marks
 * the chosen button.
 */
using Game.Board.Build;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu {
    public class BuildButtons : MonoBehaviour {
        public GameGrid GameGrid;
        public Board.Colors Colors;

        public Button BuildTrackButton;
        public Button BuildSemaphoreButton;

        public void BuildTrack() {
            GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Track);
            // Disabling the chosen Button component stops repeat clicks. The other button is
            // re-enabled and its colour reset to white.
            BuildTrackButton.enabled = false;
            BuildSemaphoreButton.enabled = true;
            BuildTrackButton.GetComponent<Image>().color = Colors.SelectedButtonColor;
            BuildSemaphoreButton.GetComponent<Image>().color = Color.white;
        }

        public void BuildSemaphore() {
            GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Semaphore);
            BuildTrackButton.enabled = true;
            BuildSemaphoreButton.enabled = false;
            BuildTrackButton.GetComponent<Image>().color = Color.white;
            BuildSemaphoreButton.GetComponent<Image>().color = Colors.SelectedButtonColor;
        }
    }
}
