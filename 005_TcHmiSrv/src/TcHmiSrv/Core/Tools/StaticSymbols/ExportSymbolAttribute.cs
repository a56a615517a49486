using System;
using System.Diagnostics.CodeAnalysis;

namespace TcHmiSrv.Core.Tools.StaticSymbols
{
    /// <summary>
    /// Attribute to implement static symbols.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportSymbolAttribute : Attribute
    {
        #region Propertie
        /// <summary>
        /// Gets the name of the language extension file.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the type of read access to this symbol.
        /// </summary>
        public Type? ReadValue { get; set; }

        /// <summary>
        /// Gets or sets the type of write access to this symbol.
        /// </summary>
        public Type? WriteValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this symbol is a function value.
        /// </summary>
        public bool Function { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to do an automatic lookup for this symbol.
        /// If no lookup is specified, the specified Name identifier has to be a fully qualified full namne.
        /// </summary>
        public bool AddSymbol { get; set; }

        /// <summary>
        /// Gets or sets flags that specify the Visibility of this symbol.
        /// </summary>
        public Visibility Visibility { get; set; }

        /// <summary>
        /// Gets or sets a list of UserGroups that are allowed to access this symbol if <see cref="Visibility"/>
        /// is set to <see cref="Visibility.Protected"/>.
        /// </summary>
        [SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "attribute")]
        public string[] UserGroups { get; set; }

        /// <summary>
        /// Gets or sets flags that specify the access of this symbol.
        /// </summary>
        public Access Access { get; set; }

        /// <summary>
        /// Gets or sets a description string that is displayed in the Language Extension Data Browser for this
        /// symbol.
        /// </summary>
        public string? Description { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportSymbolAttribute"/> class.
        /// </summary>
        /// <param name="name">Name Object.</param>
        public ExportSymbolAttribute(string name)
        {
            // Both a null and an empty name throw, so Name always holds at least one character.
            name.ThrowIfNullOrEmpty(nameof(name));
            Name = name;
        }
        #endregion
    }
}
