/*
 * Attaches a string label to enum members and converts between the two by reflection. ToLabel
 * returns the label on a value's field, or an empty string if it has none. ToEnum scans every
 * value for a case-sensitive label match and falls back to the first value Enum.GetValues returns.
 */
using System;
using System.Reflection;

namespace Net
{
[AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=false)]
public class LabeledEnum : Attribute
{
	private string label;

	public LabeledEnum(string _label)
	{
		label = _label;
	}

	public static string ToLabel(System.Enum _value)
	{
		Type target_type = _value.GetType();
		string target_name = Enum.GetName(target_type, _value);
		LabeledEnum[] info_list = (LabeledEnum[])target_type.GetField(target_name).GetCustomAttributes(typeof(LabeledEnum), false);
		return info_list!=null && info_list.Length>0 ? info_list[0].label : string.Empty;
	}

	public static T ToEnum<T>(string _value)
	{
		T default_value = (T)Enum.GetValues(typeof(T)).GetValue(0);
		foreach(T item in Enum.GetValues(typeof(T)))
		{
			Type target_type = item.GetType();
            string target_name = Enum.GetName(target_type, item);
            LabeledEnum[] info_list = (LabeledEnum[])target_type.GetField(target_name).GetCustomAttributes(typeof(LabeledEnum), false);
            if (info_list != null && info_list.Length > 0 && string.Compare(info_list[0].label, _value)==0)
			{
				return item;
			}
		}
		return default_value;
	}
}
}
