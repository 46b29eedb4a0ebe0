/*
 * Event handler signature whose arguments carry one item of type T.
 */
using System;

namespace Tallavel.Access.BusinessLogic.Other
{
    public delegate void ItemEventHandler<T>(object sender, EventArgs<T> e);
}
