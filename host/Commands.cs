// The host's part: typed mouse, key and button input, frames of 1/60 s, and what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Railroad;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Turns one typed line into simulated input or a printout. Run cleans and splits the line, and
    /// Execute dispatches on the first word. Most input commands then advance the engine by whole
    /// frames so the game sees the input; hold and release do not.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// One engine step of 1/60 s. The wait command turns seconds into a count of these steps,
        /// so 0.5 s becomes 0.5 / (1/60) = 30 frames.
        /// </summary>
        private const float Frame = 1 / 60f;

        /// <summary>
        /// The wired object graph built by Scene; every lookup by name, node or panel goes through
        /// it.
        /// </summary>
        private readonly Scene scene;

        public Commands(Scene scene)
        {
            this.scene = scene;
        }

        public void Run(string line)
        {
            // Text after the first '#' is dropped. The rest is split on whitespace with empty
            // entries removed, so "  key  space # jump" becomes the two words "key" and "space".
            var hash = line.IndexOf('#');
            var words = (hash < 0 ? line : line.Substring(0, hash)).Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
            // A blank or comment-only line does nothing and prints nothing, not even the echo.
            if (words.Length == 0)
            {
                return;
            }

            // The echo shows the normalised words joined by single spaces, not the raw line.
            Console.WriteLine("> " + string.Join(" ", words));
            // Any exception except OutOfMemoryException is printed, and the caller's read loop
            // carries on with the next line. This covers a missing word, an unparsable number, or
            // a First with no match.
            try
            {
                Execute(words);
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                Console.WriteLine("Error: " + e);
            }
        }

        private void Execute(string[] words)
        {
            // The words after the command, rejoined with single spaces, so runs of spaces
            // collapse; button, load and nodes use this form.
            var argument = string.Join(" ", words.Skip(1));
            switch (words[0])
            {
                case "wait":
                    // Seconds are rounded to the nearest frame count. "wait 0.01" gives 0.6, which
                    // rounds to 1 frame; "wait 0" rounds to 0, but Math.Max still runs one frame.
                    var frames = (int) Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / Frame);
                    for (var i = 0; i < Math.Max(frames, 1); i++)
                    {
                        Engine.RunFrame(Frame);
                    }

                    break;
                case "point":
                    Point(words);
                    break;
                case "click":
                    var buttons = new[] { "left", "right", "middle" };
                    // The mouse buttons map to 0 for left, 1 for right and 2 for middle; with no
                    // second word the left button (0) is used.
                    Input.ReleaseMouseButton(words.Length > 1 ? Array.IndexOf(buttons, words[1]) : 0);
                    Engine.RunFrame(Frame);
                    break;
                case "key":
                    // Press, one frame, release, one frame: the key is down for exactly one frame
                    // and is seen released on the next.
                    Input.PressKey(Key(words[1]));
                    Engine.RunFrame(Frame);
                    Input.ReleaseKey(Key(words[1]));
                    Engine.RunFrame(Frame);
                    break;
                case "hold":
                    // Hold and release change the key state without running a frame, so a
                    // following wait is what lets the game see the change.
                    Input.PressKey(Key(words[1]));
                    break;
                case "release":
                    Input.ReleaseKey(Key(words[1]));
                    break;
                case "scroll":
                    Input.Scroll(float.Parse(words[1], CultureInfo.InvariantCulture));
                    Engine.RunFrame(Frame);
                    break;
                case "button":
                    ClickButton(argument);
                    break;
                case "load":
                    scene.LevelController.LoadLevel(argument);
                    break;
                case "reload":
                    // a script reload drops the listeners with the old scripts
                    EventManager.Clear();
                    // Both reload hooks run back to back in the same frame, only after the
                    // listeners have been cleared.
                    scene.GameController.OnBeforeAssemblyReload();
                    scene.GameController.OnAfterAssemblyReload();
                    break;
                case "show":
                    Show();
                    break;
                case "trains":
                    Trains();
                    break;
                case "nodes":
                    Nodes(argument);
                    break;
                default:
                    Console.WriteLine("Unknown command: " + words[0]);
                    break;
            }
        }

        /// <summary>
        /// Key names match KeyCode members without regard to case, so "space" gives KeyCode.Space;
        /// an unknown name throws and Run prints the error.
        /// </summary>
        private static KeyCode Key(string name)
        {
            return (KeyCode) Enum.Parse(typeof(KeyCode), name, true);
        }

        /// <summary>
        /// Moves the mouse over a train, a grid cell, a world x/z point or a named node, then runs
        /// one frame.
        /// </summary>
        private void Point(string[] words)
        {
            Vector3 target;
            // Order matters here. "train" and "cell" are tested first, so "point train 12" is a
            // train even though it has three words. Any other three-word line is read as
            // coordinates, and everything else as a node with a one-word name.
            if (words[1] == "train")
            {
                // A reporting number may contain spaces, so all words after "train" are rejoined
                // before comparing. First throws when no train matches.
                var train = scene.GameBoard.GetComponentsInChildren<BoardTrain>().First(t => t.Train.Schedule.ReportingNumber == string.Join(" ", words.Skip(2)));
                var mesh = train.GetComponentInChildren<MeshCollider>();
                // Adds the centre of the mesh's own bounds to the collider object's world
                // position.
                target = mesh.transform.position + mesh.sharedMesh.bounds.center;
            }
            else if (words[1] == "cell")
            {
                int row = int.Parse(words[2]), column = int.Parse(words[3]);
                target = BoxCenter(scene.GameGrid.GetGridCell(row, column));
            }
            else if (words.Length == 3)
            {
                // World x and z on the ground plane at y = 0.
                target = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), 0, float.Parse(words[2], CultureInfo.InvariantCulture));
            }
            else
            {
                var node = scene.GameBoard.Nodes.First(n => n.Name == words[1]);
                // The node's board object is cast to Component so that BoxCenter can look for its
                // collider.
                target = BoxCenter((Component) node.GetBoardNode());
            }

            // Camera.main finds the camera that Scene tags "MainCamera".
            var screen = Camera.main.WorldToScreenPoint(target);
            Input.MoveMouse(screen);
            Engine.RunFrame(Frame);
            // Prints whole pixels and flags any point left of, below, right of or above the
            // screen's pixel size.
            Console.WriteLine($"mouse at {screen.x:0} {screen.y:0}{(screen.x < 0 || screen.y < 0 || screen.x > Screen.width || screen.y > Screen.height ? " (off the screen)" : "")}");
        }

        private static Vector3 BoxCenter(Component boardObject)
        {
            // Takes the first BoxCollider on the object or its children and adds the collider's
            // centre offset to its transform position.
            var box = boardObject.GetComponentInChildren<BoxCollider>();
            return box.transform.position + box.center;
        }

        /// <summary>
        /// Checks run in order and only the first failure is printed; the click happens only when
        /// every check passes.
        /// </summary>
        private void ClickButton(string name)
        {
            Button button;
            if (!scene.Buttons.TryGetValue(name, out button))
            {
                // Lists every name that Scene registered, so a typo shows the valid choices.
                Console.WriteLine("No button " + name + "; there are " + string.Join(", ", scene.Buttons.Keys));
            }
            else if (!button.gameObject.activeInHierarchy)
            {
                Console.WriteLine("Button " + name + " is not shown");
            }
            else if (!button.enabled || button.GetComponent<Graphic>() is { enabled: false })
            {
                Console.WriteLine("Button " + name + " is not enabled");
            }
            else if (!button.IsInteractable())
            {
                Console.WriteLine("Button " + name + " is not interactable");
            }
            else
            {
                // Calls the listeners added by Scene.Register directly, with no pointer events,
                // and then runs one frame.
                button.onClick.Invoke();
                Engine.RunFrame(Frame);
            }
        }

        /// <summary>
        /// Prints the HUD as text, each part only while it is visible.
        /// </summary>
        private void Show()
        {
            var level = scene.LevelController.CurrentLevel;
            Console.WriteLine("level: " + (level == null ? "none" : level.Name));
            // The speed factor is the game's time step over the frame's time; a step of 0.5
            // against 1/60 s prints x30.
            Console.WriteLine($"clock: {scene.TimeInfo.timeText.text} x{Game.Time.TimeController.GetTimeDelta() / Time.deltaTime:0}");
            if (scene.Score.gameObject.activeInHierarchy)
            {
                Console.WriteLine("score: " + scene.Score.ScoreText.text);
            }

            Console.WriteLine(scene.TimetableInfo.GetComponentInChildren<TextMeshProUGUI>().text);
            if (scene.ModalDialog.IsEnabled())
            {
                // Each newline gains eight spaces so that continuation lines line up under the
                // text after "dialog: ".
                Console.WriteLine("dialog: " + scene.ModalDialog.Text.text.Replace("\n", "\n        "));
                // Continue is always listed; Skip is listed only while its own object is active,
                // with its current label.
                Console.WriteLine("dialog buttons: [Continue]" + (scene.ModalDialog.SkipButton.gameObject.activeSelf ? " [Skip: " + scene.ModalDialog.SkipButtonText.text + "]" : ""));
            }

            // The first BoardDialog under the board, or null when the board has none.
            var boardDialog = scene.GameBoard.GetComponentInChildren<BoardDialog>();
            if (boardDialog != null)
            {
                var at = boardDialog.transform.position;
                Console.WriteLine($"board dialog at {at.x:0} {at.z:0}: " + boardDialog.GetComponentInChildren<TextMeshPro>().text.Replace("\n", "\n        "));
            }

            if (Shown(scene.TrainInfo))
            {
                var info = scene.TrainInfo;
                Console.WriteLine($"train details: {info.trainName.text}, {info.velocity.text}, {info.stop.text}");
                Lines(info.destinations);
                if (info.convertInfo.enabled)
                {
                    Console.WriteLine("  " + info.convertInfo.text);
                }

                Console.WriteLine("  Detach " + (info.detach.IsInteractable() ? "possible" : "not possible"));
            }

            if (Shown(scene.ContractDetails))
            {
                var details = scene.ContractDetails;
                Console.WriteLine($"contract details: {details.ContractName.text}, {details.TrainTypeText.text}, {details.MaxSpeedText.text}");
                Lines(details.destinations);
                if (details.RunTrainPanel.activeSelf)
                {
                    // Track buttons are found in the registry by their "Track" prefix, and only
                    // active ones are listed. Those that are not interactable are marked "(not
                    // bought)".
                    var tracks = scene.Buttons.Where(b => b.Key.StartsWith("Track") && b.Value.gameObject.activeSelf);
                    Console.WriteLine("  spawn from: " + string.Join(" ", tracks.Select(b => b.Key + (b.Value.interactable ? "" : "(not bought)"))));
                }
            }

            if (Shown(scene.ContractInfo))
            {
                Console.WriteLine("contract info: " + scene.ContractInfo.ContractName.text);
            }

            if (Shown(scene.ScoreMessagePanel))
            {
                Console.WriteLine("score message: " + scene.ScoreMessagePanel.ScoreMessage.text);
            }
        }

        private static bool Shown(Component panel)
        {
            // A panel that is active but has alpha 0, as set by Scene.Hidden, counts as not shown.
            // Each panel passed here has a CanvasGroup that Scene added.
            return panel.gameObject.activeInHierarchy && panel.GetComponent<CanvasGroup>().alpha > 0;
        }

        private static void Lines(GameObject destinations)
        {
            // One output line per Destination row, with its texts joined by two spaces in
            // hierarchy order: the destination, then the time.
            foreach (var line in destinations.transform.GetComponentsInChildren<Game.Hud.Destination>())
            {
                var texts = line.GetComponentsInChildren<TextMeshProUGUI>();
                Console.WriteLine("  " + string.Join("  ", texts.Select(text => text.text)));
            }
        }

        private void Trains()
        {
            foreach (var boardTrain in scene.GameBoard.GetComponentsInChildren<BoardTrain>())
            {
                var train = boardTrain.Train;
                // Multiplying by 3.6 turns metres per second into km/h, so 25 prints as 90. The ?.
                // prints an empty name when the train has no head.
                Console.WriteLine($"{train.Schedule.ReportingNumber}: {train.Head?.Name} at {train.HeadPosition:0.0}, {train.CurrentVelocity * 3.6:0} km/h, {train.Direction}, stop reasons: {string.Join(" ", train.StopReasons)}");
            }
        }

        private void Nodes(string text)
        {
            // Case-sensitive substring match on the name; a bare "nodes" passes an empty string,
            // which matches every node. Results are sorted by name.
            foreach (var node in scene.GameBoard.Nodes.Where(n => n.Name.Contains(text)).OrderBy(n => n.Name))
            {
                string state = "";
                // Only tracks, semaphores and auto blocks add a state; any other node prints just
                // its allocation and whether it is active.
                switch (node.GetBoardNode())
                {
                    case BoardTrack track:
                        state = ", " + track.State;
                        break;
                    case BoardSemaphore semaphore:
                        // "not acting" is appended only when IsActing is false.
                        state = $", {semaphore.State}, facing {semaphore.Semaphore.Direction}{(semaphore.Semaphore.IsActing ? "" : ", not acting")}";
                        break;
                    case BoardAutoBlock autoBlock:
                        state = ", " + autoBlock.State;
                        break;
                }

                Console.WriteLine($"{node.Name}: {node.AllocationState}, {(node.Active ? "active" : "not active")}{state}");
            }
        }
    }
}
