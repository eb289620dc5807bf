/*
 * Returns the Type to use for a given property name.
 */
using System;

namespace VELVENIXCommon.Remote
{
    public interface IRemoteTypeResolver
    {
        Type GetType(string propertyName);
    }
}
