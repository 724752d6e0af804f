/*
 * Element kinds a circuit can hold, numbered 0 to 12, and the connection state of an element.
 */
using System;
using static System.Math;
using MathNet.Numerics;
using CalnoRen.Fitting.Models.Circuits.Elements;
using System.Runtime.CompilerServices;

namespace CalnoRen.Fitting.Models.Circuits.Elements
{
	/// <summary>
	/// Identifies the types of elements implemented.
	/// </summary>
	public enum ElementTypes
	{
		Resistance = 0,
		Capacitance = 1,
		Inductance = 2,
		ConstantPhaseElement = 3,
		WarburgComponent = 4,
		WarburgShort = 5,
		WarburgOpen = 6,
		Gerischer = 7,
		BisquertShort = 8,
		BisquertOpen = 9,
		Eraser = 10,
		Connector = 11,
		Empty = 12
	}
	/// <summary>
	/// Has the same two values as StatConn but is a separate type, so converting between the two
	/// needs a cast.
	/// </summary>
	public enum ElementStat
	{
		Unconnected = 0,
		Connected = 1
	}
}
