/*
 * Event delegates that return a Task, so the code raising the event can await the handler.
 */
using System;
using System.Threading.Tasks;

namespace CalnoRen
{
	public delegate Task AsyncEventHandler(object sender, EventArgs e);

	public delegate Task AsyncEventHandler<T>(object sender, T e);
}
