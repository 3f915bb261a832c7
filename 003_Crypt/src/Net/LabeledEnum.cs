using System;
using System.Reflection;

namespace Net
{
    /// <summary>
    /// Usage: if you have enum Platform { Linux, MacOSX, Windows }, you can set the text to be set when setting an enum
    /// to Platform.Linux by doing the following.
    /// 
    /// enum Platform {
    ///     [LabeledEnum("LINUX")] Linux,
    ///     [LabeledEnum("OSX")] MacOSX,
    ///     [LabeledEnum("WIN")] Windows
    /// }
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class LabeledEnum : Attribute
    {
        private string label;

        public LabeledEnum(string _label)
        {
            label = _label;
        }

        /// <summary>
        /// Either gets the label attached to the LabeledEnum attribute or an empty string on fail.
        /// </summary>
        /// <param name="_value">Value.</param>
        public static string ToLabel(Enum _value)
        {
            Type type = _value.GetType();
            // For a value with no named member, such as a combined flag, name is null and GetField
            // throws.
            string name = Enum.GetName(type, _value);
            LabeledEnum[] attrs = (LabeledEnum[])type.GetField(name).GetCustomAttributes(typeof(LabeledEnum), false);
            if (attrs != null && attrs.Length > 0)
            {
                return attrs[0].label;
            }
            return string.Empty;
        }

        /// <summary>
        /// For generic typing. Gets the first enum from a list of it.
        /// Then we check each enum while comparing the string versions of enum Labels.
        /// If no label matches, return the first enum in the list.
        /// </summary>
        public static T ToEnum<T> (string _value)
        {
            // Element 0 of Enum.GetValues is the lowest value by unsigned magnitude, not the first
            // declared member, and is what unmatched labels return. An enum with no members throws
            // here.
            T ret = (T)Enum.GetValues(typeof(T)).GetValue(0);
            foreach (T t in Enum.GetValues(typeof(T)))
            {
                Type type = t.GetType();

                // Aliased members share one name, so only that name's attribute is ever checked.
                string name = Enum.GetName(type, t);
                LabeledEnum[] attrs = (LabeledEnum[])type.GetField(name).GetCustomAttributes(typeof(LabeledEnum), false);
                // string.Compare uses culture-sensitive, case-sensitive comparison; a null _value
                // matches no label. If two members share a label, the lowest value wins.
                if (attrs != null && attrs.Length > 0 && string.Compare(attrs[0].label, _value) == 0)
                {
                    return t;
                }
            }
            return ret;
        }
    }
}
