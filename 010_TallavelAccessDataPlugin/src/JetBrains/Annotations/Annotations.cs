/*
 * Enums for the JetBrains code annotations used in this code.
 */
using System;

namespace JetBrains.Annotations
{
    internal enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3,
    }

    [Flags]
    internal enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        UpdatedContent = 6,
    }

    [Flags]
    internal enum ImplicitUseKindFlags
    {
        /// <summary>
        /// 7 is Access | Assign | InstantiatedWithFixedConstructorSignature.
        /// </summary>
        Default = 7,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }

    [Flags]
    internal enum ImplicitUseTargetFlags
    {
        Default = 1,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// 3 is Itself | Members; Default shares Itself's value 1.
        /// </summary>
        WithMembers = 3,
    }
}
