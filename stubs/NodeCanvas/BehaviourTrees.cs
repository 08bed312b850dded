// Stand-in for NodeCanvas.BehaviourTrees (NodeCanvas), written for the .NET build: a behaviour tree asset read from Assets/ JSON
// (nodes and tasks named by "$type") and an owner component that ticks a copy of it every Update.
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.BehaviourTrees
{
    public class BehaviourTree : ScriptableObject
    {
        public BTNode root;
        public bool repeat = true;
    }

    public class BehaviourTreeOwner : MonoBehaviour
    {
        public BehaviourTree behaviour;
        IBlackboard bb;
        BehaviourTree source;
        BTNode root;
        bool startCalled;

        public IBlackboard blackboard
        {
            get
            {
                if (bb == null) bb = GetComponent<Blackboard>() ?? gameObject.AddComponent<Blackboard>();
                return bb;
            }
            set => bb = value;
        }
        public bool isRunning { get; private set; }
        public bool isPaused { get; private set; }

        void Start() { startCalled = true; if (behaviour) StartBehaviour(); }
        void OnEnable() { if (startCalled && behaviour) StartBehaviour(); }
        void OnDisable() => StopBehaviour();

        // Each owner runs its own copy of the asset's nodes and tasks; a paused behaviour resumes.
        public void StartBehaviour()
        {
            if (isRunning) { isPaused = false; return; }
            if (!behaviour) return;
            if (source != behaviour) { root = behaviour.root?.Clone(); source = behaviour; }
            isRunning = true;
            isPaused = false;
        }

        public void StopBehaviour()
        {
            if (!isRunning) return;
            isRunning = false;
            isPaused = false;
            root?.Reset();
        }

        public void PauseBehaviour()
        {
            if (!isRunning || isPaused) return;
            isPaused = true;
            root?.Pause();
        }

        void Update()
        {
            if (!isRunning || isPaused) return;
            if (root == null || root.Execute(this, blackboard) != Status.Running && !source.repeat) StopBehaviour();
        }
    }

    public abstract class BTNode
    {
        public Status status { get; private set; } = Status.Resting;

        // A node that is not running starts afresh; a finished node's next execution starts it again.
        internal Status Execute(Component owner, IBlackboard bb)
        {
            if (status != Status.Running) Restart();
            return status = OnExecute(owner, bb);
        }
        internal abstract Status OnExecute(Component owner, IBlackboard bb);
        internal virtual void Restart() { }
        internal virtual void Reset() { Restart(); status = Status.Resting; }
        internal virtual void Pause() { }
        internal virtual BTNode Clone() { var c = (BTNode)MemberwiseClone(); c.status = Status.Resting; return c; }
    }

    public abstract class BTComposite : BTNode
    {
        public List<BTNode> children = new List<BTNode>();
        internal override void Restart() { foreach (var c in children) c.Reset(); }
        internal override void Pause() { foreach (var c in children) c.Pause(); }
        internal override BTNode Clone() { var c = (BTComposite)base.Clone(); c.children = children.Select(x => x.Clone()).ToList(); return c; }
    }

    public abstract class BTDecorator : BTNode
    {
        public BTNode child;
        internal override void Restart() => child?.Reset();
        internal override void Pause() => child?.Pause();
        internal override BTNode Clone() { var c = (BTDecorator)base.Clone(); c.child = child?.Clone(); return c; }
    }

    // Runs its children in order: Failure at the first failure, Success when all succeed.
    public class Sequencer : BTComposite
    {
        int current;
        internal override void Restart() { base.Restart(); current = 0; }
        internal override Status OnExecute(Component owner, IBlackboard bb)
        {
            for (; current < children.Count; current++)
            {
                var s = children[current].Execute(owner, bb);
                if (s != Status.Success) return s;
            }
            return Status.Success;
        }
    }

    // Runs its children in order: Success at the first success, Failure when all fail.
    public class Selector : BTComposite
    {
        int current;
        internal override void Restart() { base.Restart(); current = 0; }
        internal override Status OnExecute(Component owner, IBlackboard bb)
        {
            for (; current < children.Count; current++)
            {
                var s = children[current].Execute(owner, bb);
                if (s != Status.Failure) return s;
            }
            return Status.Failure;
        }
    }

    public enum ParallelPolicy { FirstFailure, FirstSuccess, FirstSuccessOrFailure }

    // Ticks all children each tick (finished ones again only when dynamic); ends by its policy and interrupts the rest.
    public class Parallel : BTComposite
    {
        public ParallelPolicy policy;
        public bool dynamic;
        internal override Status OnExecute(Component owner, IBlackboard bb)
        {
            bool running = false;
            foreach (var c in children)
            {
                if (!dynamic && (c.status == Status.Success || c.status == Status.Failure)) continue;
                var s = c.Execute(owner, bb);
                if (s == Status.Failure && policy != ParallelPolicy.FirstSuccess || s == Status.Success && policy != ParallelPolicy.FirstFailure)
                {
                    base.Restart();
                    return s;
                }
                running |= s == Status.Running;
            }
            return running ? Status.Running : policy == ParallelPolicy.FirstSuccess ? Status.Failure : Status.Success;
        }
    }

    public class Inverter : BTDecorator
    {
        internal override Status OnExecute(Component owner, IBlackboard bb)
        {
            var s = child == null ? Status.Success : child.Execute(owner, bb);
            return s == Status.Success ? Status.Failure : s == Status.Failure ? Status.Success : s;
        }
    }

    // Runs its child again each time it finishes: repeatTimes times, or forever when repeatTimes is 0.
    public class Repeater : BTDecorator
    {
        /// <summary>
        /// Here a repeatTimes of 0 repeats forever. NodeCanvas's Repeater instead chooses between a
        /// count, repeat-until and forever through a separate repeaterMode.
        /// </summary>
        public int repeatTimes;
        int done;
        internal override void Restart() { base.Restart(); done = 0; }
        internal override Status OnExecute(Component owner, IBlackboard bb)
        {
            if (child == null) return Status.Success;
            var s = child.Execute(owner, bb);
            if (s == Status.Running) return s;
            if (repeatTimes > 0 && ++done >= repeatTimes) return s;
            child.Reset();
            return Status.Running;
        }
    }

    public class ActionNode : BTNode
    {
        public ActionTask action;
        internal override Status OnExecute(Component owner, IBlackboard bb) => action == null ? Status.Success : action.ExecuteAction(owner, bb);
        internal override void Reset() { action?.Interrupt(); base.Reset(); }
        internal override void Pause() => action?.Pause();
        internal override BTNode Clone() { var c = (ActionNode)base.Clone(); c.action = (ActionTask)action?.Clone(); return c; }
    }

    public class ConditionNode : BTNode
    {
        public ConditionTask condition;
        internal override Status OnExecute(Component owner, IBlackboard bb) => condition == null || condition.CheckCondition(owner, bb) ? Status.Success : Status.Failure;
        internal override BTNode Clone() { var c = (ConditionNode)base.Clone(); c.condition = (ConditionTask)condition?.Clone(); return c; }
    }
}
