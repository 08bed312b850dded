// Stand-in for NodeCanvas.Framework.Internal (NodeCanvas), written for the .NET build: the reflection wrappers the AOT list names, inert.
namespace NodeCanvas.Framework.Internal
{
    public class ReflectedAction<T1> { }
    public class ReflectedFunction<TResult> { }
}
