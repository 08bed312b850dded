/*
 * Orders a MonoBehaviour's messages against the others': lower order runs first, 0 is the default.
 */
using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class ScriptExecutionOrderAttribute : Attribute
{
    public int order;

    public ScriptExecutionOrderAttribute(int order)
    {
        this.order = order;
    }
}
