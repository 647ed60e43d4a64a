/*
 * Shows one contract in the contracts list: its number, payment, train type, a row of destination
 * entries and a reject button. Reject and detail clicks go back to the owning panel. Init must run
 * before SetContract, because SetContract needs the destination prefab.
 */
using System.Collections.Generic;
using Game.Contract;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu
{
	public class ContractsPanelItem : MonoBehaviour
	{
		public TextMeshProUGUI Title;
		public TextMeshProUGUI Price;
		public TextMeshProUGUI Type;
		public GameObject Destinations;
		public Button RejectButton;

		ContractsPanel contractsPanel;
		Destination destinationPrefab;
		Contract.Contract contract;
		readonly List<Destination> destinationList = new List<Destination>();

		public void Init(ContractsPanel contractsPanel, Destination destinationPrefab)
		{
			this.contractsPanel = contractsPanel;
			this.destinationPrefab = destinationPrefab;
		}

		public void SetContract(Contract.Contract contract)
		{
			this.contract = contract;

			// The price and type labels are filled only when a title label is assigned.
			if (Title != null)
			{
				Title.SetText($"#{contract.ContractNumber}");
				Price.SetText($"{contract.PaymentPerTrain:n0} per train");
				Type.SetText(TrainTypeConfig.Name(contract.TrainType));
			}

			// The route row is built on the first call only, in the order origin, optional
			// mandatory stop, destination; later calls keep it as it is.
			if (destinationList.Count == 0)
			{
				var destinationItem =
					Instantiate(destinationPrefab, Destinations.transform, false);
				destinationItem.SetDestination(contract.Origin);
				destinationList.Add(destinationItem);

				if (contract.MandatoryStop != null)
				{
					destinationItem = Instantiate(destinationPrefab, Destinations.transform, false);
					destinationItem.SetDestination(contract.MandatoryStop);
					destinationList.Add(destinationItem);
				}

				destinationItem = Instantiate(destinationPrefab, Destinations.transform, false);
				destinationItem.SetDestination(contract.Destination);
				destinationList.Add(destinationItem);
				// The last entry hides its separator, so the row does not end with one.
				destinationItem.Separator.gameObject.SetActive(false);
			}

			RejectButton.enabled = contract.IsRejectable;
		}

		public void Clear()
		{
			// Destroys each destination entry and then the item itself; the panel removes it from
			// its dictionary.
			foreach (var destination in destinationList)
			{
				Destroy(destination);
			}

			Destroy(gameObject);
		}

		[UsedImplicitly]
		public void Reject()
		{
			contractsPanel.RejectClicked(contract);
		}

		[UsedImplicitly]
		public void ShowDetail()
		{
			contractsPanel.ContractClicked(contract);
		}
	}
}
