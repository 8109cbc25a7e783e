/*
 * Event arguments carrying a single identifier of any type T.
 */
using System;

namespace PrideNix.DesktopApp.Core.Controllers
{
	public class IdEventArgs<T> : EventArgs
	{
		public T Id { get; set; }

		public IdEventArgs(T id)
		{
			this.Id = id;
		}
	}
}
