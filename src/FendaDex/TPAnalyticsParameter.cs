/*
 * Holds one analytics key, its string or double value and a type tag, and prints them as
 * key=value.
 */
namespace FendaDex
{
  public struct AnalyticsParameter
  {
      public readonly ParameterType parameterType;
      public readonly string parameterKey;
      public readonly object parameterValue;

      public AnalyticsParameter(string parameterKey, string parameterValue)
      {
          this.parameterKey = parameterKey;
          // A null string is stored as the text null, so this constructor never stores a null
          // value.
          this.parameterValue = parameterValue ?? "null";
          parameterType = ParameterType.STRING;
      }

      public AnalyticsParameter(string parameterKey, double parameterValue)
      {
          this.parameterKey = parameterKey;
          this.parameterValue = parameterValue;
          parameterType = ParameterType.DOUBLE;
      }

      /// <summary>
      /// Bools become doubles tagged DOUBLE: true is stored as 1 and false as 0, so ToString gives
      /// complete=1.
      /// </summary>
      public AnalyticsParameter(string parameterKey, bool parameterValue) :
          this(parameterKey, parameterValue ? 1D : 0D)
      {
      }

      public override string ToString() => Extensions.FormatInvariant("{0}={1}", new object[] { parameterKey, parameterValue });
  }
}
