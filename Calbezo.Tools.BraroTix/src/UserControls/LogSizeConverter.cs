/*
 * Formats long values as capacity strings through Common.GetCapacityString using the byte unit.
 * Any other value, including null, is returned unchanged, and ConvertBack returns its input as it
 * is.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Calbezo.Tools.BraroTix.Classes;

namespace Calbezo.Tools.BraroTix.UserControls
{
  public class LogSizeConverter : IValueConverter
  {
    public object Convert( object theValue, Type theTargetType, object theParamater, CultureInfo theCultureInfo )
    {
      string s = string.Empty;

      if( theValue != null )
      {
        if( theValue is long )
        {
          // The boxed long is unboxed through a nullable cast. The earlier null and type checks
          // mean .Value always has a value here.
          s = Common.GetCapacityString( ( ( long? ) theValue ).Value, Common.CapacityUnit.Byte );
          return s;
        }
      }
      return theValue;
    }

    public object ConvertBack( object theValue, Type theTargetType, object theParamater, CultureInfo theCultureInfo )
    {
      return theValue;
    }
  }
}
