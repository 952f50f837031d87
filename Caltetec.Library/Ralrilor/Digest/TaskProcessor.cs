/*
 * Tracks a task's lifecycle as a ProcessorState value. Subclasses advance it through Start,
 * SuccessfulFinished, Stop and TerminatedFinished, and TaskDispatcher reads it to decide when to
 * start a task and when it is finished.
 */
namespace Ralrilor.Digest
{
    public enum ProcessorState
    {
        Unstarted,
        Executing,
        Done,
        TerminationRequired,
        Terminated,
        Stopped,
    }

    public class TaskProcessor
    {
        #region Properties
        private ProcessorState state = ProcessorState.Unstarted;

        public ProcessorState State
        {
            get
            {
                return state;
            }
        }
        #endregion
        public virtual void Start()
        {
            state = ProcessorState.Executing;
        }

        /// <summary>
        /// Only an executing task can become Done; the call is ignored in any other state.
        /// </summary>
        protected virtual void SuccessfulFinished()
        {
            if (state == ProcessorState .Executing)
            {
                state = ProcessorState.Done;
            }
        }

        protected virtual void TerminatedFinished()
        {
            if (state == ProcessorState.TerminationRequired)
            {
                state = ProcessorState.Terminated;
            }
        }

        public virtual void Stop()
        {            
            // An executing task only gets a termination request and reaches Terminated only when
            // TerminatedFinished is called. An unstarted task is terminated at once, and Done or
            // terminated tasks are left unchanged.
            if (state == ProcessorState.Executing)
            {
                state = ProcessorState.TerminationRequired;
            }            
            if (state == ProcessorState.Unstarted)
            {
                state = ProcessorState.Terminated;
            }
        }

        public bool IsExecuting()
        {
            return State == ProcessorState.Executing;
        }

        public bool IsTerminationRequired()
        {
            return State == ProcessorState.TerminationRequired;
        }

        /// <summary>
        /// Unlike Stop, this sets TerminationRequired from any state, including Unstarted or Done.
        /// </summary>
        public void NeedTerminate()
        {
            state = ProcessorState.TerminationRequired;
        }

        public bool IsFinished()
        {
            return State == ProcessorState.Done || State == ProcessorState.Terminated;
        }
    }
}
