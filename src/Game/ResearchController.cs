/*
 * Tracks research topics, each with a points target, and one current topic that Advance moves
 * forward by one point per call. StartResearch switches the current topic without resetting
 * points, so progress on a topic is kept when it is chosen again. HasResearched reads the stored
 * item, so it stays true once the points reach the target.
 */
using System.Collections.Generic;

namespace Game {
    public class ResearchController : UnityEngine.MonoBehaviour {
        public enum Research {
            TrackSpeed, AutomaticRouting
        }
    
        /// <summary>
        /// HasResearched and StartResearch index this map directly, so every Research value needs
        /// an entry here or those calls throw KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<Research, ResearchItem> ResearchProgress = new Dictionary<Research, ResearchItem> {
            { Research.AutomaticRouting,
                new ResearchItem(
                    Research.AutomaticRouting, "Automatic Routing",
                    "Upgrade semaphores & switches to use automated train routing.", 100) },
            { Research.TrackSpeed,
                new ResearchItem(Research.TrackSpeed, "Track speed upgrade",
                    "Upgrade tracks to allow faster traffic.", 10) }
        };

        public ResearchItem CurrentResearch { get; private set; }

        /// <summary>
        /// Does nothing until StartResearch has chosen a topic.
        /// </summary>
        public void Advance() {
            CurrentResearch?.Advance();
        }

        public bool HasResearched(Research research) {
            return ResearchProgress[research].IsFinished();
        }

        public void StartResearch(Research research) {
            CurrentResearch = ResearchProgress[research];
        }

        public class ResearchItem {
            public readonly string Title;
            public readonly string Description;
            public readonly int PointsNeeded;
            public readonly Research Research;
            
            public ResearchItem(Research research, string title, string description, int pointsNeeded) {
                this.Research = research;
                Title = title;
                Description = description;
                PointsNeeded = pointsNeeded;
            }
        
            public int Points { get; private set; }

            public void Advance() {
                Points++;
            }

            /// <summary>
            /// Example: TrackSpeed needs 10, so it is finished after ten Advance calls while it is
            /// the current topic.
            /// </summary>
            public bool IsFinished() {
                return Points >= PointsNeeded;
            }
        }
    }
}
