using CalnoRen.Fitting.Models.Circuits.Elements;

namespace CalnoRen.Fitting.Models.Circuits
{
    /// <summary>
    /// One element of a circuit code in text order, carrying its values across a rebuild of the
    /// circuit. An item made from the type alone is new and keeps the element's defaults.
    /// </summary>
    public class CDCQueItem
    {
        public CDCQueItem(ElementTypes type)
        {
            ElementType = type;
            NewElement = true;
        }

        public CDCQueItem(ElementTypes type, double value, double value2 = 0, double value3 = 0, double value4 = 0, double value5 = 0)
        {
            ElementType = type;
            Value = value;
            Value2 = value2;
            Value3 = value3;
            Value4 = value4;
            Value5 = value5;
            NewElement = false;
        }

        public ElementTypes ElementType { get; }
        public bool NewElement { get; }
        public double Value { get; }
        public double Value2 { get; }
        public double Value3 { get; }
        public double Value4 { get; }
        public double Value5 { get; }
    }
}
