using System.Collections.Generic;
using System.Linq;
using CalnoRen.Fitting.Models.Circuits.Elements;

namespace CalnoRen.Fitting.Models.Circuits
{
    /// <summary>
    /// Holds a circuit design: the top level series of groups, connectors between them, and the
    /// building steps the circuit parser calls.
    /// </summary>
    public class CircuitDesigner
    {
        public CircuitDesigner(bool preview)
        {
            Preview = preview;
            ClearCircuit();
        }

        /// <summary>Design shown as a preview only.</summary>
        public bool Preview { get; }

        /// <summary>The top level series: connectors alternating with element and parallel groups.</summary>
        public List<ISubGroup> CircuitDesign { get; private set; }

        /// <summary>Empties the design down to its start connector.</summary>
        public void ClearCircuit()
        {
            CircuitDesign = new List<ISubGroup> { new ConnectorGroup() };
        }

        /// <summary>
        /// Adds an element in series at the end of the top level (group null) or of row index of a
        /// parallel group. A row holding one element is a bare element; a longer row is a series
        /// between connectors.
        /// </summary>
        public void CDCAddSeries(ElementTypes type, ISubGroup group, int index)
        {
            if (group == null)
            {
                var left = CircuitDesign.Last();
                var element = new ElementGroup(type, left, null, null);
                NumberElement(element);
                CircuitDesign.Add(element);
                CircuitDesign.Add(new ConnectorGroup(element, null, null));
                return;
            }
            while (group.ParallelSeries.Count <= index)
                group.ParallelSeries.Add(new List<ISubGroup>());
            var row = group.ParallelSeries[index];
            if (row.Count == 0)
            {
                var element = new ElementGroup(type, null, group, null);
                NumberElement(element);
                row.Add(element);
                return;
            }
            if (row[0].GroupType == GroupTypes.ElementGroup && row.Count == 1)
            {
                // The bare element becomes the first of a series between connectors.
                var first = row[0];
                row.Clear();
                var start = new ConnectorGroup(group.GroupLeft, null, group);
                row.Add(start);
                first.ValidateBaseGroup(first, start, null, group);
                row.Add(first);
                row.Add(new ConnectorGroup(first, null, group));
            }
            var added = new ElementGroup(type, row.Last(), group, null);
            NumberElement(added);
            row.Add(added);
            row.Add(new ConnectorGroup(added, group.GroupRight, group));
        }

        /// <summary>
        /// Adds an empty parallel group at the end of the top level (group null) or of row index of
        /// a parallel group, and returns it.
        /// </summary>
        public ISubGroup CDCAddParallelGroup(ISubGroup group, int index)
        {
            if (group == null)
            {
                var parallel = new ParallelGroup(CircuitDesign.Last(), null, null);
                CircuitDesign.Add(parallel);
                CircuitDesign.Add(new ConnectorGroup(parallel, null, null));
                return parallel;
            }
            return group.CDCNewEmptyParallelChildGroup(index);
        }

        /// <summary>
        /// Removes an empty parallel group (and its connector) left at the end of the top level.
        /// </summary>
        public void RemoveLastParallelGroup()
        {
            int i = CircuitDesign.FindLastIndex(g => g.GroupType != GroupTypes.ConnectorGroup);
            if (i < 0 || CircuitDesign[i].GroupType != GroupTypes.ParallelGroup || CircuitDesign[i].ParallelSeries.Any(r => r.Count > 0))
                return;
            CircuitDesign.RemoveRange(i, CircuitDesign.Count - i);
            if (CircuitDesign.Count == 0 || CircuitDesign.Last().GroupType != GroupTypes.ConnectorGroup)
                CircuitDesign.Add(new ConnectorGroup(CircuitDesign.LastOrDefault(), null, null));
        }

        /// <summary>Numbers elements per type in the order they are added (R1, R2, C1, ...).</summary>
        private void NumberElement(ElementGroup element)
        {
            element.Elements[0].ID = CountElements(CircuitDesign, element.ElementType, element);
        }

        private static int CountElements(List<ISubGroup> groups, ElementTypes type, ISubGroup except)
        {
            int n = 0;
            foreach (var g in groups)
            {
                if (g == except) continue;
                if (g.GroupType == GroupTypes.ElementGroup && g.ElementType == type)
                    n++;
                else if (g.GroupType == GroupTypes.ParallelGroup)
                    foreach (var row in g.ParallelSeries)
                        n += CountElements(row, type, except);
            }
            return n;
        }
    }

    public partial class ParallelGroup
    {
        /// <summary>Empty group for <see cref="Clone"/>, which fills it.</summary>
        protected ParallelGroup()
        {
        }
    }
}
