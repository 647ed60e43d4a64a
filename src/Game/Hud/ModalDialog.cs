/*
 * Shows a blocking dialog with a title, text, a Continue button and an optional Skip button, and
 * pauses game time while it is open. The public ShowModalDialog overloads set the button labels
 * and actions. The private overload then hides the detail panel if asked, stops time only if no
 * dialog is already showing, and displays the text. ContinueClicked and SkipClicked close the
 * dialog, resume time and run their action once.
 */
using System;
using Game.Time;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
	public class ModalDialog : MonoBehaviour
	{
		public GameController GameController;
		public TimeController TimeController;
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI ContentText;
		public Button SkipButton;
		public TextMeshProUGUI SkipButtonText;
		public TextMeshProUGUI ContinueButtonText;
		public Action ContinueAction;
		public Action SkipAction;

		private void Awake()
		{
			Disable();
		}

		public void Enable(string title, string txt)
		{
			gameObject.SetActive(true);
			TitleText.text = title;
			ContentText.text = txt;
		}

		public void Disable()
		{
			gameObject.SetActive(false);
		}

		public bool IsEnabled()
		{
			return gameObject.activeSelf;
		}

		public void ShowModalDialog(string title, string text, Action continueAction)
		{
			ContinueButtonText.text = "Continue";
			ContinueAction = continueAction;
			SkipButton.gameObject.SetActive(false);
			ShowModalDialog(title, text, true);
		}

		public void ShowModalDialog(string title, string text,
			string continueText, Action continueAction,
			string skipText = null, Action skipAction = null,
			bool hideDetailPanel = true)
		{
			ContinueButtonText.text = continueText;
			ContinueAction = continueAction;
			// An empty or null skip text hides Skip and leaves SkipAction as it was.
			var skipButtonActive = !string.IsNullOrEmpty(skipText);
			SkipButton.gameObject.SetActive(skipButtonActive);
			if (skipButtonActive)
			{
				SkipButtonText.text = skipText;
				SkipAction = skipAction;
			}

			ShowModalDialog(title, text, hideDetailPanel);
		}

		private void ShowModalDialog(string title, string text, bool hideDetailPanel)
		{
			if (hideDetailPanel)
			{
				GameController.HideDetailPanel();
			}

			// Time is stopped only when the dialog was hidden, so replacing the text of an open
			// dialog does not stop time a second time.
			if (!IsEnabled())
			{
				TimeController.StopTime();
			}
			Enable(title, text);
		}

		public void ShowModalDialog(string title, string text)
		{
			// Resolves to the Action overload with no action, so Continue just closes the dialog.
			ShowModalDialog(title, text, null);
		}

		public void ContinueClicked()
		{
			Debug.Log("Modal Continue clicked");
			// Disabled and time resumed before the action runs, so the action can open another
			// dialog that stops time again, and a level it loads starts at normal speed.
			Disable();
			TimeController.ResumeTime();

			if (ContinueAction != null)
			{
				// Cleared before the call, so an action that opens another dialog keeps that
				// dialog's ContinueAction.
				var continueAction = ContinueAction;
				ContinueAction = null;
				continueAction.Invoke();
			}
		}

		/// <summary>
		/// Follows the same order as ContinueClicked: close, resume time, then clear the action and
		/// run it.
		/// </summary>
		public void SkipClicked()
		{
			Debug.Log("Modal Skip clicked");
			Disable();
			TimeController.ResumeTime();

			if (SkipAction != null)
			{
				var skipAction = SkipAction;
				SkipAction = null;
				skipAction.Invoke();
			}
		}
	}
}
