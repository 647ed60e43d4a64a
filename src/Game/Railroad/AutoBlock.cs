/*
 * Models a track section between a western and an eastern node, split into BlocksCount blocks of
 * 1000 m. Block 0 is at the western end, and indexes are mirrored for westbound trains. CanEnter
 * checks the entry block and the running direction. UpdateTrainPosition marks the blocks under a
 * train, AfterReleaseTrain clears the exit block, and ShallStop reports whether the block ahead is
 * taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Train;
using UnityEngine;

namespace Game.Railroad {
    public class AutoBlock: Node  {
        private const float BlockLength = 1000; // in meters
        public BoardAutoBlock BoardAutoBlock;
        public RailroadDirection Direction;

        public Node West { get; private set; }
        public Node East { get; private set; }
        
        public int BlocksCount { get; private set; }

        public override float Length => BlockLength * BlocksCount;
        
        /// <summary>
        /// Block index to occupying train, with null when free; it is created with one entry per
        /// block in InitAutoBlock.
        /// </summary>
        public Dictionary<int, Train.Train> TrainInBlock { get; private set; }

        public void InitAutoBlock(Node westernNode, BoardAutoBlock boardAutoBlock, int blocksCount) {
            if (BoardAutoBlock != null)
                throw new Exception("AutoBlock already initialized.");
            
            TrainInBlock = new Dictionary<int, Train.Train>();
            for (var i = 0; i < blocksCount; i++) {
                TrainInBlock.Add(i, null);
            }

            // 200 km/h in m/s, about 55.6.
            MaxSpeed = 200.0f / 3.6f;

            West = westernNode;
            BoardAutoBlock = boardAutoBlock;
            BlocksCount = blocksCount;
            if (westernNode != null) {
                westernNode.AddEast(this);
            }

            if (boardAutoBlock != null) {
                boardAutoBlock.AutoBlock = this;
            }

            // Semaphores at both ends are locked: the west one here and the east one in AddEast.
            if (westernNode is Semaphore semaphore) {
                semaphore.Locked = true;
            }
        }

        public override HashSet<Node> GetNeighbours() {
            var result = new List<Node> { East, West };
            return new HashSet<Node>(result.Where(node => node != null));
        }

        public override HashSet<Node> GetDirections(Node from) {
            if (from == null) {
                throw new ArgumentNullException();
            }

            // A node that is neither neighbour gives a set holding only null, so GetNextInPath
            // returns null for it.
            var to = from == East ? West : (from == West ? East : null);
            
            return new HashSet<Node> { to };
        }

        public override Highlightable GetBoardNode() {
            return BoardAutoBlock;
        }


        public override Node GetNextInPath(Node from) {
            return GetDirections(from).SingleOrDefault();
        }

        public override void AddEast(Node node) {
            if (East != null)
                throw new InvalidOperationException("Already set");

            East = node;
            if (East is Semaphore semaphore) {
                semaphore.Locked = true;
            }
        }

        public override void RemoveEast(Node node) {
            East = null;
        }

        public override void ReplaceWest(Node oldNode, Node newNode) {
            West = newNode;
        }

        public override void RemoveConnection(Node node) {
            if (node == East) {
                East = null;
            } else if (node == West) {
                West = null;
            }
        }

        public override Node GetNext(RailroadDirection direction) {
            return direction == RailroadDirection.East ? East : West;
        }

        public void UpdateTrainPosition(Train.Train train) {
            var newPosition = GetBlockIndex(train.HeadPosition, train.Direction);
            var backPosition = train.HeadPosition - train.Length;
            if (backPosition < 0) {
                backPosition = 0;
            }

            var oldPosition = GetBlockIndex(backPosition, train.Direction);

            // After the train's old blocks are cleared, only its head and tail blocks are marked.
            // With 3 blocks, an eastbound head at 2500 m and length 800 m gives tail 1700 m, so
            // blocks 2 and 1 are marked.
            var trainOccupiedBlocks = TrainInBlock.Where(pair => pair.Value == train).Select(pair => pair.Key).ToList();
            trainOccupiedBlocks.ForEach(i => TrainInBlock[i] = null);
            TrainInBlock[newPosition] = train;
            TrainInBlock[oldPosition] = train;

            GetBoardNode().Refresh();
        }

        private int GetBlockIndex(float position, RailroadDirection trainDirection) {
            // Positions count from the entry end, and an index past the end is clamped to the last
            // block. For westbound trains it is then mirrored, e.g. 1500 m in 4 blocks gives 1
            // eastbound and 2 westbound.
            var blockIndex = (int)(position / AutoBlock.BlockLength);
            if (blockIndex >= BlocksCount) blockIndex = BlocksCount - 1;
            if (trainDirection == RailroadDirection.West) {
                blockIndex = BlocksCount - 1 - blockIndex;
            }

            return blockIndex;
        }

        public override bool CanEnter(Node from) {
            if (AllocationState == State.Allocated || !Active) {
                return false;
            }

            // A train from the east enters the last block and one from the west enters block 0;
            // either needs that block free and no train already running the other way.
            if (from == East && IsApplicableDirection(RailroadDirection.West) && TrainInBlock[BlocksCount - 1] == null) {
                return true;
            }

            if (from == West && IsApplicableDirection(RailroadDirection.East) && TrainInBlock[0] == null) {
                return true;
            }

            return false;
        }

        protected override void AfterReceiveTrain(Train.Train train) {
            // Direction follows the latest train, and a second train running the other way throws.
            if (Trains.Count > 1 && Direction != train.Direction) {
                throw new Exception("Train in autblock in another direction.");
            }

            Direction = train.Direction;
        }

        protected override void AfterReleaseTrain(Train.Train train) {
            // An eastbound train leaves at the eastern end, so only the last block is cleared; a
            // westbound train leaves from block 0.
            if (train.Direction == RailroadDirection.East) {
                TrainInBlock[BlocksCount - 1] = null;
            }
            else {
                TrainInBlock[0] = null;
            }
            GetBoardNode().Refresh();
        }

        private bool IsApplicableDirection(RailroadDirection direction) {
            return Trains.Count == 0 || Direction == direction;
        }

        public bool ShallStop(float headPosition, float lookAhead, RailroadDirection direction) {
            var currentBlock = GetBlockIndex(headPosition, direction);
            var nextBlock = GetBlockIndex(headPosition + lookAhead, direction);

            // False while the look-ahead point stays in the current block. Eastbound with head 900
            // m and look-ahead 200 m compares blocks 0 and 1 and stops only if block 1 is held.
            return (currentBlock != nextBlock) &&  TrainInBlock[nextBlock] != null;
        }
    }
}
