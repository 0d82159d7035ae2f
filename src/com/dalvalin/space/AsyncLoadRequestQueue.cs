using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{ 
    /// <summary>
    /// Pending resource loads, each with the transform to spawn it at. Holds at most one request
    /// per spawner. init must run before any other method, since the list is created there.
    /// </summary>
    public class AsyncLoadRequestQueue
    {
        private List<AsyncLoadNode> asyncRequests;

        /// <summary>
        /// the async object node to stored in the queue
        /// </summary>
        public struct AsyncLoadNode
        {
            public ResourceRequest request;
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
            public ObjectSpawnerBehavior behavior;
        }

        /// <summary>
        /// initializes all variables within the AsyncLoaderRequestQueue
        /// </summary>
        public void init()
        {
            asyncRequests = new List<AsyncLoadNode>();
        }

        /// <summary>
        /// deinitializes the AsyncLoaderRequestQueue
        /// </summary>
        public void deinit()
        {
            // Empties the list but keeps it, so the queue stays usable without another init.
            asyncRequests.Clear();
        }

        /// <summary>
        /// the current number of requests in the queue
        /// </summary>
        /// <returns>the number of requests in the asyncRequests queue</returns>
        public int getRequestCount()
        {
            return asyncRequests.Count;
        }

        /// <summary>
        /// creates a new async node and adds it to the queue
        /// </summary>
        /// <param name="request">the async object request</param>
        /// <param name="position">object position</param>
        /// <param name="rotation">object rotation</param>
        /// <param name="scale">object scale</param>
        /// <param name="spawner">the behavior tied to the asset load</param>
        public void addRequest(ResourceRequest request, Vector3 position, Quaternion rotation, Vector3 scale, ObjectSpawnerBehavior spawner)
        {
            // remove other requests if the asset is the same as another within the queue
            List<AsyncLoadNode> sameAssetNodes = findRequestsWithSameSpawner(spawner);

            // A newer request for a spawner replaces its older ones, which are only dropped from
            // the list. Remove compares these structs by field values.
            foreach (AsyncLoadNode node in sameAssetNodes)
            {
                asyncRequests.Remove(node);
            }

            AsyncLoadNode node1;
            node1 = new AsyncLoadNode();
            node1.request = request;
            node1.position = position;
            node1.rotation = rotation;
            node1.scale = scale;
            node1.behavior = spawner;
            asyncRequests.Add(node1);
        }

        /// <summary>
        /// the total count of finished requests in the queue
        /// </summary>
        /// <returns>the number of finished requests</returns>
        public int getFinishedRequestCount()
        {
            int finishedNodes = 0;

            foreach (AsyncLoadNode node in asyncRequests)
            {
                // Every node needs a non-null request; this only counts and does not remove
                // finished nodes.
                if (node.request.isDone)
                {
                    finishedNodes++;
                }
            }

            return finishedNodes;
        }

        /// <summary>
        /// retrieves a list of finished async requests while also removing them from the queue
        /// </summary>
        /// <returns>the finished requests</returns>
        public List<AsyncLoadNode> getFinishedAsyncRequests()
        {
            // Finished nodes are gathered first and removed afterwards, since a List cannot be
            // changed while foreach enumerates it.
            List<AsyncLoadNode> finishedNodes = new List<AsyncLoadNode>();

            foreach (AsyncLoadNode node in asyncRequests)
            {
                if (node.request.isDone)
                {
                    finishedNodes.Add(node);   
                }
            }

            foreach (AsyncLoadNode node in finishedNodes)
            {
                asyncRequests.Remove(node);
            }

            // Empty list, never null, when nothing has finished.
            return finishedNodes;
        }

        /// <summary>
        /// finds all requests in the queue that match the the destination spawner object
        /// </summary>
        /// <param name="spawner">the behavior node to match in the queue</param>
        /// <returns>a queue of requests with the same spawner object</returns>
        private List<AsyncLoadNode> findRequestsWithSameSpawner(ObjectSpawnerBehavior spawner)
        {
            List<AsyncLoadNode> nodes = new List<AsyncLoadNode>();

            foreach (AsyncLoadNode node in asyncRequests)
            {
                if ((node.behavior == spawner))
                {
                    nodes.Add(node);
                }
            }

            return nodes;
        }
    }
}
