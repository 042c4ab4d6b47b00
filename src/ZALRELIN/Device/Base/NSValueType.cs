namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The explicit numbers are stored values, so new types go before LAST and LAST moves up.
    /// </summary>
    public enum NSValueType
    {
        /**
         *  NSValue types, see -[NSValue getValue:] for accompanying type encodings
         */

        // Primitives
        NONE = 0,
        ID = 1,
        CLASS = 2,
        SEL = 3,
        STRING = 4,
        CHAR = 5,
        SHORT = 6,
        INT = 7,
        LONG = 8,
        FLOAT = 9,
        DOUBLE = 10,

        // Collections
        ARRAY = 11,

        // Structs
        STRUCT = 12,

        PTR = 13,
        LAST =14    
    }
}
