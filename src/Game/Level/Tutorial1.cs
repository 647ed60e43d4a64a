/*
 * Runs an unscored tutorial as a chain of event handlers, with the step string marking the current
 * stage. Start shows the welcome dialog, reserves a first route itself and subscribes the first
 * handler. Each later handler checks its event payload (most also check step), restores normal
 * time speed, unsubscribes itself, shows a dialog anchored at a board node, advances step and
 * subscribes the next handler. In this way exactly one of this class's handlers listens at a time,
 * and the last one loads the next level. CreateTimetable supplies the single train the lesson
 * follows.
 */
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Game.Level
{
    public class Tutorial1 : LevelDefinition
    {
        private readonly GameController gameController;
        private readonly LevelController levelController;
        private readonly Interlocking interlocking;
        private readonly NodeRepository nodeRepository;
        private readonly TimeController timeController;
        /// <summary>
        /// Starts empty, so no handler that compares step acts before Start sets the first stage.
        /// </summary>
        private string step = string.Empty;

        public Tutorial1(GameController gameController, LevelController levelController, Interlocking interlocking, NodeRepository nodeRepository, TimeController timeController)
        {
            this.gameController = gameController;
            this.levelController = levelController;
            this.interlocking = interlocking;
            this.nodeRepository = nodeRepository;
            this.timeController = timeController;
        }

        public string Name => "tutorial1";

        public bool IsEndless => true;

        public bool IsBuildingEnabled => false;

        public ScoringModel ScoringModel => ScoringModel.NONE;

        public bool IsAutoRouted => true;

        /// <summary>
        /// Reading this throws NotImplementedException; the level reports ScoringModel.NONE.
        /// </summary>
        public int InitialScore => throw new NotImplementedException("LevelInstance not scored");

        public void Start()
        {
            gameController.GameBoard.ActivateAll();

            // Continue passes a null callback, so only the Skip tutorial button runs code here.
            gameController.ModalDialog.ShowModalDialog(
                "Welcome",
                "Welcome to RailRoute concept preview.\n\n" +
                "You are a railroad traffic dispatcher. You work on a railroad scheme comprising tracks and semaphores. Your responsibility is to route trains to reach their destinations on time.\n\n" +
                "Move with 'W', 'S' 'A', 'D' and zoom with mouse wheel.\n\n" +
                "Buttons '>' / '>>' / '>>>' in upper right corner control the speed of time, 'Space bar' cycles through them.\n\n" +
                ".",
                "Continue",
                null,
                "Skip tutorial",
                SkipTutorial,
                true);

            // The tutorial reserves this first route itself. The train can then run to the next
            // semaphore and stop there, which raises the event the first handler waits for.
            Node semaphore1 = nodeRepository.GetNodeByName("Node:Semaphore:4:3");
            Node node2 = nodeRepository.GetNodeByName("Node:Track:2:13,3-18,3");
            interlocking.CreatePath(semaphore1, node2, false);

            gameController.DisplayBoardDialog(
                semaphore1.GetBoardNode().GetPosition(),
                "This is a semaphore acting in eastward direction. Train runs until semaphores in its direction are green and route is reserved (tracks have green color).\n\n" +
                "Fast-fast forward (2 × 'Space bar') until the train stops at the next semaphore!");

            EventManager.StartListening("trainStoppedAtSemaphore", trainStoppedAtSemaphore);
            step = "stopAtSemaphore";
        }

        /// <summary>
        /// Removes the listener that is active at the welcome stage before switching to the prague
        /// level, so that handler cannot advance the tutorial after the level changes.
        /// </summary>
        private void SkipTutorial()
        {
            EventManager.StopListening("trainStoppedAtSemaphore", trainStoppedAtSemaphore);
            levelController.LoadLevel("prague");
        }

        /// <summary>
        /// This event fires for any train stopping at any semaphore, and the step check lets only
        /// the first one advance. TimeNormal undoes the fast-forward the previous dialog asked for.
        /// </summary>
        private void trainStoppedAtSemaphore(object[] args)
        {
            if (step == "stopAtSemaphore")
            {
                timeController.TimeNormal();
                EventManager.StopListening("trainStoppedAtSemaphore", trainStoppedAtSemaphore);
                Node semaphore2 = nodeRepository.GetNodeByName("Node:Semaphore:18:3");
                gameController.DisplayBoardDialog(semaphore2.GetBoardNode().GetPosition(), "To create next part of the route, click this semaphore first!");
                step = "selectTrack";
                EventManager.StartListening("nodeClicked", nodeClicked);
            }
        }

        /// <summary>
        /// args[0] is cast to Node, so the event must carry the clicked node first. Clicks on other
        /// nodes leave this handler subscribed and the stage unchanged.
        /// </summary>
        private void nodeClicked(object[] args)
        {
            Node node = (Node)args[0];
            if (step == "selectTrack" && node.Name == "Node:Semaphore:18:3")
            {
                timeController.TimeNormal();
                Node track1 = nodeRepository.GetNodeByName("Node:Track:2:28,3-33,3");
                gameController.DisplayBoardDialog(track1.GetBoardNode().GetPosition(), "You can see one possible destination being highlighted.\n\nClick this track to finish the route!");
                step = "switchNote";
                EventManager.StopListening("nodeClicked", nodeClicked);
                EventManager.StartListening("pathCreated", pathCreated);
            }
        }

        /// <summary>
        /// Requires the new path to contain both the clicked semaphore and the target track. Any
        /// other route the player builds is ignored and the handler keeps waiting.
        /// </summary>
        private void pathCreated(object[] args)
        {
            List<Node> addedNodes = (List<Node>)args[0];
            if (step == "switchNote" && addedNodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:18:3")) && addedNodes.Contains(nodeRepository.GetNodeByName("Node:Track:2:28,3-33,3")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", pathCreated);
                Node track1 = nodeRepository.GetNodeByName("Node:Track:2:28,3-33,3");
                gameController.DisplayBoardDialog(track1.GetBoardNode().GetPosition(), "Great! You created the route, the semaphore is green and the train is moving on again. " +
                    "Note that you do not have to operate switches - they are set automatically.\n\nWait until the train leaves the board!");
                step = "delete1";
                EventManager.StartListening("trainDisposed", trainDisposed);
            }
        }

        /// <summary>
        /// This handler has no step check, so the first trainDisposed after subscription advances
        /// the stage whichever train raised it. CreateTimetable schedules only one train here.
        /// </summary>
        private void trainDisposed(object[] args)
        {
            timeController.TimeNormal();
            EventManager.StopListening("trainDisposed", trainDisposed);
            gameController.DisplayBoardDialog(nodeRepository.GetNodeByName("Node:Semaphore:18:2").GetBoardNode().GetPosition(), "Create route from Central platform #2 to East End platform #1!");
            step = "createC2E1";
            EventManager.StartListening("pathCreated", createdC2E1);
        }

        private void createdC2E1(object[] args)
        {
            List<Node> addedNodes = (List<Node>)args[0];
            Node semaphore = nodeRepository.GetNodeByName("Node:Semaphore:18:2");
            // The track checked is East End platform 1 (28,3-33,3), not East End platform 2
            // (28,2-33,2), which this handler later routes to itself.
            if (step == "createC2E1" && addedNodes.Contains(semaphore) && addedNodes.Contains(nodeRepository.GetNodeByName("Node:Track:2:28,3-33,3")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", createdC2E1);

                // With the player's route confirmed, the tutorial reserves two more sections
                // itself: semaphore 4:3 to track 13,2-18,2 and semaphore 18:2 to track 28,2-33,2.
                // These give the player a two-section route to delete over the next two stages.
                Node semaphore1 = nodeRepository.GetNodeByName("Node:Semaphore:4:3");
                Node node2 = nodeRepository.GetNodeByName("Node:Track:2:13,2-18,2");
                interlocking.CreatePath(semaphore1, node2, false);

                Node semaphore2 = nodeRepository.GetNodeByName("Node:Semaphore:18:2");
                Node track2 = nodeRepository.GetNodeByName("Node:Track:2:28,2-33,2");
                interlocking.CreatePath(semaphore2, track2, false);

                gameController.DisplayBoardDialog(semaphore1.GetBoardNode().GetPosition(), "Assume this route was created by mistake and you want to delete it.\n\nRight-click this semaphore to delete first section of the route");
                EventManager.StartListening("nodeRightClicked", deletedW1C2);
            }
        }

        private void deletedW1C2(object[] args)
        {
            // Matches on node name only, with no step check. A right-click on any other node is
            // ignored and leaves this handler listening.
            Node node = (Node)args[0];
            if (node.Name == "Node:Semaphore:4:3")
            {
                EventManager.StopListening("nodeRightClicked", deletedW1C2);
                timeController.TimeNormal();
                Node semaphore = nodeRepository.GetNodeByName("Node:Semaphore:18:2");
                gameController.DisplayBoardDialog(semaphore.GetBoardNode().GetPosition(), "Well, first section of the route is deleted. Right-click always deletes subsequent section of the route.\n\nRight-click this semaphore to delete rest of the route!");
                step = "deleted";
                EventManager.StartListening("nodeRightClicked", deletedC2E2);
            }
        }

        private void deletedC2E2(object[] args)
        {
            // The same name-only match as the previous handler, this time for the second
            // semaphore. It is subscribed only after deletedW1C2 has removed itself.
            Node node = (Node)args[0];
            if (node.Name == "Node:Semaphore:18:2")
            {
                timeController.TimeNormal();
                EventManager.StopListening("nodeRightClicked", deletedC2E2);
                gameController.DisplayBoardDialog(nodeRepository.GetNodeByName("Node:Track:2:28,3-33,3").GetBoardNode().GetPosition(), "Create route from East End platform #1 to Central platform #1!");
                step = "createE1C1";
                EventManager.StartListening("pathCreated", createdE1C1);
            }
        }

        private void createdE1C1(object[] args)
        {
            List<Node> addedNodes = (List<Node>)args[0];
            // Only a path containing both semaphore 28:3 and track 13,3-18,3 advances the stage;
            // other paths are ignored.
            if (step == "createE1C1" && addedNodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:28:3")) && addedNodes.Contains(nodeRepository.GetNodeByName("Node:Track:2:13,3-18,3")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", createdE1C1);
                gameController.DisplayBoardDialog(nodeRepository.GetNodeByName("Node:Track:2:13,3-18,3").GetBoardNode().GetPosition(), "Great! Now delete it!");
                step = "deleteE1C1";
                EventManager.StartListening("nodeRightClicked", deletedE1C1);
            }
        }

        private void deletedE1C1(object[] args)
        {
            Node node = (Node)args[0];
            // Final stage. It removes the last listener before LoadNextLevel, so no handler of
            // this class stays subscribed afterwards.
            if (step == "deleteE1C1" && node.Name == "Node:Semaphore:28:3")
            {
                timeController.TimeNormal();
                EventManager.StopListening("nodeRightClicked", deletedE1C1);
                gameController.LoadNextLevel();
            }
        }

        /// <summary>
        /// Builds the one eastbound train the tutorial follows, Os 1000 at 8:00. It passes West
        /// End, Central and East End on platform 1 with two passenger cars, and no WithTransit is
        /// given. The dictionary must hold those three keys, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations)
        {
            List<ScheduledTrain> scheduledTrains = new List<ScheduledTrain>();

            ScheduledTrain train1 = new ScheduledTrainBuilder("Os 1000", new TimeSpan(8, 0, 0), RailroadDirection.East)
                .WithPass(stations["West End"], 1)
                .WithPass(stations["Central"], 1)
                .WithPass(stations["East End"], 1)
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();

            scheduledTrains.Add(train1);

            return scheduledTrains;
        }
    }
}
