/*
 * Maintains a circuit block of parallel branches. parallelSeries holds one list per branch, and
 * each list is a series of sub-groups in which connector groups sit between element groups or
 * nested parallel groups. Edits build ElementGroup, ConnectorGroup or nested ParallelGroup objects
 * and set their left and right neighbours and parent through ValidateBaseGroup. Removal takes two
 * calls: RemoveFromParallelGroup on the nested group (DisconnectAbove, then ValidateList), then
 * RemoveFromChildParallelGroup on its parent, which splices a branch left on its own back into the
 * parent's row. The numeric element properties do nothing here, and Clone copies the branch lists
 * member by member.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CalnoRen.Fitting.Models.Circuits.Elements;
using MathNet.Numerics;
using Newtonsoft.Json;

namespace CalnoRen.Fitting.Models.Circuits
{
    public partial class ParallelGroup : SubGroup, ISubGroup
    {
        /// <summary>
        /// Turns an existing group into a two-branch block: branch 0 holds grpBase, and branch 1
        /// holds a new element of the given type. The block takes over the base's ID, its
        /// neighbours and its former parent.
        /// </summary>
        public ParallelGroup(ElementTypes type, ISubGroup grpLeft, ISubGroup grpBase, ISubGroup grpRight)
        {
            List<ISubGroup> prlBase = new List<ISubGroup>();
            List<ISubGroup> prlEmpty = new List<ISubGroup>();

            // The block keeps the base group's ID, so lookups by ID that used to find the base now
            // find the block that replaced it.
            ID = grpBase.ID;
            
            this.GroupLeft = grpLeft;
            this.GroupRight = grpRight;

            this.StatusConn = StatConn.Connected;


            ISubGroup newCell = new ElementGroup(type, grpLeft, this, grpRight);

            prlBase.Add(grpBase);
            prlEmpty.Add(newCell);

            this.parallelSeries.Add(prlBase);
            this.parallelSeries.Add(prlEmpty);

            // validate connections
            this.ValidateBaseGroup(this, grpLeft, grpRight, grpBase.GroupParent);
            // Inside a branch of its own, each child starts with no left or right neighbour and
            // has this block as its parent.
            grpBase.ValidateBaseGroup(grpBase, null, null, this);
            newCell.ValidateBaseGroup(newCell, null, null, this);
        }

        /// <summary>
        /// Creates an empty block linked only to its neighbours and parent; its branches are filled
        /// later, for example by CDCNewEmptyParallelChildGroup.
        /// </summary>
        public ParallelGroup(ISubGroup grpLeft, ISubGroup grpRight, ISubGroup grpParent)
        {
            this.ValidateBaseGroup(this, grpLeft, grpRight, grpParent);
        }

        #region ISubGroup interface

        /// <summary>
        /// A parallel block holds no element value of its own, so this property and the eight that
        /// follow read as 0 and discard writes.
        /// </summary>
        public override double ElementValue
        {
            get
            {
                return 0;
            }

            set
            {

            }
        }

        public override double ElementValueMin
        {
            get
            {
                return 0;
            }

            set
            {
                
            }
        }

        public override double ElementValueMax
        {
            get
            {
                return 0;
            }

            set
            {
                
            }
        }

        public override double ElementValue2
        {
            get
            {
                return 0;
            }

            set
            {
                
            }
        }

        public override double ElementValue2Min
        {
            get
            {
                return 0;
            }

            set
            {
                
            }
        }

        public override double ElementValue2Max
        {
            get
            {
                return 0;
            }

            set
            {
                
            }
        }

        public override double ElementValue3
        {
            get
            {
                return 0;
            }

            set
            {
                
            }
        }

        public override double ElementValue3Min
        {
            get
            {
                return 0;
            }

            set
            {
                
            }
        }

        public override double ElementValue3Max
        {
            get
            {
                return 0;
            }

            set
            {
                
            }
        }

        public override GroupTypes GroupType
        {
            get
            {
                return GroupTypes.ParallelGroup;
            }
        }
        /// <summary>
        /// Appends a new branch that holds one element of the given type, with this block's outer
        /// neighbours as the element's neighbours.
        /// </summary>
        public override void InsertParallelGroup(ElementTypes type)
        {
            List<ISubGroup> prlBase = new List<ISubGroup>();

            ISubGroup newCell = new ElementGroup(type, this.GroupLeft, this, this.GroupRight);
            
            prlBase.Add(newCell);
            
            this.parallelSeries.Add(prlBase);
        }
        /// <summary>
        /// Finds the branch that holds baseGrp; index[0] counts branches and index[1] is baseGrp's
        /// position in its branch. If baseGrp is in no branch, nothing changes.
        /// </summary>
        public override void NewParallelChildGroup(ElementTypes type, ISubGroup baseGrp)
        {
            List<ISubGroup> row = new List<ISubGroup>();
            int[] index = new int[2] { 0, 0 };
            foreach (List<ISubGroup> nextRow in parallelSeries)
            {
                row = nextRow;

                if (row.Contains(baseGrp))
                {
                    index[1] = row.IndexOf(baseGrp);

                    // If baseGrp is alone in its branch, a new sibling branch gives the same
                    // parallel layout without a nested block.
                    if (row.Count == 1)  // if base group is the only element in the row.
                    {
                        InsertParallelGroup(type);
                        return;
                    }

                    // insert the element before the baseGroup and change base group to a parallel group.
                    parallelSeries[index[0]] = NewElementGroupFromBase(type, index, baseGrp);
                    return;
                }

                index[0]++;
            }
        }
        /// <summary>
        /// Returns a new empty nested block placed between two connectors at the end of branch
        /// iPrlSeries. The connectors link it to this block's outer neighbours.
        /// </summary>
        public override ISubGroup CDCNewEmptyParallelChildGroup(int iPrlSeries)
        {
            ISubGroup grp = null;
            ISubGroup conn = null;
            ISubGroup conn2 = null;
            List<ISubGroup> prlRow = new List<ISubGroup>();

            // check if the series already exist.
            if(parallelSeries.Count < iPrlSeries + 1)
            {
                parallelSeries.Add(prlRow);
            }
            else
            {
                prlRow = parallelSeries[iPrlSeries];
            }

            // if list is empty => initialize a parallel group
            if (prlRow.Count == 0)
            {
                conn = new ConnectorGroup(this.GroupLeft, null, this);
                grp = new ParallelGroup(conn, null, this);
                conn2 = new ConnectorGroup(grp, this.GroupRight, this);

                prlRow.Add(conn);
                prlRow.Add(grp);
                prlRow.Add(conn2);
            }
            else // add elements to the list. Avoid diplicate connectors
            {
                // A branch that already ends in a connector reuses it as the new block's left
                // neighbour, so two connectors never sit side by side.
                if (prlRow.Last().GroupType == GroupTypes.ConnectorGroup)
                {

                    grp = new ParallelGroup(prlRow.Last(), null, this);
                    conn2 = new ConnectorGroup(grp, this.GroupRight, this);

                    prlRow.Add(grp);
                    prlRow.Add(conn2);

                }
                else
                {
                    conn = new ConnectorGroup(prlRow.Last(), null, this);
                    grp = new ParallelGroup(conn, null, this);
                    conn2 = new ConnectorGroup(grp, this.GroupRight, this);

                    prlRow.Add(conn);
                    prlRow.Add(grp);
                    prlRow.Add(conn2);
                }
            }


            return grp;
        }
        /// <summary>
        /// Adds an element at the front of the branch at index when first is true, and at its end
        /// otherwise; the null neighbours send AddTobase down its front or append path.
        /// </summary>
        public override void InsertInToParallelGroup(ElementTypes type, int index, bool first)
        {
            var row = parallelSeries[index];

            AddTobase(type, first, null, null, row, 0);
        }
        /// <summary>
        /// Inserts a new element just after connGroup. The loop does not stop at the first match,
        /// so every branch that holds connGroup gets an insert.
        /// </summary>
        public override void InsertInToParallelGroup(ElementTypes type, ISubGroup connGroup)
        {
            List<ISubGroup> row = new List<ISubGroup>();
            bool done = false;
            foreach (List<ISubGroup> nextRow in parallelSeries)
            {
                row = nextRow;

                done = row.Contains(connGroup);

                if (!done)
                {
                    continue;
                }

                int index = row.IndexOf(connGroup);

                AddTobase(type, false, connGroup, connGroup.GroupRight, row, index);
            }
        }
        /// <summary>
        /// Called on the parent of parentGrp after one of parentGrp's members is removed. If
        /// parentGrp was reduced to one branch, its members replace it in this block's row and are
        /// re-parented to this block.
        /// </summary>
        public override void RemoveFromChildParallelGroup(ISubGroup grp, ISubGroup parentGrp)
        {
            int cnt;

            // remove element from list
            var prlList = parentGrp.RemoveFromParallelGroup(grp);


            // check if it was a multi element group
            if (prlList.Count > 0)
            {
                var par = new List<ISubGroup>();
                int indexSeries = 0;
                foreach (var row in parallelSeries)
                {
                    if (row.Contains(parentGrp))
                    {
                        par = row;

                        break;
                    }
                    indexSeries++;
                }

                // cntPar is the row length before parentGrp is taken out; the connector checks
                // below compare against it.
                int parIndex = par.IndexOf(parentGrp);
                int cntPar = par.Count;
                // update parallel list
                par.Remove(parentGrp);

                // connector group
                if (parIndex == 1)
                {
                    // remove left connector;
                    par.Remove(parentGrp.GroupLeft);
                    parIndex = 0;
                }
                // Position cntPar - 2 means a trailing connector follows parentGrp; it is dropped,
                // and the last spliced member later links through GroupRight.GroupRight.
                if (parIndex == cntPar - 2)
                {
                    // remove right connector;
                    par.Remove(parentGrp.GroupRight);
                }


                // add prl list to ser list
                for (cnt = 0; cnt < prlList.Count; cnt++)
                {
                    ISubGroup grpL;
                    ISubGroup grpR;
                    if (cnt == 0)
                    {
                        if (parIndex == 0)
                        {
                            grpL = parentGrp.GroupLeft.GroupLeft;
                        }
                        else
                        {
                            grpL = parentGrp.GroupLeft;
                        }
                    }
                    else
                    {
                        grpL = prlList[cnt - 1];
                    }
                    if (cnt == prlList.Count - 1)
                    {
                        if (parIndex == cntPar - 2)
                        {
                            grpR = parentGrp.GroupRight.GroupRight;
                        }
                        else
                        {
                            grpR = parentGrp.GroupRight;
                        }
                    }
                    else
                    {
                        grpR = prlList[cnt + 1];
                    }

                    prlList[cnt].ValidateBaseGroup(prlList[cnt], grpL, grpR, this);
                    par.Insert(parIndex + cnt, prlList[cnt]);
                }

                // update row in main series
                parallelSeries[indexSeries] = par;
            }
        }
        /// <summary>
        /// Takes grp and its connectors out of their branch. It returns the one remaining branch's
        /// members when only one branch is left, and an empty list otherwise.
        /// </summary>
        public override List<ISubGroup> RemoveFromParallelGroup(ISubGroup grp)
        {
            List<ISubGroup> lstReturn = new List<ISubGroup>();



            DisconnectAbove(grp);
            

            lstReturn = ValidateList();

            return lstReturn;
        }
        #endregion


        /// <summary>
        /// Inserts an element into row. first prepends it; null left and right append it; otherwise
        /// index is the position of connector left, and the element goes right after it.
        /// </summary>
        private void AddTobase(ElementTypes type, bool first, ISubGroup left, ISubGroup right, List<ISubGroup> row, int index)
        {
            ISubGroup newGrp = null;
            ISubGroup newConn = null;
            if (first)
            {
                var l = row.First();

                newGrp = new ElementGroup(type, null, this, l);

                // A connector is placed between the new front element and the old first member,
                // unless that member is a nested block. The old first member's left neighbour
                // becomes that connector, or null when there is none.
                if (l.GroupType != GroupTypes.ParallelGroup)
                {
                    newConn = new ConnectorGroup(newGrp, l, this);
                    row.Insert(0, newConn);
                }

                row.Insert(0, newGrp);

                l.ValidateBaseGroup(l, newConn, l.GroupRight, this);
            }
            else
            {
                // Append path: the element only needs a connector of its own when the row does not
                // already end in one.
                if (left == null && right == null)
                {
                    var last = row.Last();
                    if (last.GroupType == GroupTypes.ConnectorGroup)
                    {
                        // if its alast a connector add it in between.
                        newGrp = new ElementGroup(type, last, this, null);
                        row.Add(newGrp);

                        last.ValidateBaseGroup(last, last.GroupLeft, newGrp, this);
                    }
                    else
                    {
                        // make 2 new groups (one conn, one normal) and add at the end.
                        newConn = new ConnectorGroup(last, null, this);
                        newGrp = new ElementGroup(type, newConn, this, null);
                        row.Add(newConn);
                        row.Add(newGrp);

                        last.ValidateBaseGroup(last, last.GroupLeft, newConn, this);
                    }

                    return;
                }

                // The connector is first in the row, so the element goes in front of it, with the
                // connector as its right neighbour.
                if (index == 0)
                {
                    newGrp = new ElementGroup(type, null, this, left);
                    row.Insert(index, newGrp);

                    return;
                }
                if (index == row.Count - 1)
                {
                    newGrp = new ElementGroup(type, left, this, null);
                    row.Insert(index + 1, newGrp);

                    // adding an element to the back shouln't change the base group as it is a non SP.

                    return;
                }


                // For an insert in the middle, the row [.. C, X ..] becomes [.. C, new, newConn, X
                // ..]; newConn sits between C's left and right neighbours and parents to this
                // block.
                newConn = new ConnectorGroup(left, right, this);

                newGrp = new ElementGroup(type, left, this, newConn);


                row.Insert(index + 1, newGrp);
                row.Insert(index + 2, newConn);

            }
        }
        /// <summary>
        /// Swaps baseGrp in its row for a new nested block that holds baseGrp and an element of the
        /// given type. baseGrp.GroupLeft and GroupRight are read when the call is made, before the
        /// new block's constructor clears them.
        /// </summary>
        private List<ISubGroup> NewElementGroupFromBase(ElementTypes type, int[] index, ISubGroup baseGrp)
        {
            List<ISubGroup> row = parallelSeries[index[0]];

            // type(base)
            row.Remove(baseGrp);
            ISubGroup newCell = new ParallelGroup(type, baseGrp.GroupLeft, baseGrp, baseGrp.GroupRight);
            row.Insert(index[1], newCell);

            // add extra connector at beginning or end.
            if (index[1] == 0)
            {
                var BCC = new ConnectorGroup(newCell.GroupLeft, newCell, this);
                row.Insert(0, BCC);
            }
            // The length check uses the row after both the remove and the insert, so its length
            // matches the length before the swap.
            if (index[1] == row.Count - 1)
            {
                var ACC = new ConnectorGroup(newCell, newCell.GroupRight, this);
                row.Add(ACC);
            }

            return row;

        }
        /// <summary>
        /// Removes one empty branch, the last empty one if there are several. If no branch is
        /// empty, the Remove call matches nothing, because lists compare by reference.
        /// </summary>
        private List<ISubGroup> ValidateList()
        {
            var lstReturn = new List<ISubGroup>();
            var lstEmpty = new List<ISubGroup>();


            foreach(var row in parallelSeries)   // remove empty list
            {
                if (row.Count == 0)
                {
                    lstEmpty = row;    
                }
            }

            parallelSeries.Remove(lstEmpty);

            // A block with a single branch is no longer parallel: that branch is handed back for
            // splicing into the parent row, and the block is cleared.
            if(parallelSeries.Count == 1)    // check for single parallel group and convet back to series group.
            {
                lstReturn = parallelSeries.First();

                parallelSeries.Clear();
            }


            return lstReturn;
        }
        /// <summary>
        /// Takes grp out of its branch along with the connectors that would otherwise be left
        /// dangling. A one-member branch is left empty so that ValidateList can drop it.
        /// </summary>
        private void DisconnectAbove(ISubGroup grp)
        {
            List<ISubGroup> currentRow = null;
            foreach(var row in parallelSeries)
            {
                if (row.Contains(grp))
                {
                    currentRow = row;

                    break;
                }
            }

            if (currentRow == null)
            {
                return;
            }

            if (currentRow.Count == 1)  // row has only 1 element
            {
                currentRow.Remove(grp);
                return;
            }
            

            ISubGroup conn = null;
            ISubGroup conn2 = null;

            // For a nested block, prev and next are its neighbours past the connectors when such
            // positions exist, and they are linked to each other.
            if (grp.GroupType == GroupTypes.ParallelGroup) // if element is a super parallel group remove the whole group not a single element.
            {

                int indexGrp = currentRow.IndexOf(grp);
                int indexLast = currentRow.Count;

                ISubGroup prev = (indexGrp > 1) ? grp.GroupLeft.GroupLeft : null;
                ISubGroup next = (indexGrp < indexLast - 2) ? ((indexGrp > 2) ? grp.GroupRight.GroupRight : grp.GroupRight) : null;

                if (prev != null)
                {
                    prev.ValidateBaseGroup(prev, prev.GroupLeft, next, this);
                }
                if (next != null)
                {
                    next.ValidateBaseGroup(next, prev, next.GroupRight, this);
                }

                if (indexGrp > 2)
                {
                    conn = grp.GroupRight;
                }
                else if (indexGrp == 1 && indexLast > 3) // this is located on the left of the grp
                {
                    conn = grp.GroupLeft;
                    conn2 = (grp.GroupRight.GroupRight.GroupType != GroupTypes.ParallelGroup) ? grp.GroupRight : null;

                }
                else if (indexLast - indexGrp == 2)  // this is located on the right of the grp
                {
                    conn = grp.GroupRight;
                    conn2 = (grp.GroupLeft.GroupLeft.GroupType != GroupTypes.ParallelGroup) ? grp.GroupLeft : null;
                }

                if (conn != null)
                {
                    currentRow.Remove(conn);
                    conn.ResetConnections();
                }
                if (conn2 != null)
                {
                    currentRow.Remove(conn2);
                    conn2.ResetConnections();
                }

                currentRow.Remove(grp);
                grp.ResetConnections();

                return;
            }

            int cnt = currentRow.IndexOf(grp);

            // An end element whose connector leads to a nested block in the same parent is removed
            // on its own; the connector stays, because that block still borders on it.
            if (cnt == 0 || cnt == currentRow.Count - 1)
            {
                if (grp.GroupLeft != null)
                {
                    if (grp.GroupLeft.GroupLeft != null)
                    {
                        if (grp.GroupLeft.GroupLeft.GroupType == GroupTypes.ParallelGroup &&
                            grp.GroupParent == grp.GroupLeft.GroupLeft.GroupParent)
                        {
                            currentRow.Remove(grp);
                            grp.ResetConnections();

                            return;
                        }
                    }
                }

                if (grp.GroupRight != null)
                {
                    if (grp.GroupRight.GroupRight != null)
                    {
                        if (grp.GroupRight.GroupRight.GroupType == GroupTypes.ParallelGroup &&
                           grp.GroupParent == grp.GroupRight.GroupRight.GroupParent)
                        {
                            currentRow.Remove(grp);
                            grp.ResetConnections();

                            return;
                        }
                    }
                }

            }

            // Otherwise the connector on the left is dropped, or the one on the right for the
            // first member. For example, removing E1 from [E0, C, E1] leaves [E0].
            conn = (cnt > 0) ? grp.GroupLeft : grp.GroupRight;
            currentRow.Remove(conn);
            conn.ResetConnections();

            currentRow.Remove(grp);
            grp.ResetConnections();


        }

        /// <summary>
        /// Copies the branch structure by cloning each member into new lists. This method sets no
        /// ID, neighbours or parent on the copy.
        /// </summary>
        public override ISubGroup Clone()
        {
            var obj = new ParallelGroup();

            foreach(List<ISubGroup> row in this.ParallelSeries)
            {
                List<ISubGroup> newRow = new List<ISubGroup>();

                foreach(ISubGroup grp in row)
                {
                    newRow.Add(grp.Clone());
                }

                obj.ParallelSeries.Add(newRow);
            }

            return obj;
        }
    }
}
