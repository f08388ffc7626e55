/*
 * Builds a lookup from an integer message tag to the public method, on one object, that carries a
 * given TagAttribute type. When only a type is given, the object is first created through
 * Activator. The constructor that takes the object scans its methods once. Each entry keeps the
 * attribute, the MethodInfo and the parameter list, so a caller can find and invoke a method by
 * its tag.
 */
using System.Collections.Concurrent;
using System.Reflection;
using TaldeLix.Services.SignalRs;

namespace TaldeLix.Models.Server.DynamicMethods;

public partial class AcDynamicMethodCallModel<TAttribute> where TAttribute : TagAttribute
{
    public object InstanceObject { get; init; }
    public ConcurrentDictionary<int, AcMethodInfoModel<TAttribute>> MethodsByMessageTag { get; init; }

    /// <summary>
    /// Passes a null argument array, so Activator uses the type's parameterless constructor.
    /// </summary>
    public AcDynamicMethodCallModel(Type instanceObjectType) : this(instanceObjectType, null)
    { }

    public AcDynamicMethodCallModel(Type instanceObjectType, params object[] constructorParams) :
        this(Activator.CreateInstance(instanceObjectType, constructorParams))
    { }

    /// <summary>
    /// Maps each public method of the instance that carries TAttribute by its message tag.
    /// </summary>
    public AcDynamicMethodCallModel(object instanceObject)
    {
        InstanceObject = instanceObject;
        MethodsByMessageTag = new ConcurrentDictionary<int, AcMethodInfoModel<TAttribute>>();

        // GetMethods returns public instance and static methods, including inherited ones. If two
        // methods share a MessageTag, the one enumerated later replaces the earlier entry.
        foreach (var methodInfo in instanceObject.GetType().GetMethods())
            if (methodInfo.GetCustomAttribute<TAttribute>() is { } attribute)
                MethodsByMessageTag[attribute.MessageTag] = new AcMethodInfoModel<TAttribute>(attribute, methodInfo);
    }
}

public class AcMethodInfoModel<TAttribute> where TAttribute : TagAttribute
{
    public TAttribute Attribute { get; init; }
    public MethodInfo MethodInfo { get; init; }
    public ParameterInfo[] ParamInfos { get; init; } = null!;

    public AcMethodInfoModel(TAttribute attribute, MethodInfo methodInfo)
    {
        Attribute = attribute;
        MethodInfo = methodInfo;
        // The parameters are read once here, so callers can reuse them for every invocation
        // without calling GetParameters again.
        ParameterInfo[] paramInfos = methodInfo.GetParameters();
        ParamInfos = paramInfos;
    }
}
