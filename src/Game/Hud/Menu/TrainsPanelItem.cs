/*
 * Shows one train's reporting number, speed and next station in the trains list, and passes its
 * clicks to the owning panel's click handling.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Game.Hud.Menu
{
	public class TrainsPanelItem : MonoBehaviour
	{
		public TextMeshProUGUI ReportingNumber;
		public TextMeshProUGUI Destination;
		public TextMeshProUGUI Velocity;

		TrainsPanel trainsPanel;
		Train.Train train;

		public void Init(TrainsPanel trainsPanel)
		{
			this.trainsPanel = trainsPanel;
		}

		public void SetTrain(Train.Train train)
		{
			this.train = train;
			ReportingNumber.text = train.Schedule.ReportingNumber;
			// The speed is scaled by 3.6 and rounded to a whole number, so 25 shows as 90 kmph.
			Velocity.text = $"{train.CurrentVelocity * 3.6:0} kmph";

			if (train.NextStation() != null)
			{
				this.Destination.text = $"to {train.NextStation().Station.Name}";
			}
			else
			{
				this.Destination.text = string.Empty;
			}
		}

		public void Clear()
		{
			Destroy(gameObject);
		}

		[UsedImplicitly]
		public void OnClick()
		{
			trainsPanel.OnClick(train);
		}
	}
}
