/*
 * Shared base for circuit elements: it stores the name and symbol text that subclasses fill in, an
 * integer ID, the connection status and the owning sub-group, and leaves only ElementType for each
 * subclass to supply.
 */
namespace CalnoRen.Fitting.Models.Circuits.Elements
{
    public abstract class ElementBase : IElementBase
    {
        private ElementStat elementStatus;
        protected string name, symbol;
        protected ISubGroup groupParent;

        /// <summary>
        /// Stays 0 until a constructor or the ID setter changes it.
        /// </summary>
        protected int identifier = 0;


        protected ElementBase()
        { }

        /// <summary>
        /// Plain get and set with no checks; ConnectorGroup writes this through its StatusConn
        /// setter.
        /// </summary>
        public ElementStat ElementStatus
        { get { return elementStatus; } set { elementStatus = value; } }

        public virtual string Name
        {
            get { return this.name; }
        }

        public virtual string Symbol
        {
            get { return this.symbol; }
        }

        public virtual int ID
        { get { return identifier; } set { identifier = value; } }

        public abstract ElementTypes ElementType { get; }
        public ISubGroup GroupParent
        {
            get { return groupParent; }
            set { groupParent = value; }
        }
    }
}
