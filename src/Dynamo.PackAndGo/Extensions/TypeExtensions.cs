using System;

namespace GenerativeDesign.Dynamo.PackAndGo.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Determines whether an object is an instance of a generic type.
        /// <see href="https://stackoverflow.com/a/15205103"/>
        /// </summary>
        /// <param name="generic">(e.g. List&lt;&gt;).</param>
        /// <param name="toCheck">Instance of class to check (e.g. List&lt;string&gt;).</param>
        public static bool IsRawGenericAssignableFrom(this Type generic, Type toCheck)
        {
            while (toCheck != null && toCheck != typeof(object))
            {
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }
    }
}
