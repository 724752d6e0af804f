/*
 * Contract for a group node in a circuit model. A group links to a parent group and to left and
 * right groups, and holds element entries plus nested lists of subgroups. Its methods insert,
 * remove, validate, reset and clone groups within that linked structure.
 */
using System.Collections.Generic;
using CalnoRen.Fitting.Models.Circuits.Elements;

namespace CalnoRen.Fitting.Models.Circuits
{
	public interface ISubGroup
	{
		List<IElementBase> Elements { get; }
		ElementTypes ElementType { get; }
		/// <summary>
		/// Five value slots, each with its own Min and Max, all readable and writable through the
		/// interface.
		/// </summary>
		double ElementValue { get; set; }
		double ElementValueMin { get; set; }
		double ElementValueMax { get; set; }
		double ElementValue2 { get; set; }
		double ElementValue2Min { get; set; }
		double ElementValue2Max { get; set; }
		double ElementValue3 { get; set; }
		double ElementValue3Min { get; set; }
		double ElementValue3Max { get; set; }
		double ElementValue4 { get; set; }
		double ElementValue4Min { get; set; }
		double ElementValue4Max { get; set; }
		double ElementValue5 { get; set; }
		double ElementValue5Min { get; set; }
		double ElementValue5Max { get; set; }
		/// <summary>
		/// Two levels of lists: the group holds several lists, and each of them is an ordered list
		/// of subgroups.
		/// </summary>
		List<List<ISubGroup>> ParallelSeries { get; }
		GroupTypes GroupType { get; }
		StatConn StatusConn { get; set; }
		ISubGroup GroupLeft { get; set; }
		ISubGroup GroupRight { get; set; }
		ISubGroup GroupParent { get; set; }
		int ID { get; set; }
		void InsertParallelGroup(ElementTypes type);
		void NewParallelChildGroup(ElementTypes type, ISubGroup baseEle);
		ISubGroup CDCNewEmptyParallelChildGroup(int iPrlSeries);
		void InsertInToParallelGroup(ElementTypes type, int index, bool first);
		void InsertInToParallelGroup(ElementTypes type, ISubGroup connGroup);
		void RemoveFromChildParallelGroup(ISubGroup grp, ISubGroup parentGrp);
		List<ISubGroup> RemoveFromParallelGroup(ISubGroup grp);
		void ValidateBaseGroup(ISubGroup grp, ISubGroup grpLeft, ISubGroup grpRight, ISubGroup grpParent);
		void ResetConnections();
		ISubGroup Clone();
	}
}
