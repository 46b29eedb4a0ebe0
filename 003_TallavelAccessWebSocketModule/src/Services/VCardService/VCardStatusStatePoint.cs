using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.VCardService
{
	/// <summary>
	/// VCardStatus type of StatePoint
	/// </summary>
	public class VCardStatusStatePoint : StatePointBase<VCardStatus>
	{
	}
}
