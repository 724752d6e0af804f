/*
 * Holds the shared state of a circuit-tree node and keeps the links between nodes consistent. Each
 * node carries five numeric values with min and max bounds, a connection status, and left, right
 * and parent links. A parallel node also holds branches, each an ordered series of child nodes.
 * ValidateBaseGroup sets one node's links, back-links its neighbours, and pushes the new boundary
 * into the first or last member of each branch of a neighbouring parallel node, recursing as deep
 * as parallels nest. ResetConnections rewires a node's two neighbours to point past it by calling
 * ValidateBaseGroup on each.
 */
using CalnoRen.Fitting.Models.Circuits.Elements;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalnoRen.Fitting.Models.Circuits;

public abstract class SubGroup : ISubGroup
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _id;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValueMin;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValueMax;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue2;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue2Min;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue2Max;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue3;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue3Min;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue3Max;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue4;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue4Min;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue4Max;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue5;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue5Min;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double _elementValue5Max;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private StatConn _statusConn;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ISubGroup _groupLeft;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ISubGroup _groupRight;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ISubGroup _groupParent;

    public abstract GroupTypes GroupType { get; }

    protected List<IElementBase> elements = new List<IElementBase>();

    /// <summary>
    /// Each inner list is one branch of a parallel node, ordered left to right. ValidateBaseGroup
    /// relies on that order, because it treats the first member as the branch's left end and the
    /// last member as its right end.
    /// </summary>
    protected List<List<ISubGroup>> parallelSeries = new List<List<ISubGroup>>();

    protected bool _preview;

    public List<IElementBase> Elements
    {
        [CompilerGenerated]
        get
        {
            return this.elements;
        }
    }

    /// <summary>
    /// Always reports Empty here, and assignments are discarded; derived types may override both.
    /// </summary>
    public virtual ElementTypes ElementType
    {
        [CompilerGenerated]
        get
        {
            return ElementTypes.Empty;
        }
        [CompilerGenerated]
        protected set
        {
        }
    }

    public List<List<ISubGroup>> ParallelSeries
    {
        [CompilerGenerated]
        get
        {
            return this.parallelSeries;
        }
    }

    public int ID
    {
        [CompilerGenerated]
        get
        {
            return this._id;
        }
        [CompilerGenerated]
        set
        {
            this._id = value;
        }
    }

    /// <summary>
    /// The five value slots each have their own Min and Max companions. Nothing in this class
    /// checks that a value lies within its bounds or that Min is not above Max.
    /// </summary>
    public virtual double ElementValue
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue = value;
        }
    }

    public virtual double ElementValueMin
    {
        [CompilerGenerated]
        get
        {
            return this._elementValueMin;
        }
        [CompilerGenerated]
        set
        {
            this._elementValueMin = value;
        }
    }

    public virtual double ElementValueMax
    {
        [CompilerGenerated]
        get
        {
            return this._elementValueMax;
        }
        [CompilerGenerated]
        set
        {
            this._elementValueMax = value;
        }
    }

    public virtual double ElementValue2
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue2;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue2 = value;
        }
    }

    public virtual double ElementValue2Min
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue2Min;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue2Min = value;
        }
    }

    public virtual double ElementValue2Max
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue2Max;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue2Max = value;
        }
    }

    public virtual double ElementValue3
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue3;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue3 = value;
        }
    }

    public virtual double ElementValue3Min
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue3Min;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue3Min = value;
        }
    }

    public virtual double ElementValue3Max
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue3Max;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue3Max = value;
        }
    }

    public virtual double ElementValue4
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue4;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue4 = value;
        }
    }

    public virtual double ElementValue4Min
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue4Min;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue4Min = value;
        }
    }

    public virtual double ElementValue4Max
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue4Max;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue4Max = value;
        }
    }

    public virtual double ElementValue5
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue5;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue5 = value;
        }
    }

    public virtual double ElementValue5Min
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue5Min;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue5Min = value;
        }
    }

    public virtual double ElementValue5Max
    {
        [CompilerGenerated]
        get
        {
            return this._elementValue5Max;
        }
        [CompilerGenerated]
        set
        {
            this._elementValue5Max = value;
        }
    }

    /// <summary>
    /// Written by ValidateBaseGroup: Connected once a right neighbour is linked, or when the node
    /// is another node's left neighbour. It is set to Unconnected only when the node has neither a
    /// right neighbour nor a parent.
    /// </summary>
    public virtual StatConn StatusConn
    {
        [CompilerGenerated]
        get
        {
            return this._statusConn;
        }
        [CompilerGenerated]
        set
        {
            this._statusConn = value;
        }
    }

    /// <summary>
    /// Either a sibling under the same parent or, at the left end of a branch, a node outside the
    /// parent. ValidateBaseGroup tells the two cases apart by comparing GroupParent values.
    /// </summary>
    public ISubGroup GroupLeft
    {
        [CompilerGenerated]
        get
        {
            return this._groupLeft;
        }
        [CompilerGenerated]
        set
        {
            this._groupLeft = value;
        }
    }

    public ISubGroup GroupRight
    {
        [CompilerGenerated]
        get
        {
            return this._groupRight;
        }
        [CompilerGenerated]
        set
        {
            this._groupRight = value;
        }
    }

    public ISubGroup GroupParent
    {
        [CompilerGenerated]
        get
        {
            return this._groupParent;
        }
        [CompilerGenerated]
        set
        {
            this._groupParent = value;
        }
    }

    /// <summary>
    /// The setter ignores its value, so the getter returns whatever derived types store in
    /// _preview.
    /// </summary>
    public virtual bool Preview
    {
        [CompilerGenerated]
        get
        {
            return this._preview;
        }
        set
        {
        }
    }

    public abstract ISubGroup Clone();

    /// <summary>
    /// Works only on grp and its neighbours; the instance it is called on plays no part. Example:
    /// series P, B under X, where P is parallel with branches [C, D] and [E]. ValidateBaseGroup(B,
    /// P, null, X) sets P.GroupRight to B and marks P Connected. It then revalidates D and E, the
    /// last members of the branches, so their right neighbour is B. Since B has no right neighbour
    /// but has parent X, B.GroupRight becomes X.GroupRight.
    /// </summary>
    public void ValidateBaseGroup(ISubGroup grp, ISubGroup grpLeft, ISubGroup grpRight, ISubGroup grpParent)
    {
        grp.GroupLeft = grpLeft;
        grp.GroupRight = grpRight;
        grp.GroupParent = grpParent;
        if (grp.GroupLeft != null)
        {
            // When the left neighbour sits outside grp's parent, grp is the first node in a
            // branch. The neighbour then links to the parent as a whole, not to grp.
            grp.GroupLeft.GroupRight = ((grp.GroupParent == grp.GroupLeft.GroupParent) ? grp : grp.GroupParent);
            grp.GroupLeft.StatusConn = StatConn.Connected;
            if (grp.GroupLeft.GroupType == GroupTypes.ParallelGroup)
            {
                foreach (List<ISubGroup> item in grp.GroupLeft.ParallelSeries)
                {
                    List<ISubGroup> current = null;
                    bool flag = false;
                    // Empty branches are skipped, so only branches with at least one node get
                    // their right end updated.
                    if (item.Count > 0)
                    {
                        current = item;
                        flag = true;
                    }
                    if (flag)
                    {
                        ISubGroup subGroup = current.Last();
                        // Uses grp.GroupLeft.GroupRight as just set above, so this line must
                        // follow the back-link. The call recurses if that last node is itself
                        // parallel.
                        subGroup.ValidateBaseGroup(subGroup, subGroup.GroupLeft, grp.GroupLeft.GroupRight, subGroup.GroupParent);
                    }
                }
            }
        }
        else if (grp.GroupParent != null)
        {
            // With no left neighbour, a node inside a parent inherits the parent's left side. No
            // back-link is written in this case.
            grp.GroupLeft = grp.GroupParent.GroupLeft;
        }
        if (grp.GroupRight != null)
        {
            // Mirror of the left case: a right neighbour outside the parent links back to the
            // parent, not to grp.
            grp.GroupRight.GroupLeft = ((grp.GroupParent == grp.GroupRight.GroupParent) ? grp : grp.GroupParent);
            // Marks grp itself, not its right neighbour, as Connected.
            grp.StatusConn = StatConn.Connected;
            if (grp.GroupRight.GroupType == GroupTypes.ParallelGroup)
            {
                foreach (List<ISubGroup> item2 in grp.GroupRight.ParallelSeries)
                {
                    if (item2.Count > 0)
                    {
                        ISubGroup subGroup2 = item2.First();
                        // Each branch's first node takes the parallel node's left link, which the
                        // back-link above has just set to grp or its parent.
                        subGroup2.ValidateBaseGroup(subGroup2, grp.GroupRight.GroupLeft, subGroup2.GroupRight, subGroup2.GroupParent);
                    }
                }
            }
        }
        else if (grp.GroupParent != null)
        {
            // If a parent exists, StatusConn is left unchanged; only a node with no right
            // neighbour and no parent becomes Unconnected.
            grp.GroupRight = grp.GroupParent.GroupRight;
        }
        else
        {
            grp.StatusConn = StatConn.Unconnected;
        }
    }

    /// <summary>
    /// Structural edits are no-ops in the base class; derived node types supply the behaviour.
    /// </summary>
    public virtual void InsertParallelGroup(ElementTypes type)
    {
    }

    public virtual void NewParallelChildGroup(ElementTypes type, ISubGroup baseEle)
    {
    }

    /// <summary>
    /// Returns null here; callers get a real node only from an overriding type.
    /// </summary>
    public virtual ISubGroup CDCNewEmptyParallelChildGroup(int iPrlSeries)
    {
        return null;
    }

    public virtual void InsertInToParallelGroup(ElementTypes type, int index, bool first)
    {
    }

    public virtual void InsertInToParallelGroup(ElementTypes type, ISubGroup connGroup)
    {
    }

    public virtual void RemoveFromChildParallelGroup(ISubGroup grp, ISubGroup parentGrp)
    {
    }

    /// <summary>
    /// Returns null here as well, so callers cannot assume a list comes back.
    /// </summary>
    public virtual List<ISubGroup> RemoveFromParallelGroup(ISubGroup grp)
    {
        return null;
    }

    /// <summary>
    /// Relinks this node's neighbours to each other so the chain bypasses this node; this node's
    /// own links are not cleared. GroupLeft and GroupParent are dereferenced without checks, so
    /// both must be set before calling.
    /// </summary>
    public void ResetConnections()
    {
        // When the left neighbour shares this node's parent, it keeps its own left link. Otherwise
        // the left of the parent's left neighbour is used.
        ISubGroup grpLeft = (GroupParent == GroupLeft.GroupParent) ? GroupLeft.GroupLeft : GroupParent.GroupLeft.GroupLeft;
        // Inside the same parent the left neighbour skips to this node's right. Across a boundary
        // it points at the parent instead.
        ISubGroup grpRightOfLeft = (GroupParent == GroupLeft.GroupParent) ? GroupRight : GroupParent;
        ISubGroup grpParent = (GroupParent == GroupLeft.GroupParent) ? GroupParent : GroupLeft.GroupParent;
        // If GroupRight is null in the same-parent case, the left neighbour gets a null right
        // link. ValidateBaseGroup then gives it the parent's right.
        GroupLeft.ValidateBaseGroup(GroupLeft, grpLeft, grpRightOfLeft, grpParent);
        if (GroupRight != null)
        {
            // The right neighbour's new left is this node's left neighbour if they share a parent,
            // otherwise the parent.
            ISubGroup grpLeft2 = (GroupParent == GroupRight.GroupParent) ? GroupLeft : GroupParent;
            ISubGroup grpRight = (GroupParent == GroupRight.GroupParent) ? GroupRight.GroupRight : GroupParent.GroupRight.GroupRight;
            // The right neighbour keeps its own parent. When the parents match, that is
            // GroupParent; across a boundary it stays under the outer parent.
            ISubGroup grpParent2 = (GroupParent == GroupRight.GroupParent) ? GroupParent : GroupRight.GroupParent;
            // Runs after the left side, so the right neighbour's back-link overwrites whatever
            // right link the left side set on its new left neighbour.
            GroupRight.ValidateBaseGroup(GroupRight, grpLeft2, grpRight, grpParent2);
        }
    }
}
