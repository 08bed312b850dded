// Stand-in for NodeCanvas.Framework (NodeCanvas), written for the .NET build: tasks with agent, blackboard and lifecycle, blackboard variables and BBParameter.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
    /// <summary>
    /// This stub defines only four statuses, whereas the NodeCanvas Status enum also has Error and
    /// Optional.
    /// </summary>
    public enum Status { Failure = 0, Success = 1, Running = 2, Resting = 3 }

    public abstract class Task
    {
        [NonSerialized] Component _agent;
        [NonSerialized] IBlackboard _blackboard;
        [NonSerialized] bool initialized;
        [NonSerialized] string error;

        public Component agent => _agent;
        public IBlackboard blackboard
        {
            get => _blackboard;
            set
            {
                _blackboard = value;
                for (var t = GetType(); t != typeof(Task); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(this) is BBParameter p) p.bb = value;
            }
        }
        public virtual string name => GetType().Name;
        public virtual Type agentType => null;

        protected virtual string OnInit() => null;

        // Once, at the first execution: the agent is resolved on the owner's GameObject, the blackboard set, then OnInit.
        internal bool Set(Component owner, IBlackboard bb)
        {
            if (initialized) return error == null;
            initialized = true;
            _agent = agentType == null ? owner : owner.GetComponent(agentType);
            blackboard = bb;
            error = _agent == null ? "Failed to resolve agent of type " + agentType.Name : OnInit();
            if (error != null) Debug.LogError("Task '" + name + "': " + error);
            return error == null;
        }

        internal Task Clone()
        {
            var copy = (Task)MemberwiseClone();
            for (var t = GetType(); t != typeof(Task); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(this) is BBParameter p) f.SetValue(copy, p.Clone());
            return copy;
        }
    }

    public abstract class ActionTask : Task
    {
        [NonSerialized] Status status = Status.Resting;
        public bool isRunning { get; private set; }

        protected virtual void OnExecute() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnStop() { }
        protected virtual void OnPause() { }

        public void EndAction() => EndAction(true);
        public void EndAction(bool success)
        {
            if (!isRunning) return;
            isRunning = false;
            status = success ? Status.Success : Status.Failure;
            OnStop();
        }

        // OnExecute when it starts, then OnUpdate each tick while running (the first tick included); Running until EndAction.
        internal Status ExecuteAction(Component owner, IBlackboard bb)
        {
            if (!isRunning)
            {
                if (!Set(owner, bb)) return Status.Failure;
                isRunning = true;
                status = Status.Running;
                OnExecute();
                if (!isRunning) return status;
            }
            OnUpdate();
            return isRunning ? Status.Running : status;
        }

        internal void Interrupt()
        {
            if (!isRunning) return;
            isRunning = false;
            status = Status.Resting;
            OnStop();
        }

        internal void Pause() { if (isRunning) OnPause(); }
    }

    public abstract class ActionTask<T> : ActionTask where T : class
    {
        public override Type agentType => typeof(T);
        public new T agent => base.agent as T;
    }

    public abstract class ConditionTask : Task
    {
        public bool invert;
        protected virtual bool OnCheck() => true;
        internal bool CheckCondition(Component owner, IBlackboard bb) => Set(owner, bb) && OnCheck() != invert;
    }

    public abstract class ConditionTask<T> : ConditionTask where T : class
    {
        public override Type agentType => typeof(T);
        public new T agent => base.agent as T;
    }

    public interface IBlackboard
    {
        Dictionary<string, Variable> variables { get; set; }
        T GetValue<T>(string varName);
        Variable SetValue(string varName, object value);
        Variable<T> GetVariable<T>(string varName);
        Variable<T> AddVariable<T>(string varName);
        bool RemoveVariable(string varName);
        bool RemoveVariable<T>(string varName);
    }

    public class Blackboard : MonoBehaviour, IBlackboard
    {
        public Dictionary<string, Variable> variables { get; set; } = new Dictionary<string, Variable>();

        public T GetValue<T>(string varName) => variables.TryGetValue(varName, out var v) && v.value is T t ? t : default;

        public Variable SetValue(string varName, object value)
        {
            if (!variables.TryGetValue(varName, out var v))
            {
                v = (Variable)Activator.CreateInstance(typeof(Variable<>).MakeGenericType(value?.GetType() ?? typeof(object)));
                v.name = varName;
                variables[varName] = v;
            }
            else if (value != null && !v.varType.IsInstanceOfType(value))
            {
                Debug.LogError("Blackboard variable '" + varName + "' is a " + v.varType.Name + ", not a " + value.GetType().Name);
                return null;
            }
            v.value = value;
            return v;
        }

        public Variable<T> GetVariable<T>(string varName) => variables.TryGetValue(varName, out var v) ? v as Variable<T> : null;

        public Variable<T> AddVariable<T>(string varName)
        {
            if (variables.TryGetValue(varName, out var old) && old is Variable<T> same) return same;
            var v = new Variable<T> { name = varName };
            variables[varName] = v;
            return v;
        }

        public bool RemoveVariable(string varName) => variables.Remove(varName);
        public bool RemoveVariable<T>(string varName) => variables.Remove(varName);
    }

    public abstract class Variable
    {
        public string name { get; set; }
        public object value { get => objectValue; set => objectValue = value; }
        protected abstract object objectValue { get; set; }
        public abstract Type varType { get; }
    }

    public class Variable<T> : Variable
    {
        T _value;
        public new T value { get => _value; set => _value = value; }
        protected override object objectValue { get => _value; set => _value = value == null ? default : (T)value; }
        public override Type varType => typeof(T);
        public T GetValue() => _value;
        public void SetValue(T newValue) => _value = newValue;
    }

    // Bound to the blackboard variable called `name` when a name is set, else holds its own value.
    public abstract class BBParameter
    {
        public string name { get; set; }
        public IBlackboard bb { get; set; }
        public bool useBlackboard => !string.IsNullOrEmpty(name);
        internal BBParameter Clone() => (BBParameter)MemberwiseClone();
    }

    public class BBParameter<T> : BBParameter
    {
        T _value;
        public T value
        {
            get => useBlackboard && bb != null ? bb.GetValue<T>(name) : _value;
            set { if (useBlackboard && bb != null) bb.SetValue(name, value); else _value = value; }
        }
    }
}
