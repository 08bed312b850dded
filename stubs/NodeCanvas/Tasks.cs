// Stand-in for NodeCanvas.Tasks.Actions and NodeCanvas.Tasks.Conditions (NodeCanvas), written for the .NET build: the generic
// tasks the AOT list names; the variable and list ones work plainly, the event and message ones are inert.
using System.Collections.Generic;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    public class SetVariable<T> : ActionTask
    {
        public BBParameter<T> valueA = new BBParameter<T>();
        public BBParameter<T> valueB = new BBParameter<T>();
        protected override void OnExecute() { valueA.value = valueB.value; EndAction(); }
    }

    public class AddElementToList<T> : ActionTask
    {
        public BBParameter<List<T>> targetList = new BBParameter<List<T>>();
        public BBParameter<T> targetElement = new BBParameter<T>();
        protected override void OnExecute() { targetList.value.Add(targetElement.value); EndAction(); }
    }

    public class InsertElementToList<T> : ActionTask
    {
        public BBParameter<List<T>> targetList = new BBParameter<List<T>>();
        public BBParameter<int> targetIndex = new BBParameter<int>();
        public BBParameter<T> targetElement = new BBParameter<T>();
        protected override void OnExecute()
        {
            bool ok = targetIndex.value >= 0 && targetIndex.value <= targetList.value.Count;
            if (ok) targetList.value.Insert(targetIndex.value, targetElement.value);
            EndAction(ok);
        }
    }

    public class RemoveElementFromList<T> : ActionTask
    {
        public BBParameter<List<T>> targetList = new BBParameter<List<T>>();
        public BBParameter<T> targetElement = new BBParameter<T>();
        protected override void OnExecute() { targetList.value.Remove(targetElement.value); EndAction(); }
    }

    public class GetIndexOfElement<T> : ActionTask
    {
        public BBParameter<List<T>> targetList = new BBParameter<List<T>>();
        public BBParameter<T> targetObject = new BBParameter<T>();
        public BBParameter<int> saveIndexAs = new BBParameter<int>();
        protected override void OnExecute() { saveIndexAs.value = targetList.value.IndexOf(targetObject.value); EndAction(); }
    }

    public class PickListElement<T> : ActionTask
    {
        public BBParameter<List<T>> targetList = new BBParameter<List<T>>();
        public BBParameter<int> index = new BBParameter<int>();
        public BBParameter<T> saveAs = new BBParameter<T>();
        protected override void OnExecute()
        {
            bool ok = index.value >= 0 && index.value < targetList.value.Count;
            if (ok) saveAs.value = targetList.value[index.value];
            EndAction(ok);
        }
    }

    public class PickRandomListElement<T> : ActionTask
    {
        public BBParameter<List<T>> targetList = new BBParameter<List<T>>();
        public BBParameter<T> saveAs = new BBParameter<T>();
        protected override void OnExecute()
        {
            bool ok = targetList.value.Count > 0;
            if (ok) saveAs.value = targetList.value[Random.Range(0, targetList.value.Count)];
            EndAction(ok);
        }
    }

    public class SetListElement<T> : ActionTask
    {
        public BBParameter<List<T>> targetList = new BBParameter<List<T>>();
        public BBParameter<int> index = new BBParameter<int>();
        public BBParameter<T> newValue = new BBParameter<T>();
        protected override void OnExecute()
        {
            bool ok = index.value >= 0 && index.value < targetList.value.Count;
            if (ok) targetList.value[index.value] = newValue.value;
            EndAction(ok);
        }
    }

    /// <summary>
    /// No member is overridden in these three, so ExecuteAction keeps each of them Running on every
    /// tick until EndAction or Interrupt is called. The NodeCanvas tasks of these names send their
    /// event or message and then end.
    /// </summary>
    public class SendEvent<T> : ActionTask { }
    public class SendEventToObjects<T> : ActionTask { }
    public class SendMessage<T> : ActionTask { }
}

namespace NodeCanvas.Tasks.Conditions
{
    public class CheckVariable<T> : ConditionTask
    {
        public BBParameter<T> valueA = new BBParameter<T>();
        public BBParameter<T> valueB = new BBParameter<T>();
        protected override bool OnCheck() => EqualityComparer<T>.Default.Equals(valueA.value, valueB.value);
    }

    public class ListContainsElement<T> : ConditionTask
    {
        public BBParameter<List<T>> targetList = new BBParameter<List<T>>();
        public BBParameter<T> checkElement = new BBParameter<T>();
        protected override bool OnCheck() => targetList.value.Contains(checkElement.value);
    }

    /// <summary>
    /// These four leave OnCheck at its default of true. Once Set succeeds, each one passes every
    /// time it is checked, or never when invert is set. The NodeCanvas conditions of these names
    /// pass only when their event arrives.
    /// </summary>
    public class CheckEvent<T> : ConditionTask { }
    public class CheckEventValue<T> : ConditionTask { }
    public class CheckCSharpEvent<T> : ConditionTask { }
    public class CheckStaticCSharpEvent<T> : ConditionTask { }
}
