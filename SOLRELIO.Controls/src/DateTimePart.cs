/*
 * Lists the parts a date or time value can be split into.
 */
namespace SOLRELIO.Controls
{
    /// <summary>
    /// Date Time Parts
    /// </summary>
    public enum DateTimePart : int
    {
        /// <summary>
        /// Values are implicit, so Day is 0 and Year is 13; reordering changes them.
        /// </summary>
        Day,
        DayName,
        AmPmDesignator,
        Millisecond,
        Hour12,
        Hour24,
        Minute,
        Month,
        MonthName,
        Other,
        Period,
        TimeZone,
        Second,
        Year
    }
}
