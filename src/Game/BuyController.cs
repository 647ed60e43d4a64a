/*
 * Runs the buy mode for stations and auto blocks on the board. SwitchToBuyMode marks the nodes
 * that may be bought. BuyNode charges the wallet and queues the bought node and its East and West
 * neighbours. SwitchFromBuyMode clears the highlights, turns off the preview station signs and
 * sets the queued nodes Active. The three lists are shared state across these calls, so purchases
 * take effect only when buy mode is left. Only the list of bought stations is saved and loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Game.Score;
using UnityEngine;

namespace Game
{
	public class BuyController : MonoBehaviour
	{
		public GameBoard GameBoard;
		public CryptoCurrencyWallet CryptoCurrencyWallet;

		/// <summary>
		/// Can hold the same station more than once, because each bought track adds its station
		/// again. Pricing counts it with Distinct.
		/// </summary>
		private List<Station> boughtStations = new List<Station>();
		private readonly List<Node> activatedNodes = new List<Node>();
		/// <summary>
		/// Holds the signs that buy mode turned on only for preview, so SwitchFromBuyMode can turn
		/// them off again.
		/// </summary>
		private readonly List<StationSign> possibleSigns = new List<StationSign>();

		private TypeToBuy typeToBuy;

		public void SwitchToBuyMode()
		{
			// The list is emptied without activating anything, so nodes bought but still queued
			// from an earlier session are dropped here.
			activatedNodes.Clear();
			switch (typeToBuy)
			{
				case TypeToBuy.Platform:
					// Each node gets one of three outcomes: marked as buyable station track,
					// marked as buyable auto block, or hidden.
					GameBoard.Nodes.ForEach(node =>
					{
						if (node is Track track && CanBeBoughtAsStation(track))
						{
							track.GetBoardNode().PossibleToBuy();

							// Signs that were already on are not recorded, so leaving buy mode
							// does not turn them off.
							if (!track.Station.StationSign.SignEnabled)
							{
								track.Station.StationSign.SignEnabled = true;
								possibleSigns.Add(track.Station.StationSign);
							}

							if (track.East.GetBoardNode() != null)
							{
								track.East.GetBoardNode().PossibleToBuy();
							}

							if (track.West.GetBoardNode() != null)
							{
								track.West.GetBoardNode().PossibleToBuy();
							}
						}
						else if (node is AutoBlock autoBlock && CanBeBoughtAsAutoBlock(autoBlock))
						{
							autoBlock.GetBoardNode().PossibleToBuy();

							if (autoBlock.East.GetBoardNode() != null)
							{
								autoBlock.East.GetBoardNode().PossibleToBuy();
							}

							if (autoBlock.West.GetBoardNode() != null)
							{
								autoBlock.West.GetBoardNode().PossibleToBuy();
							}
						}
						else
						{
							if (node.GetBoardNode() != null)
							{
								node.GetBoardNode().Hide();
							}
						}
					});
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// An auto block qualifies only if it is inactive and is among the connection values
		/// between a bought station and its topology neighbours.
		/// </summary>
		private bool CanBeBoughtAsAutoBlock(AutoBlock autoBlock)
		{
			if (autoBlock == null || autoBlock.Active)
			{
				return false;
			}

			var connectingAutoBlocks = boughtStations
                .SelectMany(station => GameBoard.StationsTopology.NeighboursConnectionValues(station))
                .ToList();

			return connectingAutoBlocks.Contains(autoBlock);
		}

		/// <summary>
		/// A track qualifies only if it belongs to a station that is already bought or that
		/// neighbours a bought one. With no bought stations the list is empty and no track
		/// qualifies.
		/// </summary>
		private bool CanBeBoughtAsStation(Track track)
		{
			if (track == null || track.Station == null || track.Active)
			{
				return false;
			}

			var possibleNeighbors = boughtStations
                .SelectMany(station => GameBoard.StationsTopology.Neighbours(station))
                .ToList();
			possibleNeighbors.AddRange(boughtStations);

			return possibleNeighbors.Contains(track.Station);
		}

		public void SwitchFromBuyMode()
		{
			GameBoard.Nodes.ForEach(node =>
			{
				if (node.GetBoardNode() != null)
				{
					node.GetBoardNode().Deselect();
				}
			});

			// Runs before the lists are cleared. A bought station's sign was already taken out of
			// possibleSigns, so it stays on.
			possibleSigns.ForEach(sign => sign.SignEnabled = false);
			activatedNodes.ForEach(node => node.Active = true);

			possibleSigns.Clear();
			activatedNodes.Clear();
		}

		/// <summary>
		/// Tracks with no station and nodes that are already Active are ignored.
		/// </summary>
		public void BuyNode(Node node)
		{
			if (node is Track track && !track.Active && track.Station != null)
			{
				BuyStationTrack(track);
			}
			else if (node is AutoBlock autoBlock && !autoBlock.Active)
			{
				BuyAutoBlock(autoBlock);
			}
		}

		private void BuyAutoBlock(AutoBlock autoBlock)
		{
			// The wallet is charged first. If it refuses, nothing is deselected or queued.
			if (!CryptoCurrencyWallet.BuyAutoBlock())
			{
				return;
			}

			autoBlock.GetBoardNode().Deselect();

			if (autoBlock.East.GetBoardNode() != null)
            {
                autoBlock.East.GetBoardNode().Deselect();
            }

            if (autoBlock.West.GetBoardNode() != null)
            {
                autoBlock.West.GetBoardNode().Deselect();
            }

			// The neighbours are queued even when they have no board node.
			activatedNodes.Add(autoBlock);
            activatedNodes.Add(autoBlock.East);
            activatedNodes.Add(autoBlock.West);
		}

		private void BuyStationTrack(Track track)
		{
			// The price depends on the number of distinct stations bought so far. With tracks
			// bought at stations A, A and B, the wallet gets 2.
			if (!CryptoCurrencyWallet.BuyStation(boughtStations.Distinct().Count()))
			{
				return;
			}

			track.GetBoardNode().Deselect();

			if (track.East.GetBoardNode() != null)
            {
                track.East.GetBoardNode().Deselect();
            }

            if (track.West.GetBoardNode() != null)
            {
                track.West.GetBoardNode().Deselect();
            }

			activatedNodes.Add(track);
            activatedNodes.Add(track.East);
            activatedNodes.Add(track.West);

			// Taking the sign out of the preview list keeps it on after buy mode ends.
			possibleSigns.Remove(track.Station.StationSign);
			boughtStations.Add(track.Station);
		}

		public void SetTypeToBuy(TypeToBuy typeToBuy)
		{
			this.typeToBuy = typeToBuy;
		}

		[Serializable]
		public class SavedBuyController
		{
			private readonly List<SavedStationReference> boughtStations;

			public SavedBuyController(BuyController buyController)
			{
				boughtStations = buyController.boughtStations.Select(station => new SavedStationReference(station)).ToList();
			}

			public void Load(BuyController buyController)
			{
				// Replaces the whole list. The queued nodes and preview signs are not restored.
				buyController.boughtStations = boughtStations.Select(saved => saved.Load()).ToList();
			}
		}

		/// <summary>
		/// SwitchToBuyMode acts only on Platform. Any other value would mark nothing.
		/// </summary>
		public enum TypeToBuy
		{
			Platform
		}
	}
}
