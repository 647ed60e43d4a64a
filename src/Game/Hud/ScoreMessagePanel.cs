/*
 * Shows queued score messages one at a time. When no message is shown, Update takes the next one,
 * sizes the panel to its text and fades it out over five seconds; once the queue is empty, it
 * hides the panel. Clicking the panel opens the detail panel for the message's train.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Game.Hud
{
	[RequireComponent(typeof(CanvasGroup))]
	public class ScoreMessagePanel : MonoBehaviour
	{
		public TextMeshProUGUI ScoreMessage;

		public DetailPanel DetailPanel;

		float animationStarted;

		Message displayedMessage;

		readonly Queue<Message> messagesToDisplay = new Queue<Message>();

		void Awake()
		{
		}

		void Update()
		{
			if (displayedMessage == null)
			{
				if (messagesToDisplay.Any())
				{
					displayedMessage = messagesToDisplay.Dequeue();
					ScoreMessage.text = displayedMessage.Text;
					ScoreMessage.ForceMeshUpdate();

					// The width is the text width plus 20, so text extents of 100 give a width of
					// 220.
					GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
						ScoreMessage.textBounds.extents.x * 2 + 20);

					animationStarted = UnityEngine.Time.realtimeSinceStartup;
				}
				else
				{
					Hide();
				}
			}
			else
			{
				Fade();
			}
		}

		void Fade()
		{
			const float animationDuration = 5f;
			var elapsedTime = UnityEngine.Time.realtimeSinceStartup - animationStarted;

			// After five seconds the message is dropped, and the next frame shows the next message
			// or hides the panel. At 2.5 seconds the alpha is 0.5.
			if (elapsedTime > animationDuration)
			{
				displayedMessage = null;
			}

			var canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = 1f - (elapsedTime / animationDuration);
			canvasGroup.blocksRaycasts = true;
			canvasGroup.interactable = true;
		}

		void Hide()
		{
			var group = GetComponent<CanvasGroup>();
			group.alpha = 0f;
			group.blocksRaycasts = false;
			group.interactable = false;
		}

		public void EnqueueMessage(Game.Train.Train train, string message)
		{
			messagesToDisplay.Enqueue(new Message(train, message));
		}

		public void ClearMessages()
		{
			messagesToDisplay.Clear();
		}

		class Message
		{
			public readonly Train.Train Train;

			[NotNull]
			public readonly string Text;

			public Message([NotNull] Train.Train train, [NotNull] string text)
			{
				// Only the text is checked; the train may be null, which OpenTrainDetail handles.
				if (text == null)
				{
					throw new ArgumentNullException(nameof(text));
				}

				Train = train;
				Text = text;
			}
		}

		[UsedImplicitly]
		public void OpenTrainDetail()
		{
			if (displayedMessage.Train == null)
			{
				return;
			}

			DetailPanel.ShowTrain(displayedMessage.Train);
		}
	}
}
