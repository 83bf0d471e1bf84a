/*
 * Turns an enum value into display text when the target is a string. The value's name is looked up
 * as a field of its enum type, and the first DescriptionAttribute text on that field is used if it
 * is non-empty; otherwise the name itself is used. Other target types go to the base
 * EnumConverter.
 */
using System;
using System.ComponentModel;

namespace ELLEDEX.UI.Commons.Converter
{
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
                    // No field matches when the name is not a single member, such as a combined
                    // flags value "A, B" or an undefined number "5". Those values, and a null
                    // value, fall through to the empty string.
                    if (null != fi)
                    {
                        DescriptionAttribute[] attributes = ((DescriptionAttribute[])(fi.GetCustomAttributes(typeof(DescriptionAttribute), false)));
                        return ((attributes.Length > 0) && (!string.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
                    }
                }

                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
