/*
 * Strength of noise reduction, from NoReduction (0) up to High (3).
 */
namespace Ozeki.Media
{
    public enum NoiseReductionLevel
    {
        NoReduction = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }
}
