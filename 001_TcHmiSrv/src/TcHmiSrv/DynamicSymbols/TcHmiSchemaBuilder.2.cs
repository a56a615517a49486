using System;

namespace TcHmiSrv.DynamicSymbols
{
    /// <summary>
    /// Provides methods to build a JSON schema with access to information about the symbol.
    /// </summary>
    /// <typeparam name="TType">The type of the information.</typeparam>
    /// <typeparam name="TInfo">The type of the symbol context.</typeparam>
    public abstract class TcHmiSchemaBuilder<TType, TInfo> : TcHmiSchemaBuilder<TType>
    {
        /// <summary>
        /// This is supplied by the host and returns the context of the symbol announced through the
        /// next-definition event.
        /// </summary>
        private event GetInformationEventHandler GetInformationEvent;

        /// <summary>
        /// Gets the information about the symbol.
        /// </summary>
        /// <returns>The information about the symbol.</returns>
        protected TInfo GetInformation()
        {
            // The handler is registered only through RegisterEventHandlers below. Calling this
            // before that throws.
            if (GetInformationEvent == null)
            {
                throw new NullReferenceException("No event handler registered for the 'GetInformation' event.");
            }

            // The event is raised with null event arguments, so handlers must not rely on e.
            return GetInformationEvent(this, null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TcHmiSchemaBuilder{TType,TInfo}"/> class.
        /// </summary>
        protected TcHmiSchemaBuilder()
            : base()
        {
        }

        internal delegate TInfo GetInformationEventHandler(object sender, EventArgs e);

        internal void RegisterEventHandlers(NextDefinitionEventHandler nextDefinitionEventHandler, GetInformationEventHandler getInformationEventHandler)
        {
            // Unlike the base RegisterEventHandler, a null next-definition handler is rejected
            // here. GetInformation depends on it.
            if ((nextDefinitionEventHandler == null) || (getInformationEventHandler == null))
            {
                throw new NullReferenceException("Delegate reference not set to an instance of an object.");
            }

            RegisterEventHandler(nextDefinitionEventHandler);
            GetInformationEvent += getInformationEventHandler;
        }
    }
}
