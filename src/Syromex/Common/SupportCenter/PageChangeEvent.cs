/*
 * Delegate signature for page-change events, carrying the source object and a PageChangeEventArgs.
 */
using System.ComponentModel;

namespace Syromex.Common.SupportCenter
{
	[ToolboxItem(true)]
	public delegate void PageChangeEvent(object obj, PageChangeEventArgs e);
}
