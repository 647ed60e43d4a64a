/*
 * Defines an endless campaign level with building enabled, economy scoring, an initial score of
 * 10000, manual routing and an empty timetable. `Start` enters buy mode, funds the wallet
 * temporarily with 100000, and buys four named track nodes. It then leaves buy mode and restores
 * the saved balance, so these purchases do not reduce the player's money. It focuses the camera on
 * the bought nodes and sets seven more named track and switch nodes active directly, without
 * buying them.
 */
using System.Collections.Generic;
using Game.Level;
using Game.Railroad;

namespace Game.Level {
  public class Campaign : LevelDefinition {
    private readonly GameController gameController;

    public Campaign(GameController gameController) {
      this.gameController = gameController;
    }

    /// <summary>
    /// Identifier for this level definition.
    /// </summary>
    public string Name => "campaign";

    public bool IsEndless => true;

    public bool IsBuildingEnabled => true;

    public ScoringModel ScoringModel => ScoringModel.ECONOMY;

    public int InitialScore => 10000;
    public bool IsAutoRouted => false;

    /// <summary>
    /// Returns an empty timetable.
    /// </summary>
    public List<Schedule.ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations) {
      return new List<Schedule.ScheduledTrain>();
    }

    public void Start() {
      gameController.BuyController.SwitchToBuyMode();

      List<Node> boughtNodes = new List<Node>();

      // The current balance is saved so the temporary funds below can be undone at the end of
      // `Start`.
      int savedBalance = gameController.LevelController.Wallet.MoneyAmount;
      gameController.LevelController.Wallet.InitWallet(100000);

      // Each node is looked up by its exact name and bought in the same sequence; a name with no
      // match would pass whatever the repository returns straight to `BuyNode`.
      Node node = GameController.NodeRepository.GetNodeByName("Node:Track:2:28,32-35,32");
      gameController.BuyController.BuyNode(node);
      boughtNodes.Add(node);
      node = GameController.NodeRepository.GetNodeByName("Node:Track:2:46,32-53,32");
      gameController.BuyController.BuyNode(node);
      boughtNodes.Add(node);
      node = GameController.NodeRepository.GetNodeByName("Node:Track:2:28,33-35,33");
      gameController.BuyController.BuyNode(node);
      boughtNodes.Add(node);
      node = GameController.NodeRepository.GetNodeByName("Node:Track:2:46,33-53,33");
      gameController.BuyController.BuyNode(node);
      boughtNodes.Add(node);

      gameController.BuyController.SwitchFromBuyMode();
      // The camera is framed on the four bought nodes only, not on the nodes activated below.
      gameController.CameraController.FocusCameraToObjects(boughtNodes);
      node = GameController.NodeRepository.GetNodeByName("Node:Track:2:35,32-37,32");
      // These connecting nodes are switched on by setting `Active` rather than bought.
      node.Active = true;
      node = GameController.NodeRepository.GetNodeByName("Node:Track:3:35,33-37,32");
      node.Active = true;
      node = GameController.NodeRepository.GetNodeByName("Node:Switch:37:32");
      node.Active = true;
      node = GameController.NodeRepository.GetNodeByName("Node:Track:2:37,32-44,32");
      node.Active = true;
      node = GameController.NodeRepository.GetNodeByName("Node:Switch:44:32");
      node.Active = true;
      node = GameController.NodeRepository.GetNodeByName("Node:Track:2:44,32-46,32");
      node.Active = true;
      node = GameController.NodeRepository.GetNodeByName("Node:Track:3:44,32-46,33");
      node.Active = true;

      // Restores the balance saved before the purchases.
      gameController.LevelController.Wallet.InitWallet(savedBalance);
    }

  }
}
