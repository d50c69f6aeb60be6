/*
 * Delegate that calls a method on a target object with an argument array and returns the result.
 */
namespace BelvaTro.Common
{
    public delegate object LateBoundMethod(object target, object[] arguments);
}
