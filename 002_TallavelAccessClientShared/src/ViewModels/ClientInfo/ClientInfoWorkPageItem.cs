/*
 * One enum lists the two client info work page items, About and License.
 */
namespace Tallavel.Access.ClientShared.ViewModels.ClientInfo
{
  public enum ClientInfoWorkPageItem
  {
    About,
    License,
  }
}
