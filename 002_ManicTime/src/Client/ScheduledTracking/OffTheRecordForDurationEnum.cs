namespace ManicTime.Client.ScheduledTracking
{
    /// <summary>
    /// Members take the values 0, 1 and 2 in this order.
    /// </summary>
    public enum OffTheRecordForDurationEnum
    {
        ForFifteenMinutes,
        ForOneHour,
        UntilTomorrow
    }
}
