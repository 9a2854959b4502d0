/*
 * Resolves a type name through Type.GetType first, then searches each assembly loaded in the
 * current AppDomain, returning the first match or null.
 */
using System;

namespace DM2WebLib
{
    public class ReflectionUtil
    {
        public static Type GetType(string typeName)
        {
            var type = Type.GetType(typeName);
            if (type != null) return type;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
