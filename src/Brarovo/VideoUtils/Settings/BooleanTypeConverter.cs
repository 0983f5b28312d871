/*
 * Converts booleans to and from the localized yes/no resource texts.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using VideoUtils.Properties;

namespace Brarovo.VideoUtils.Settings
{
  public class BooleanTypeConverter : BooleanConverter
  {
    /// <summary>
    /// Ignores destType and culture and always returns one of the two texts. value must be a bool,
    /// or the cast throws.
    /// </summary>
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
    {
      if ((bool) value == false)
      {
        return Resources.BooleanTypeConverterNo;
      }
      else
      {
        return Resources.BooleanTypeConverterYes;
      }
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      // Requires an exact, case-sensitive match with the yes text; any other string, including
      // null, gives false.
      return (string) value == Resources.BooleanTypeConverterYes;
    }
  }
}
