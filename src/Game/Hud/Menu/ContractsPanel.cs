/*
 * Keeps a list of contract items in step with the contract controller's NEW contracts. Each frame
 * it updates the items it already has, creates items for new contract numbers and destroys items
 * whose contract is no longer NEW. Items call RejectClicked and ContractClicked, which pass the
 * click to the contract controller or the detail panel.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game.Hud.Menu
{
	public class ContractsPanel : MonoBehaviour
	{
		public ContractController ContractController;
		public ContractsPanelItem ContractsPanelItem;
		public DetailPanel DetailPanel;
		public TextMeshProUGUI ZeroText;
		public Destination DestinationPrefab;
		public GameObject Content;
		public Toggle AutoAcceptContracts;

		readonly Dictionary<int, ContractsPanelItem> showedContracts = new Dictionary<int, ContractsPanelItem>();
		readonly List<int> nonUpdatedContracts = new List<int>();

		void Update()
		{
			// Starts with every shown number, and each number still NEW is removed below, so what
			// remains is stale. Example: shown 3 and 5, NEW 5 and 7: item 5 is updated, item 7 is
			// created and item 3 is destroyed.
			nonUpdatedContracts.Clear();
			nonUpdatedContracts.AddRange(showedContracts.Keys);
			NewContracts().ForEach(contract =>
			{
				if (showedContracts.ContainsKey(contract.ContractNumber))
				{
					showedContracts[contract.ContractNumber].SetContract(contract);
				}
				else
				{
					// A new item gets its contents from SetContract on the next frame, once its
					// number is already in the dictionary.
					var contractItem = Instantiate(ContractsPanelItem);
					contractItem.transform.SetParent(Content.transform, false);
					contractItem.Init(this, DestinationPrefab);
					showedContracts.Add(contract.ContractNumber, contractItem);
				}

				nonUpdatedContracts.Remove(contract.ContractNumber);
			});

			ZeroText.gameObject.SetActive(!NewContracts().Any());
			ZeroText.text = AutoAcceptContracts.isOn
				? "Auto accepting all new contracts."
				: "No contracts available right now. Come back in a while.";

			nonUpdatedContracts.ForEach(i =>
			{
				showedContracts[i].Clear();
				showedContracts.Remove(i);
			});
		}

		IEnumerable<Contract.Contract> NewContracts()
		{
			return ContractController.Contracts.Where(contract => contract.Status == ContractStatus.NEW);
		}

		public void AutoAcceptContractsChanged()
		{
			ContractController.AutoAccept = AutoAcceptContracts.isOn;
		}

		public void RejectClicked(Contract.Contract contract)
		{
			ContractController.Reject(contract);
		}

		public void ContractClicked(Contract.Contract contract)
		{
			DetailPanel.ShowContract(contract);
		}
	}
}
