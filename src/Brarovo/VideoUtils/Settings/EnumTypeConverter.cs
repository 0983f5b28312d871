/*
 * Converts enum values to and from strings. Each member's DescriptionAttribute text is used when
 * present, and the member name otherwise.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Brarovo.VideoUtils.Settings
{
  public class EnumTypeConverter : EnumConverter
  {
    private Type _enumType;

    public EnumTypeConverter(Type type) : base(type)
    {
      _enumType = type;
    }

    /// <summary>
    /// Only string targets are offered, and CanConvertFrom mirrors this for sources.
    /// </summary>
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
    {
      return destType == typeof (string);
    }

    /// <summary>
    /// Finds the enum field through its name and returns its Description. For example, a member Hd
    /// marked [Description("High")] gives "High", while an unmarked member gives its own name.
    /// </summary>
    public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
    {
      DescriptionAttribute description =
        (DescriptionAttribute)
          Attribute.GetCustomAttribute(_enumType.GetField(Enum.GetName(_enumType, value)),
            typeof (DescriptionAttribute));
      if (description != null)
      {
        return description.Description;
      }
      return value.ToString();
    }

    public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type srcType)
    {
      return srcType == typeof (string);
    }

    /// <summary>
    /// Descriptions are matched first, exactly and case-sensitively, and if two members share one,
    /// the first found wins. Failing that, the text is parsed as a member name, and Enum.Parse
    /// throws ArgumentException when nothing matches.
    /// </summary>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      foreach (var field in _enumType.GetFields())
      {
        DescriptionAttribute description =
          (DescriptionAttribute) Attribute.GetCustomAttribute(field, typeof (DescriptionAttribute));
        if (description != null && (string) value == description.Description)
        {
          return Enum.Parse(_enumType, field.Name);
        }
      }
      return Enum.Parse(_enumType, (string) value);
    }
  }
}
