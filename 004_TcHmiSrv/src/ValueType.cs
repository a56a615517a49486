using System;


namespace TcHmiSrv
{
    //==================================================================================================================
    //
    //   Name           : ValueType
    //
    //-------------------------------------------------------------------------------------------------------------------
    //   Description    : Types the parameter value can have
    //==================================================================================================================
    /// <summary>
    /// Different types a value can have.
    /// </summary>
    public enum ValueType
    {
        /// <summary>
        /// Value type that can hold no value. Used to describe variables without a value and define no value input fields.
        /// </summary>
        ValueType_Null = 0,
        /// <summary>
        /// Value that holds a boolean value.
        /// </summary>
        ValueType_Bool,
        /// <summary>
        /// Value containing an integer number. (sTcHmi supports 32 bit signed integers only)
        /// </summary>
        ValueType_Int,
        /// <summary>
        /// Value containing a floating point number. (sTcHmi supports 64 bit double precision doubles: [+-]1.7E +/-308 (~15 digits))
        /// </summary>
        ValueType_Double,
        /// <summary>
        /// Value containing textual information.
        /// </summary>
        ValueType_String,
        /// <summary>
        /// Value container with type lists containing indexed values. The size of the list can be determinend with the size parameter.
        /// </summary>
        ValueType_Vector,
        /// <summary>
        /// Value container containing a key - value pair used to create dictionaries.
        /// </summary>
        ValueType_Map,
        /// <summary>
        /// Value containg a map of key - value pairs that can be used to create structures.
        /// </summary>
        ValueType_Struct,
        /// <summary>
        /// Stores arbitrary binary data of static length of which the data is stored in network order. The data length is internally stored in bytes.
        /// </summary>
        ValueType_Binary,
        /// <summary>
        /// Value containing an integer number. (sTcHmi supports up to 64 bit signed integers)
        /// </summary>
        ValueType_Int64,
        /// <summary>
        /// Stores a timestamp frequently used accross the system.
        /// </summary>
        ValueType_DateTime,
        /// <summary>
        /// Stores a timestamp that is used in the system to represent durations.
        /// </summary>
        ValueType_Timespan,
        /// <summary>
        /// Special value type of the struct type. This type can be used in variable descriptions for event notifications.
        /// </summary>
        ValueType_Event = 64,
        /// <summary>
        /// Special value type of the struct type. This type can be used in variable descriptions for event notifications.
        /// </summary>
        ValueType_Message = 65,
        /// <summary>
        /// Special value type of the struct type. This type can be used in variable descriptions for event notifications.
        /// </summary>
        ValueType_Alarm = 66,
        /// <summary>
        /// Is used in parameter descriptions to indicate that the parameter can be of any type. This type can be veryfied by any verification layer, as the value will be interpreted as no type.
        /// </summary>
        ValueType_Any = 256,
    };
}
