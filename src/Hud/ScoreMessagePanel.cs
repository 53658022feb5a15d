/*
 * Shows queued score messages one at a time. When nothing is displayed, Update takes the next
 * message, sizes the panel to the text width and fades it out over 5 real-time seconds; with an
 * empty queue it keeps the panel hidden. Each Message carries an optional train, which
 * OpenTrainDetail hands to DetailPanel while that message is on screen. realtimeSinceStartup is
 * unaffected by Time.timeScale, so the fade runs at the same pace when the game is paused or sped
 * up.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Game.Hud
{
    public class ScoreMessagePanel : MonoBehaviour
    {
        public TextMeshProUGUI ScoreMessage;
        public DetailPanel DetailPanel;

        readonly Queue<Message> messagesToDisplay = new Queue<Message>();

        float animationStarted;
        Message displayedMessage;

        void Awake()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (displayedMessage != null)
            {
                Fade();
            }
            else
            {
                if (messagesToDisplay.Any())
                {
                    displayedMessage = messagesToDisplay.Dequeue();
                    ScoreMessage.text = displayedMessage.Text;
                    ScoreMessage.ForceMeshUpdate();
                    // ForceMeshUpdate rebuilds the text so textBounds match the new string. The
                    // width is the full text width plus 20 units of padding.
                    GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ScoreMessage.textBounds.extents.x * 2 + 20);
                    animationStarted = UnityEngine.Time.realtimeSinceStartup;
                }
                else
                {
                    Hide();
                }
            }
        }

        private void Fade()
        {
            const float animationTime = 5;
            float pass = UnityEngine.Time.realtimeSinceStartup - animationStarted;
            if (pass > animationTime)
            {
                // Clearing the message lets the next frame's Update dequeue the next message or
                // hide the panel.
                displayedMessage = null;
            }
            var cg = GetComponent<CanvasGroup>();
            cg.alpha = 1 - pass / animationTime;
            cg.blocksRaycasts = true;
            cg.interactable = true;
        }

        public void Hide()
        {
            var cg = GetComponent<CanvasGroup>();
            cg.alpha = 0;
            cg.blocksRaycasts = false;
            cg.interactable = false;
        }

        public void EnqueueMessage(Train.Train train, string message)
        {
            messagesToDisplay.Enqueue(new Message(train, message));
        }

        public void ClearMessages()
        {
            // Drops only queued messages; the one already displayed keeps fading.
            messagesToDisplay.Clear();
        }

        public void OpenTrainDetail()
        {
            // Nothing opens between messages, when displayedMessage is null.
            if (displayedMessage == null || displayedMessage.Train == null)
                return;
            DetailPanel.ShowTrain(displayedMessage.Train);
        }
    }

    /// <summary>
    /// Pairs a message text with the train it concerns.
    /// </summary>
    internal class Message
    {
        internal readonly Train.Train Train;
        [NotNull]
        internal readonly string Text;

        public Message([NotNull] Train.Train train, [NotNull] string text)
        {
            // Only the text is checked; train may be null, as with time penalty messages.
            if (text == null) throw new System.ArgumentNullException("text");
            Train = train;
            Text = text;
        }
    }
}
