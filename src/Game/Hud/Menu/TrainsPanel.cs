/*
 * Lists trains in two sections: trains waiting at a semaphore that still have a next station, and
 * trains standing at the station of their first scheduled visit. Each section has one item per
 * reporting number. Every frame, Update reconciles both dictionaries with the train controller,
 * shows a placeholder text for any empty section and advances the click detector. Item clicks go
 * through DoubleClickDetector, which turns them into TrainClicked (detail panel) or
 * TrainDoubleClicked (detail panel plus camera focus).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Train;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Hud.Menu
{
	public class TrainsPanel : MonoBehaviour
	{
		public TrainController TrainController;
		public CameraController CameraController;
		public DetailPanel DetailPanel;
		public TrainsPanelItem TrainsPanelItem;
		public TextMeshProUGUI AtSemaphoreZeroText;
		public GameObject AtSemaphoreContent;
		public TextMeshProUGUI JustArrivedZeroText;
		public GameObject JustArriveContent;

		readonly Dictionary<string, TrainsPanelItem> atSemaphoreTrains = new Dictionary<string, TrainsPanelItem>();
		readonly Dictionary<string, TrainsPanelItem> justArrivedTrains = new Dictionary<string, TrainsPanelItem>();
		readonly List<string> nonUpdatedAtSemaphoreTrains = new List<string>();
		readonly List<string> nonUpdatedArrivedTrains = new List<string>();
		readonly DoubleClickDetector doubleClickDetector;

		public TrainsPanel()
		{
			doubleClickDetector = new DoubleClickDetector(this);
		}

		/// <summary>
		/// Keeps both lists in sync each frame; a train can appear in both, so each list keeps its
		/// own pending keys and loses an item only when its train left that list.
		/// </summary>
		void Update()
		{
			nonUpdatedAtSemaphoreTrains.Clear();
			nonUpdatedArrivedTrains.Clear();
			nonUpdatedAtSemaphoreTrains.AddRange(atSemaphoreTrains.Keys);
			nonUpdatedArrivedTrains.AddRange(justArrivedTrains.Keys);

			TrainsAtSemaphore().ForEach(train =>
			{
				CheckOrCreate(train, atSemaphoreTrains, AtSemaphoreContent);
				nonUpdatedAtSemaphoreTrains.Remove(train.Schedule.ReportingNumber);
			});
			JustArrivedTrains().ForEach(train =>
			{
				CheckOrCreate(train, justArrivedTrains, JustArriveContent);
				nonUpdatedArrivedTrains.Remove(train.Schedule.ReportingNumber);
			});

			AtSemaphoreZeroText.gameObject.SetActive(!TrainsAtSemaphore().Any());
			JustArrivedZeroText.gameObject.SetActive(!JustArrivedTrains().Any());

			nonUpdatedAtSemaphoreTrains.ForEach(i =>
			{
				if (atSemaphoreTrains.ContainsKey(i))
				{
					atSemaphoreTrains[i].Clear();
					atSemaphoreTrains.Remove(i);
				}
			});
			nonUpdatedArrivedTrains.ForEach(i =>
			{
				if (justArrivedTrains.ContainsKey(i))
				{
					justArrivedTrains[i].Clear();
					justArrivedTrains.Remove(i);
				}
			});

			doubleClickDetector.Update();
		}

		void CheckOrCreate(Train.Train train, Dictionary<string, TrainsPanelItem> shownTrains, GameObject contentPanel)
		{
			// A newly created item is filled by SetTrain on the next frame, once its reporting
			// number is already in the dictionary.
			if (shownTrains.ContainsKey(train.Schedule.ReportingNumber))
			{
				shownTrains[train.Schedule.ReportingNumber].SetTrain(train);
			}
			else
			{
				var trainPanelItem = Instantiate(TrainsPanelItem);
				trainPanelItem.Init(this);
				trainPanelItem.transform.SetParent(contentPanel.transform, false);
				shownTrains.Add(train.Schedule.ReportingNumber, trainPanelItem);
			}
		}

		IEnumerable<Train.Train> TrainsAtSemaphore()
		{
			return TrainController.Trains.Where(train =>
				train.StopReasons.Contains(StopReason.Semaphore) && train.NextStation() != null && !train.AdHoc);
		}

		IEnumerable<Train.Train> JustArrivedTrains()
		{
			// A train counts as just arrived when its head is on a track that belongs to the
			// station of the first visit in its schedule.
			return TrainController.Trains.Where(train =>
				train.Schedule.Visits.Count > 0 && train.Head is Railroad.Track &&
				((Railroad.Track) train.Head).Station == train.Schedule.Visits.First().Station);
		}

		public void OnClick(Train.Train train)
		{
			doubleClickDetector.ButtonClicked(train);
		}

		public void TrainClicked(Train.Train train)
		{
			DetailPanel.ShowTrain(train);
		}

		public void TrainDoubleClicked(Train.Train train)
		{
			DetailPanel.ShowTrain(train);
			CameraController.FocusCameraToObjects(train.OccupiedNodes);
		}

		/// <summary>
		/// Holds back a single click until DOUBLE_CLICK_INTERVAL has passed, so a second click on
		/// the same train within that time becomes a double click instead.
		/// </summary>
		class DoubleClickDetector
		{
			TrainsPanel trainsPanel;
			const float DOUBLE_CLICK_INTERVAL = 0.5f;

			Train.Train lastTrain;
			float lastClick;

			public DoubleClickDetector(TrainsPanel trainsPanel)
			{
				this.trainsPanel = trainsPanel;
			}

			/// <summary>
			/// Called only from TrainsPanel.Update, so a pending click is resolved only while the
			/// panel updates. Example: a click at 10.0 s is still waiting at 10.3 s; at 10.6 s
			/// TrainClicked fires and the pending train is cleared.
			/// </summary>
			public void Update()
			{
				if (lastTrain == null)
				{
					return;
				}

				if (lastClick + DOUBLE_CLICK_INTERVAL >= UnityEngine.Time.realtimeSinceStartup)
				{
					return;
				}

				trainsPanel.TrainClicked(lastTrain);
				lastTrain = null;
			}

			/// <summary>
			/// A click on a different train first reports the pending train as a single click and
			/// then starts a new wait. A second click on the pending train reports a double click,
			/// with no single click before it.
			/// </summary>
			public void ButtonClicked(Train.Train train)
			{
				if (lastTrain == null)
				{
					lastTrain = train;
					lastClick = UnityEngine.Time.realtimeSinceStartup;
				}
				else if (lastTrain != train)
				{
					trainsPanel.TrainClicked(lastTrain);
					lastTrain = train;
					lastClick = UnityEngine.Time.realtimeSinceStartup;
				}
				else
				{
					trainsPanel.TrainDoubleClicked(train);
					lastTrain = null;
				}
			}
		}
	}
}
