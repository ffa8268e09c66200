/*
 * Turns an enum value into display text, using the EnumDescription on its member when present and
 * the value's name otherwise.
 */
using System;
using System.Reflection;

namespace ELLEDEX.Framework.Common
{
    public static class EnumExtension
    {
        public static string ToDescription(Enum enumeration)
        {
            Type type = enumeration.GetType();
            // Flag combinations such as "A, B" and undefined values such as "5" match no single
            // member, so GetMember returns an empty array and the plain ToString result is used.
            MemberInfo[] memberInfo = type.GetMember(enumeration.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(EnumDescription), false);
                if (attributes != null && attributes.Length > 0)
                {
                    return ((EnumDescription)attributes[0]).Text;
                }
            }
            return enumeration.ToString();
        }
    }
}
