/*
 * Holds callbacks that run after a number of frames or seconds. init must run before any add or
 * Update call, because the list is null until then. The owner then calls Update once per frame,
 * which counts each node down and, after the scan, invokes and removes the nodes that reached
 * zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.dalvalin.space
{
    public class DelayRequestQueue
    {
        public delegate void FrameDelayDelegate();

        private List<DelayRequestNode> delayRequests;

        public DelayRequestQueue()
        {
            delayRequests = null;
        }
        public void init()
        {
            delayRequests = new List<DelayRequestNode>();
        }
        public void deinit()
        {
            delayRequests.Clear();
        }
        public void Update()
        {
            if (getRequestCount() == 0)
                return;

            // Due nodes are collected first and fired afterward, so removals never shift indices
            // inside this loop. A callback that adds a request is not counted down in the same
            // frame.
            List<DelayRequestNode> delayList= new List<DelayRequestNode>();
            DelayRequestNode tempnode;
            for (int i = 0; i < delayRequests.Count; i++)
            {
                tempnode = delayRequests[i];
                if (tempnode.isFrameDelay)
                {
                    // A frame count of 1 fires on the first Update after queuing; 0 or a negative
                    // count fires then too, because the check is <= 0.
                    tempnode.delayCount--;
                    if (tempnode.delayCount <= 0)
                        delayList.Add(tempnode);
                }
                else
                {
                    // Uses scaled Time.deltaTime, so the 0.2 default fires once the summed frame
                    // times reach 0.2, around the 12th frame at 60 fps. A zero time scale holds
                    // the node indefinitely.
                    tempnode.delayTime = tempnode.delayTime - Time.deltaTime;
                    if (tempnode.delayTime <= 0)
                        delayList.Add(tempnode);
                }
            }
            if (delayList.Count > 0)
                completeRequests(delayList);

        }
        public class DelayRequestNode
        {
            public bool isFrameDelay;
            public int delayCount;
            public float delayTime;
            public DelayRequestQueue.FrameDelayDelegate action;
            public string parameter;
            public DelayRequestNode(bool isframedelay = true, int delaycount = 0, float delaytime = 0.0f, FrameDelayDelegate delayaction = null, string actionparameter = "")
            {
                this.isFrameDelay = isframedelay;
                this.delayCount = delaycount;
                this.delayTime = delaytime;
                this.action = delayaction;
                this.parameter = actionparameter;
            }
        }

        public int getRequestCount()
        {
            return delayRequests.Count;
        }
        public void addFrameRequest(FrameDelayDelegate frameDelayDel, int frameDelay = 1, string parameter = "")
        {
            DelayRequestNode node = new DelayRequestNode(true, frameDelay, 0f, frameDelayDel, parameter);
            delayRequests.Add(node);
        }
        public void addTimeRequest(FrameDelayDelegate frameDelayDel, float timeDeley = 0.2f, string parameter = "")
        {
            DelayRequestNode node = new DelayRequestNode(false, 0, timeDeley, frameDelayDel, parameter);
            delayRequests.Add(node);
        }

        private void completeRequests(List<DelayRequestNode> delayList)
        {
            foreach (DelayRequestNode node in delayList)
            {
                node.action.Invoke();
                delayRequests.Remove(node);
            }

        }
    }
     
}
