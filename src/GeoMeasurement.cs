/*
 * Enum selecting miles or kilometers as the distance unit.
 */
using System.Web;

namespace _m
{
    public enum GeoMeasurement
    {
        /// <summary>
        /// Explicit values keep casts stable: Miles is 0, Kilometers is 1.
        /// </summary>
        Miles=0,Kilometers=1
    }
}
