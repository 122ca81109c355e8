/*
 * Number-format categories numbered consecutively from zero, with Unsupported as the last value.
 */
namespace ExcelLibrary
{
    public enum NumberFormat
    {
        General = 0,
        Number = 1,
        Currency = 2,
        Accounting = 3,
        Date = 4,
        Time = 5,
        Percentage = 6,
        Fraction = 7,
        Scientific = 8,
        Text = 9,
        Special = 10,
        Custom = 11,
        Unsupported = 12,
    }
}
