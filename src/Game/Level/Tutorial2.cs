/*
 * Runs a fixed tutorial as a chain of event handlers, where each handler ends its own subscription
 * and starts the next one. Every step restores normal time and shows a board dialog at a node
 * looked up by name. Most steps only advance once the created path contains two specific nodes;
 * other paths leave the same listener waiting. The level starts with an empty timetable and adds a
 * single train once the first route is complete. It ends when that train is disposed: a final stop
 * on station number 1 loads the next level, and any other stop shows a failure dialog that offers
 * a restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Schedule;
using Game.Time;

namespace Game.Level
{
    public class Tutorial2 : LevelDefinition
    {
        private readonly GameController gameController;
        private readonly Timetable timetable;
        private readonly NodeRepository nodeRepository;
        /// <summary>
        /// Keyed by station name; the train built in path6Created reads "Iron Falls" and
        /// "Minestown" from it, and the Dictionary indexer throws KeyNotFoundException if either is
        /// missing.
        /// </summary>
        private readonly Dictionary<string, Station> stations;
        private readonly TimeController timeController;

        public Tutorial2(GameController gameController, Timetable timetable, NodeRepository nodeRepository, TimeController timeController, Dictionary<string, Station> stations)
        {
            this.timeController = timeController;
            this.gameController = gameController;
            this.timetable = timetable;
            this.nodeRepository = nodeRepository;
            this.stations = stations;
        }

        /// <summary>
        /// Ignores its argument and returns no trains; this level's only train is added later
        /// through timetable.AddTrain once the player has built its route.
        /// </summary>
        public List<ScheduledTrain> CreateTimetable(Dictionary<string, Station> stations)
        {
            return new List<ScheduledTrain>();
        }
        public string Name => "tutorial2";
        public bool IsEndless => true;
        public bool IsBuildingEnabled => false;
        public ScoringModel ScoringModel => ScoringModel.NONE;
        public bool IsAutoRouted => true;
        /// <summary>
        /// Throws when read; LevelController reads InitialScore only for DECREASING_SCORE and
        /// ECONOMY, so the NONE model above keeps this level out of that path.
        /// </summary>
        public int InitialScore => throw new NotImplementedException("LevelInstance not scored");

        /// <summary>
        /// Entry point called by LevelController after the timetable is set; it registers the first
        /// listener of the chain.
        /// </summary>
        public void Start()
        {
            gameController.GameBoard.ActivateAll();
            var nextComponent = nodeRepository.GetNodeByName("Node:Semaphore:52:4");
            gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(),
                "Let's move to a complex scenario. Assume you are going to create a route from Iron Falls to Minestown.\n\nClick this semaphore to start routing!");

            // nodeClicked fires for any node, so the handler filters by name and stays subscribed
            // until the expected semaphore is clicked.
            EventManager.StartListening("nodeClicked", semaphore1Clicked);

            gameController.CameraController.ResetCamera();
        }

        /// <summary>
        /// args[0] is the clicked Node; clicks on any other node fall through and change nothing.
        /// </summary>
        private void semaphore1Clicked(object[] args)
        {
            var node = (Node)args[0];
            if (node.Name == "Node:Semaphore:52:4")
            {
                // Called at the start of each step, so whatever speed the player chose is reset
                // before the next dialog appears.
                timeController.TimeNormal();
                EventManager.StopListening("nodeClicked", semaphore1Clicked);
                node = nodeRepository.GetNodeByName("Node:AutoBlock:40:4");
                gameController.DisplayBoardDialog(node.GetBoardNode().GetPosition(), "The dashed section is an autoblock. Autoblocks are long tracks (much longer than displayed) split by automatic semaphores to several blocks. You can send another train to autoblock as soon as its first block is free. All trains in one autoblock must go in same direction.\n\nClick anywhere inside this autoblock to finish first part of the route!");
                // From here on, progress is driven by pathCreated, whose args[0] is the list of
                // nodes in the new path.
                EventManager.StartListening("pathCreated", pathToAutoblockCreated);
            }
        }

        /// <summary>
        /// Requires the path to contain both the start semaphore 52:4 and autoblock 40:4; any other
        /// path leaves this listener in place for another try.
        /// </summary>
        private void pathToAutoblockCreated(object[] args)
        {
            var nodes = (List<Node>)args[0];
            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:52:4")) && nodes.Contains(nodeRepository.GetNodeByName("Node:AutoBlock:40:4")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", pathToAutoblockCreated);
                var nextComponent = nodeRepository.GetNodeByName("Node:Track:2:30,4-34,4");
                gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(), "Note the highlighted semaphores and tracks. It indicates that routing is still on.\n\nExtend the route by clicking this track!");
                EventManager.StartListening("pathCreated", path3Created);
            }
        }

        /// <summary>
        /// The second section must start at Semaphore:40:4 and reach track 30,4-34,4; this
        /// continues the route past the autoblock entered in the previous step.
        /// </summary>
        private void path3Created(object[] args)
        {
            var nodes = (List<Node>)args[0];
            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:40:4")) && nodes.Contains(nodeRepository.GetNodeByName("Node:Track:2:30,4-34,4")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", path3Created);
                var nextComponent = nodeRepository.GetNodeByName("Node:AutoBlock:21:4");
                gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(), "So, you can chain routing commands to speed up route creation.\n\nExtend the route to this autoblock!");
                EventManager.StartListening("pathCreated", path4Created);
            }
        }

        /// <summary>
        /// Same pattern as the previous step, with the next pair of nodes: the section must run
        /// from Semaphore:30:4 into autoblock 21:4.
        /// </summary>
        private void path4Created(object[] args)
        {
            var nodes = (List<Node>)args[0];
            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:30:4")) && nodes.Contains(nodeRepository.GetNodeByName("Node:AutoBlock:21:4")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", path4Created);
                var nextComponent = nodeRepository.GetNodeByName("Node:Track:2:8,5-15,5");
                gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(), "Remember that just one click is needed to extend the route if routing is on. Ignore semaphore acting in opposite direction. Focus on what is highlighted.\n\nExtend the route to this track (#3)! ");
                EventManager.StartListening("pathCreated", path5Created);
            }


        }

        /// <summary>
        /// The last section of the continuous route, from Semaphore:21:4 onto track 8,5-15,5; after
        /// it the player is asked to leave routing mode.
        /// </summary>
        private void path5Created(object[] args)
        {
            var nodes = (List<Node>)args[0];
            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:21:4")) && nodes.Contains(nodeRepository.GetNodeByName("Node:Track:2:8,5-15,5")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", path5Created);
                var nextComponent = nodeRepository.GetNodeByName("Node:Semaphore:15:5");
                gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(), "Good! You have created a long route. Note that the semaphores acting in opposite direction switched to a different symbol ('='). Trains ignore them.\n\nRight-click to blank space to exit routing!");
                EventManager.StartListening("routingDisabled", routingExited);
            }
        }

        /// <summary>
        /// Does not inspect its arguments, so the first routingDisabled event advances the
        /// tutorial.
        /// </summary>
        private void routingExited(object[] args)
        {
            timeController.TimeNormal();
            EventManager.StopListening("routingDisabled", routingExited);
            var nextComponent = nodeRepository.GetNodeByName("Node:Track:2:3,3-5,3");
            gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(), "To start routing again, you have to click the semaphore at the beginning of the subsequent route.\n\nExtend the route to this track (two clicks needed)!");
            EventManager.StartListening("pathCreated", path6Created);

        }

        /// <summary>
        /// Checks for the section from Semaphore:8:5 to track 3,3-5,3, which completes the route;
        /// only then is the train created.
        /// </summary>
        private void path6Created(object[] args)
        {
            var nodes = (List<Node>)args[0];
            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:8:5")) &&
               nodes.Contains(nodeRepository.GetNodeByName("Node:Track:2:3,3-5,3")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", path6Created);
                var nextComponent = nodeRepository.GetNodeByName("Node:Semaphore:15:5");
                gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(), "You have finished the route for a train. All tracks, switches and semaphores are set and allocated for the train.\n\nWatch the train approaching the station!");

                // The reporting number used for the single train this level adds.
                var reportingNumber = "Os1100";

                //create train
                var train = new ScheduledTrainBuilder(reportingNumber, timeController.CurrentTime.Add(TimeSpan.FromSeconds(25)), RailroadDirection.West)
                .WithStop(stations["Iron Falls"], 2)
                .WithTransit(TimeSpan.FromSeconds(180))
                .WithTerminus(stations["Minestown"], 1)
                .HavingLocomotive()
                .HavingPassengerCars(3)
                .Build();
                // The builder sets departure 25 seconds after the current time and ends at
                // Minestown with 1, the value trainDisposed later compares against StationNumber.
                timetable.AddTrain(train);

                // trainStopped is not filtered by train or place; because this is the level's only
                // train, its first stop triggers the next step.
                EventManager.StartListening("trainStopped", trainStopped);
            }
        }

        /// <summary>
        /// Moves the player on to rebuilding the start of the route, which must now use
        /// Semaphore:52:3 instead of the 52:4 used earlier.
        /// </summary>
        private void trainStopped(object[] args)
        {
            timeController.TimeNormal();
            EventManager.StopListening("trainStopped", trainStopped);
            var nextComponent = nodeRepository.GetNodeByName("Node:Semaphore:52:4");
            gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(), "Oops, the route is created from a wrong platform (our mistake, we apologize).\n\nFix the route so that the train can leave the station! (Remember what right click does...)");
            EventManager.StartListening("pathCreated", routeBeginFixed);
        }

        /// <summary>
        /// Accepts a path that contains Semaphore:52:3 and autoblock 40:4, so the route now leaves
        /// from the other start semaphore into the same autoblock.
        /// </summary>
        private void routeBeginFixed(object[] args)
        {
            var nodes = (List<Node>)args[0];
            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:52:3")) &&
                nodes.Contains(nodeRepository.GetNodeByName("Node:AutoBlock:40:4")))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", routeBeginFixed);
                var nextComponent = nodeRepository.GetNodeByName("Node:Semaphore:15:5");
                gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(), "Each train has a timetable. You can see it in train info box that displays after clicking a train.\n\nClick the train to see its details!");
                EventManager.StartListening("trainInfoShown", trainInfoShown);
            }
        }

        /// <summary>
        /// Triggered by the first trainInfoShown event, with no check on which train was shown.
        /// </summary>
        private void trainInfoShown(object[] args)
        {
            timeController.TimeNormal();
            EventManager.StopListening("trainInfoShown", trainInfoShown);
            var nextComponent = nodeRepository.GetNodeByName("Node:Semaphore:15:5");
            gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(), "You can see the stations as well as platform numbers train should stop at. Each stop has given arrival and departure time. You must follow the timetables and route trains to their destinations.\n\nFix the route according to the timetable (hint: platform number matters).");
            EventManager.StartListening("pathCreated", routeEndFixed);
        }

        /// <summary>
        /// Looked up before the check because the same node is used both in the test and as the
        /// dialog anchor; the fixed end is track 8,4-15,4, not the 8,5-15,5 used in path5Created.
        /// </summary>
        private void routeEndFixed(object[] args)
        {
            var nodes = (List<Node>)args[0];
            var nextComponent = nodeRepository.GetNodeByName("Node:Track:2:8,4-15,4");
            if (nodes.Contains(nodeRepository.GetNodeByName("Node:Semaphore:21:4")) &&
               nodes.Contains(nextComponent))
            {
                timeController.TimeNormal();
                EventManager.StopListening("pathCreated", routeEndFixed);
                gameController.DisplayBoardDialog(nextComponent.GetBoardNode().GetPosition(), "You fixed the route. You can watch the train reaching its destination. As the train passes the route, track and semaphores are freed again and ready for another route.\n\nUse buttons in upper right corner to control the speed of time. Try using 'Space bar' to cycle through them!");
                EventManager.StartListening("trainDisposed", trainDisposed);
            }
        }

        /// <summary>
        /// The listener is removed before the outcome is checked, so the first disposed train
        /// decides the result and a retry goes through the restart callback.
        /// </summary>
        private void trainDisposed(object[] args)
        {
            var train = (Game.Train.Train)args[0];
            EventManager.StopListening("trainDisposed", trainDisposed);
            // Reads the track of the train's final stop; only StationNumber 1, the value passed to
            // WithTerminus, counts as a success.
            if (train.Stops.Last()?.Track.StationNumber == 1)
            {
                gameController.LoadNextLevel();
            }
            else
            {
                // gameController.RestartLevel is passed to the modal dialog as its callback rather
                // than called here.
                gameController.ModalDialog.ShowModalDialog("Failed",
                    "Train arrived to a bad destination platform. Please, try again!",
                    gameController.RestartLevel);
            }
        }
    }

}
