using System;

namespace Tallavel.Access.ClientShared.Annotations
{
  /// <summary>
  /// Code annotation: the marked value is never null. Informational, nothing checks it at run time.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
  internal sealed class NotNullAttribute : Attribute
  {
  }
}
