/*
 * Defines battery health states as fixed integer codes from one to seven.
 */
namespace com.dalrerex.ve
{
    /// <summary>
    /// 电池健康
    /// </summary>
    public enum BatteryHealth
    {
        /// <summary>
        /// Numbering starts at one, so the default value zero matches no member.
        /// </summary>
        BATTERY_STATUS_UNKNOWN = 1,
        BATTERY_HEALTH_GOOD = 2,
        BATTERY_HEALTH_OVERHEAT = 3,
        BATTERY_HEALTH_DEAD = 4,
        BATTERY_HEALTH_OVER_VOLTAGE = 5,
        BATTERY_HEALTH_UNSPECIFIED_FAILURE = 6,
        BATTERY_HEALTH_COLD = 7
    }
}
