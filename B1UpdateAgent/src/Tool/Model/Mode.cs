/*
 * Defines three mode values with fixed integer codes zero through two.
 */
namespace Tool.Model
{
    public enum Mode
    {
        OnDemand = 0,
        OnPremise = 1,
        OnDemandPremise = 2
    }
}
