/*
 * Runs queued TaskProcessor objects on a background thread, with at most MaxActiveTaskCount
 * started at once and at most MaxAnticipantTaskCount waiting in a FIFO queue. Callers enqueue with
 * TryAddTask, which refuses when the queue is full. About every 20 ms, Manage drops finished tasks
 * from the active list and starts waiting ones until the active limit is reached. The dispatcher
 * is itself a TaskProcessor, so Start launches the thread and a termination request ends the loop.
 */
using System.Collections.Generic;
using System.Threading;

namespace Ralrilor.Digest
{
    public class TaskDispatcher : TaskProcessor
    {
        #region Fields
        public readonly string Identifier = "TaskDispatcher";

        private int maxActiveTaskCount = 5;
        private int maxAnticipantTaskCount = 5;


        /// <summary>
        /// Manage locks activeTasks before anticipantTasks, and any new code that takes both locks
        /// must keep that order so they cannot deadlock.
        /// </summary>
        protected List<TaskProcessor> activeTasks = new List<TaskProcessor>();
        protected Queue<TaskProcessor> anticipantTasks = new Queue<TaskProcessor>();

        /// <summary>
        /// Created in each constructor and again in Restart, because a Thread that has already been
        /// started cannot be started a second time.
        /// </summary>
        private Thread mainThread;
        #endregion


        #region Properties
        /// <summary>
        /// Read by Manage on each pass, so a change takes effect on the next pass. Lowering it does
        /// not stop tasks that are already active.
        /// </summary>
        public int MaxActiveTaskCount
        {
            get
            {
                return maxActiveTaskCount;
            }
            set
            {
                maxActiveTaskCount = value;
            }
        }

        public int MaxAnticipantTaskCount
        {
            get
            {
                return maxAnticipantTaskCount;
            }
            set
            {
                maxAnticipantTaskCount = value;
            }
        }

        public int CountActiveTasks
        {
            get
            {
                int count;
                lock (activeTasks)
                {
                    count = activeTasks.Count;
                }
                return count;
            }
                
        }

        public int CountAnticipantTasks
        {
            get
            {
                int count;
                lock (anticipantTasks)
                {
                    count = anticipantTasks.Count;
                }
                return count;
            }

        }

        public List<TaskProcessor> ActiveTask
        {
            get
            {
                List<TaskProcessor> list;
                lock (activeTasks)
                {
                    // Returns a copy taken under the lock, so callers can iterate it while Manage
                    // keeps changing the list.
                    list = new List<TaskProcessor>(activeTasks);
                }
                return list;
            }
        }

        #endregion

        #region Constructors
        public TaskDispatcher()
        {
            mainThread = new Thread(Manage);
            mainThread.IsBackground = true;
        }

        public TaskDispatcher(int maxActiveTaskCount, int maxAnticipantTaskCount)
        {
            mainThread = new Thread(Manage);
            mainThread.IsBackground = true;

            this.maxActiveTaskCount = maxActiveTaskCount;
            this.maxAnticipantTaskCount = maxAnticipantTaskCount;
        }

        public TaskDispatcher(int maxActiveTaskCount, int maxAnticipantTaskCount, ThreadPriority priority)
        {
            mainThread = new Thread(Manage);
            mainThread.IsBackground = true;
            mainThread.Priority = priority;

            this.maxActiveTaskCount = maxActiveTaskCount;
            this.maxAnticipantTaskCount = maxAnticipantTaskCount;
        }
        #endregion


        #region Public Methods
        public bool TryAddTask(TaskProcessor task)
        {
            lock (anticipantTasks)
            {
                // With a limit of 5, a task is accepted while 4 wait and refused once 5 wait. A
                // limit of 0 or less refuses every task.
                if (anticipantTasks.Count >= maxAnticipantTaskCount)
                {
                    return false;
                }
                else
                {
                    anticipantTasks.Enqueue(task);
                    return true;
                }
            }
        }

        public override void Start()
        {
            base.Start();
            mainThread.Start();
        }

        public override void Stop()
        {
            base.Stop();
            // base.Stop has already moved an executing dispatcher to TerminationRequired, so
            // TerminatedFinished below brings it to Terminated.
            mainThread.Abort();
            TerminatedFinished();
        }

        public virtual void Restart()
        {
            Stop();
            mainThread = new Thread(Manage);
            mainThread.IsBackground = true;
            Start();         
        }
        #endregion

        #region Internal Process
        virtual protected void Manage()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        List<TaskProcessor> shouldBeRemoved = new List<TaskProcessor>();
                        lock (activeTasks)
                        {
                            for (int i = 0; i < activeTasks.Count; i++)
                            {
                                if (activeTasks[i].IsFinished())
                                {
                                    shouldBeRemoved.Add(activeTasks[i]);
                                }
                            }

                            foreach (TaskProcessor processor in shouldBeRemoved)
                            {
                                activeTasks.Remove(processor);
                            }

                            lock (anticipantTasks)
                            {
                                // Example: with a limit of 5, 3 active and 4 queued, two tasks are
                                // dequeued and started and two stay queued. A dequeued task that
                                // is not Unstarted is dropped without being started or queued
                                // again.
                                while (activeTasks.Count < MaxActiveTaskCount && anticipantTasks.Count > 0)
                                {
                                    TaskProcessor task = anticipantTasks.Dequeue();
                                    if (task.State == ProcessorState.Unstarted)
                                    {
                                        activeTasks.Add(task);
                                        task.Start();
                                    }

                                }
                            }
                        }

                        // The sleep keeps the loop from spinning. The termination check comes
                        // after it, so a request set through NeedTerminate is seen on the current
                        // pass.
                        Thread.Sleep(20);

                        if (IsTerminationRequired())
                        {
                            TerminatedFinished();
                            break;
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        //do nothing 
                    }
                    catch (System.Exception e)
                    {
                        // Other exceptions are logged as Exception entries, which also reach the
                        // event log, and the loop goes on to its next pass.
                        LogStream.AddString(MessageCategory.Exception, "[" + Identifier + "]" + e.ToString());
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //do nothing 
            }
        }
        #endregion


    }
}
