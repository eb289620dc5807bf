/*
 * Ring all targets together, or ring them one by one.
 */
namespace VELVENIXCommon.Model.Config
{
    public enum RingingStrategyType
    {
        RingAll = 0,
        RingOneByOne = 1
    }
}
