/*
 * Shows the score text and keeps a log of score messages. A message can be recorded in the log,
 * queued on the message panel for display, or both; Resume joins the log with newlines.
 */
using System.Collections.Generic;
using Game.Train;
using TMPro;
using UnityEngine;

namespace Game.Hud
{
	public class ScoreInfo : MonoBehaviour
	{
		public TextMeshProUGUI ScoreText;

		public ScoreMessagePanel ScoreMessagePanel;

		int score;

		int lastTimeInSeconds;

		readonly List<string> messages = new List<string>();

		public string Resume => string.Join("\n", messages.ToArray());

		public string Text
		{
			set { ScoreText.text = value; }
		}

		void Awake()
		{
		}

		/// <summary>
		/// Clears the log and the panel's pending queue; a message already on screen keeps fading
		/// out.
		/// </summary>
		public void ClearMessages()
		{
			messages.Clear();
			ScoreMessagePanel.ClearMessages();
		}

		public void Enable()
		{
			// Needs a CanvasGroup on this object; visibility and input are set through it, and the
			// object is also activated or deactivated.
			var group = GetComponent<CanvasGroup>();
			group.alpha = 1f;
			group.blocksRaycasts = true;
			group.interactable = true;
			gameObject.SetActive(true);
		}

		public void Disable()
		{
			var group = GetComponent<CanvasGroup>();
			group.alpha = 0f;
			group.blocksRaycasts = false;
			group.interactable = false;
			gameObject.SetActive(false);
		}

		public void DisplayAndAddMessage(Game.Train.Train train, string message)
		{
			messages.Add(message);
			ScoreMessagePanel.EnqueueMessage(train, message);
		}

		public void AddMessage(Game.Train.Train train, string message)
		{
			messages.Add(message);
		}

		public void DisplayMessage(Game.Train.Train train, string message)
		{
			ScoreMessagePanel.EnqueueMessage(train, message);
		}
	}
}
