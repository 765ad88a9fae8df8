/*
 * Property definition capabilities, each a distinct bit, so they can be combined. For example,
 * CanSet | CanUpdate is 12, and None (0) means no capability.
 */
using System;

namespace ExchangeWebServicesAbstractions
{
    [Flags]
    public enum PropertyDefinitionFlags
    {
        None = 0,
        AutoInstantiateOnRead = 1,
        ReuseInstance = 2,
        CanSet = 4,
        CanUpdate = 8,
        CanDelete = 16,
        CanFind = 32,
        MustBeExplicitlyLoaded = 64,
        UpdateCollectionItems = 128
    }
}
