/*
 * Invokes a reflected method and returns a plain result, blocking on Task and ValueTask return
 * values so callers receive the awaited value synchronously.
 */
using System.Reflection;

namespace TaldeLix.Services.Server.SignalRs;

public static class ExtensionMethods
{
    public static object? InvokeMethod(this MethodInfo methodInfo, object obj, params object?[]? parameters)
    {
        var methodCall = methodInfo.Invoke(obj, parameters);

        if (methodCall == null)
            return null;

        if (methodCall is Task task)
        {
            // GetResult rethrows the task's own exception rather than wrapping it in an
            // AggregateException.
            task.GetAwaiter().GetResult();
            var type = task.GetType();
            // Checked against the declared return type, so a method declared as returning
            // non-generic Task yields null even when its runtime task object is a generic type.
            if (type.IsGenericType && methodInfo.ReturnType != typeof(Task))
            {
                var resultProperty = type.GetProperty("Result");
                if (resultProperty != null)
                {
                    return resultProperty.GetValue(task);
                }
            }
            return null;
        }

        var returnType = methodCall.GetType();
        // ValueTask<T> is converted through a reflected AsTask call because T is not known at
        // compile time, and its Result is returned.
        if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(ValueTask<>))
        {
            var asTaskMethod = returnType.GetMethod("AsTask");
            if (asTaskMethod != null)
            {
                var taskObj = (Task)asTaskMethod.Invoke(methodCall, null)!;
                taskObj.GetAwaiter().GetResult();
                var resultProperty = taskObj.GetType().GetProperty("Result");
                return resultProperty?.GetValue(taskObj);
            }
        }

        // A non-generic ValueTask is awaited and yields null. Any other value is returned
        // unchanged.
        if (methodCall is ValueTask valueTask)
        {
            valueTask.AsTask().GetAwaiter().GetResult();
            return null;
        }

        return methodCall;
    }
}
