/*
 * Maps board points to Endpoint records and keeps them in step as tracks are built, split,
 * replaced or removed. Register methods create an endpoint on first use through
 * GetOrCreateEndpoint. Device slots refuse a second registration at the same point, while track
 * lists just grow. The replace and remove methods scan every endpoint. Nodes gathers all attached
 * nodes into one set.
 */
using System.Linq;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Board
{
    public class EndpointRegistry
    {
        /// <summary>
        /// The dictionary matches Vector2 keys by equality, so a lookup must use the same
        /// coordinates that were registered.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Vector2, Endpoint> endpoints =
            new System.Collections.Generic.Dictionary<Vector2, Endpoint>();

        /// <summary>
        /// Builds a new set on every read from semaphores, sinks, switches, end-of-track tracks and
        /// non-null western tracks. A track registered at both of its ends appears once.
        /// </summary>
        public System.Collections.Generic.HashSet<Node> Nodes
        {
            get
            {
                System.Collections.Generic.HashSet<Node> result = new System.Collections.Generic.HashSet<Node>();
                foreach (Endpoint endpoint in endpoints.Values)
                {
                    if(endpoint.Semaphore!=null) result.Add(endpoint.Semaphore);
                    if (endpoint.Sink != null) result.Add(endpoint.Sink);
                    if (endpoint.Switch != null) result.Add(endpoint.Switch);
                    if (endpoint.EndOfTrack != null) result.Add(endpoint.EndOfTrack);

                    endpoint.WesternTracks.Where(node => node != null).ForEach(node => result.Add(node));
                }

                return result;
            }
        }

        /// <summary>
        /// List.Remove drops only the first occurrence and the new track is appended, so the
        /// track's position in WesternTracks can change.
        /// </summary>
        public void ReplaceTrack(Track old, Track newTrack)
        {
            foreach (Endpoint endpoint in endpoints.Values)
            {
                if (endpoint.WesternTracks.Contains(old))
                {
                    endpoint.WesternTracks.Remove(old);
                    endpoint.WesternTracks.Add(newTrack);
                }

                if (endpoint.EndOfTrack == old)
                {
                    endpoint.EndOfTrack = newTrack;
                }
            }
        }

        /// <summary>
        /// Repoints only the ends that newTrack covers. For example, if old was the end-of-track at
        /// (0,0) and (5,0) and newTrack's grid points include only (0,0), just that endpoint
        /// changes.
        /// </summary>
        public void ReplaceEndOfTrack(Track old, Track newTrack)
        {
            foreach (var endpoint in endpoints)
            {
                if (endpoint.Value.EndOfTrack == old && newTrack.BoardTrack.GridTrackPoints.Contains(endpoint.Key))
                {
                    endpoint.Value.EndOfTrack = newTrack;
                }
            }
        }

        /// <summary>
        /// Endpoints left with no tracks stay in the map; RemoveEndpoint deletes them separately.
        /// </summary>
        public void RemoveTrack(Track track)
        {
            foreach (var endpoint in endpoints)
            {
                if (endpoint.Value.WesternTracks.Contains(track))
                {
                    Debug.LogFormat("Removing track {0} from western track", track);
                    endpoint.Value.WesternTracks.Remove(track);
                }

                if (endpoint.Value.EndOfTrack == track)
                {
                    endpoint.Value.EndOfTrack = null;
                }
            }
        }

        /// <summary>
        /// Overwrites any earlier end-of-track at this point without a check.
        /// </summary>
        public void RegisterEndOfTrack(Vector2 point, Track track)
        {
            var endpoint = GetOrCreateEndpoint(point);
            endpoint.EndOfTrack = track;
        }

        /// <summary>
        /// There is no duplicate check, so registering the same track twice adds it twice.
        /// </summary>
        public void RegisterTrack(Vector2 end, Track track)
        {
            var endpoint = GetOrCreateEndpoint(end);
            endpoint.WesternTracks.Add(track);
        }

        public void RegisterAutoBlock(Vector2 end, AutoBlock autoBlock)
        {
            var endpoint = GetOrCreateEndpoint(end);
            endpoint.WesternTracks.Add(autoBlock);
        }

        /// <summary>
        /// Throws ArgumentException if the point already has a semaphore and leaves the first one
        /// in place. The sink, switch and vertical switch methods follow the same rule.
        /// </summary>
        public void RegisterSemaphore(Vector2 point, Semaphore semaphore)
        {
            var endpoint = GetOrCreateEndpoint(point);
            if (endpoint.Semaphore != null) throw new System.ArgumentException($"semaphore already set at point: {point}");
            endpoint.Semaphore = semaphore;
        }

        public void RegisterSink(Vector2 point, Sink sink)
        {
            var endpoint = GetOrCreateEndpoint(point);
            if (endpoint.Sink != null) throw new System.ArgumentException($"sink already set at point:{point}");
            endpoint.Sink = sink;
        }

        public void RegisterSwitch(Vector2 point, Switch swich)
        {
            var endpoint = GetOrCreateEndpoint(point);
            if (endpoint.Switch != null) throw new System.ArgumentException($"switch already set there at point: {point}");
            endpoint.Switch = swich;
        }

        public void RegisterVerticalSwitch(Vector2 point, VerticalSwitch verticalSwitch)
        {
            Endpoint endpoint = GetOrCreateEndpoint(point);
            if (endpoint.VerticalSwitch != null) throw new System.ArgumentException($"verticalSwitch already set there at point: {point}");
            endpoint.VerticalSwitch = verticalSwitch;
        }

        public Endpoint GetOrCreateEndpoint(Vector2 point)
        {
            if (!endpoints.ContainsKey(point))
            {
                endpoints[point] = new Endpoint();
            }

            return endpoints[point];
        }

        /// <summary>
        /// Unlike GetOrCreateEndpoint, returns null for an unknown point instead of adding one.
        /// </summary>
        [CanBeNull]
        public Endpoint GetEndpoint(Vector2 point)
        {
            return !endpoints.ContainsKey(point) ? null : endpoints[point];
        }

        public void RemoveEndpoint(Vector2 point)
        {
            endpoints.Remove(point);
        }
    }
}
