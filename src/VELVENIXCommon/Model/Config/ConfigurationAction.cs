/*
 * Kind of configuration change: add, delete or modify an item.
 */
namespace VELVENIXCommon.Model.Config
{
    public enum ConfigurationAction
    {
        Add = 0,
        Delete = 1,
        Modify = 2
    }
}
