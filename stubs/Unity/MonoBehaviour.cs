// Stand-in for Unity's MonoBehaviour: StartCoroutine runs a routine to its first yield at once, then one step a frame
// on this stand-in's own frame loop (a background thread, about 60 frames a second). A routine that throws is logged
// and stopped, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class MonoBehaviour : Object
    {
        private static readonly List<IEnumerator> Running = new List<IEnumerator>();
        private static Thread FrameLoop;

        public void StartCoroutine(IEnumerator routine)
        {
            if (!Step(routine))
                return;
            lock (Running)
            {
                Running.Add(routine);
                if (FrameLoop == null)
                {
                    FrameLoop = new Thread(RunFrames) { IsBackground = true, Name = "Frame loop" };
                    FrameLoop.Start();
                }
            }
        }

        private static bool Step(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        private static void RunFrames()
        {
            while (true)
            {
                Thread.Sleep(16);
                IEnumerator[] frame;
                lock (Running)
                    frame = Running.ToArray();
                foreach (var routine in frame)
                    if (!Step(routine))
                        lock (Running)
                            Running.Remove(routine);
            }
        }
    }
}
