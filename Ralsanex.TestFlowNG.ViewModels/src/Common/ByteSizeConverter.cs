// ReSharper disable once CheckNamespace
namespace Ralsanex.TestFlowNG.ViewModels.Common
{
  public static class ByteSizeConverter
  {
    private static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

    /// <summary>
    /// Divides by 1024 until the rounded value drops below 1000. For example, 1536 becomes 1.5 with
    /// index 1, giving "1.5 KB", and 1000 becomes 0.9765625, shown as "1.0 KB".
    /// </summary>
    public static string SizeSuffix(long value, int decimalPlaces = 1)
    {
      if (value < 0)
      {
        return "-" + SizeSuffix(-value, 0);
      }

      int index = 0;
      decimal number = (decimal)value;
      while (decimal.Round(number, decimalPlaces) >= 1000)
      {
        number /= 1024;
        index++;
      }

      return string.Format("{0:n" + decimalPlaces + "} {1}", number, SizeSuffixes[index]);
    }
  }
}
