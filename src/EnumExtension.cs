/*
 * Reads attributes placed on enum members; Description returns a value's DescriptionAttribute
 * text, or null when there is none.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace DM2WebLib
{
    public static class EnumExtension
    {
        public static T GetCustomAttributes<T>(this Enum enumVal) where T : Attribute
        {
            object attr = null;
            // Finds the field named by the value's text; a combined flags value or undefined
            // number matches no field, giving default(T).
            var memInfo = enumVal.GetType().GetField(enumVal.ToString());
            if (memInfo != null)
            {
                // Passing false looks only at attributes placed directly on the field.
                var attributes = memInfo.GetCustomAttributes(typeof(T), false);
                attr = (attributes != null && attributes.Any()) ? attributes.First() : null;
            }
            return attr == null ? default(T) : (T)attr;
        }
        public static string Description (this Enum value)
        {
            //get attribute from enum value
            var attribute = value.GetCustomAttributes<DescriptionAttribute>();
            //return attribute description or null
            return attribute == null ? null : attribute.Description;
        }
    }
}
