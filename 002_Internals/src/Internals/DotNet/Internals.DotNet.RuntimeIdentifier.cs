namespace Internals.DotNet;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

/// <summary>
/// Identifies a .NET runtime
/// </summary>
internal sealed class RuntimeIdentifier : IEquatable<string>, IEquatable<RuntimeIdentifier>
{
    /// <summary>
    /// Marks a relationship search that reached no match; DetermineRelationshipDegree returns it,
    /// and it shares the value -1 with Less.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const int NotFound = -1;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const int Less = -1;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const int Equal = 0;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const int Greater = 1;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const char VersionSeparatorCharacter = '.';

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private const char ElementSeparatorCharacter = '-';

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly RuntimeIdentifierCatalog _catalog;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly IEnumerable<string> _imports;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Lazy<IComparer<RuntimeIdentifier>> _lazyDefaultRelationshipComparer;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string _name;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Name that identifies a .NET runtime.</param>
    /// <param name="imports"></param>
    /// <param name="catalog">Catalog that manages runtime identifiers.</param>
    /// <exception cref="ArgumentNullException"></exception>
    public RuntimeIdentifier(string name, IEnumerable<string> imports, RuntimeIdentifierCatalog catalog)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNullOrEmpty(name);

        // Store
        _name = name;

        // Imports are the names of the parent identifiers, resolved through the catalog on demand,
        // so a catalog lookup fails for an import that has no entry of its own.
        _imports = imports ?? throw new ArgumentNullException(nameof(imports));

        _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));

        // Lazy because the comparer needs this instance, and it is only built when Parents or
        // Children sort for the first time.
        _lazyDefaultRelationshipComparer = new Lazy<IComparer<RuntimeIdentifier>>(CreateDefaultRelationshipComparer);
    }

    /// <summary>
    /// Gets the OS identifier.
    /// </summary>
    public string? Os => RetrieveElement(0, VersionSeparatorCharacter);

    /// <summary>
    /// Gets the version of the OS identifier.
    /// </summary>
    public Version? Version
    {
        get
        {
            // Get version (i.e. "win10")
            var nameWithVersion = RetrieveElement(0);

            // The name is never empty, so this only guards a split that yields an empty first
            // element, as in a name starting with '-'.
            if (string.IsNullOrEmpty(nameWithVersion))
            {
                return null;
            }

            var versionSeparatorIndex = nameWithVersion.IndexOf(VersionSeparatorCharacter);

            // A first element without '.' has no version here, e.g. "win10" yields null, while
            // "win.10" yields 10.0.
            if (versionSeparatorIndex < 0)
            {
                return null;
            }
            
            var versionValue = nameWithVersion.Substring(versionSeparatorIndex + 1);
        
            // Single number instead of a regular version (i.e. "win10")?
            if (!versionValue.Contains(VersionSeparatorCharacter))
            {
                // A single number becomes a two-part version, e.g. "10" gives 10.0, so it compares
                // against versions such as "10.0"; non-numeric text makes int.Parse throw.
                var intVersion = int.Parse(versionValue, CultureInfo.InvariantCulture);

                return new Version(intVersion, 0);
            }

            return Version.Parse(versionValue);
        }
    }

    /// <summary>
    /// Gets the architecture.
    /// </summary>
    public string? Architecture => RetrieveElement(1);

    /// <summary>
    /// Gets the additional qualifiers.
    /// </summary>
    public string? AdditionalQualifiers => RetrieveElement(2);

    /// <summary>
    /// Returns true, if there are parents; false otherwise.
    /// </summary>
    public bool HasParents => _imports.Any();

    /// <summary>
    /// Returns true, if there are children; false otherwise.
    /// </summary>
    public bool HasChildren
    {
        get
        {
            // Children are not stored; each check scans every catalog entry for one that imports
            // this name.
            foreach (var runtimeIdentifier in _catalog)
            {
                if (runtimeIdentifier.IsParent(this))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Gets the parent RIDs.
    /// </summary>
    public IEnumerable<RuntimeIdentifier> Parents
    {
        get
        {
            var parents = new List<RuntimeIdentifier>();

            foreach (var import in _imports)
            {
                // The indexer throws KeyNotFoundException when an import has no catalog entry.
                parents.Add(_catalog[import]);
            }

            // The default comparer has ancestors and descendants switched off, so the order rests
            // only on how closely OS, version, architecture and qualifiers match this identifier.
            parents.Sort(DefaultRelationshipComparer);

            return parents.AsReadOnly();
        }
    }

    /// <summary>
    /// Gets the child RIDs.
    /// </summary>
    public IEnumerable<RuntimeIdentifier> Children
    {
        get
        {
            var children = new List<RuntimeIdentifier>();

            foreach (var runtimeIdentifier in _catalog)
            {
                if (runtimeIdentifier.IsParent(this))
                {
                    children.Add(runtimeIdentifier);
                }
            }

            children.Sort(DefaultRelationshipComparer);

            return children.AsReadOnly();
        }
    }

    /// <summary>
    /// Gets the default relationship comparer.
    /// </summary>
    public IComparer<RuntimeIdentifier> DefaultRelationshipComparer => _lazyDefaultRelationshipComparer.Value;

    #region IEquatable<RuntimeIdentifier> Members

    /// <inheritdoc/>
    public bool Equals([NotNullWhen(true)] RuntimeIdentifier? other)
    {
        if (other is null)
        {
            return false;
        }

        // Equality is by name only, ordinal and case-sensitive, so two instances with the same
        // name are equal even when they belong to different catalogs.
        return Equals(other.ToString());
    }

    #endregion

    #region IEquatable<string> Members

    /// <inheritdoc/>
    public bool Equals([NotNullWhen(true)] string? other)
    {
        return string.Equals(_name, other, StringComparison.Ordinal);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Retrieves an element.
    /// </summary>
    /// <param name="index">Index identifier of the element.</param>
    /// <param name="separators">Element separator characters.</param>
    private string? RetrieveElement(int index, params char[] separators)
    {
        // '-' is always a separator; extra separators split further, e.g. "win10-x64" split on '-'
        // and '.' gives "win10", "x64".
        var separatorsCount = separators?.Length ?? 0;

        var characters = new char[separatorsCount + 1];

        characters[0] = ElementSeparatorCharacter;

        if (separatorsCount > 0)
        {
            Array.Copy(separators!, 0, characters, 1, separatorsCount);
        }

        var items = _name.Split(characters);

        if (items.Length <= index)
        {
            return null;
        }

        return items[index];
    }

    /// <summary>
    /// Depth-first search with a degree counter: 1 for a direct parent or child, plus one per
    /// generation. The first path found wins, and that path need not be the shortest. A cycle of
    /// imports makes it recurse without end.
    /// </summary>
    private int DetermineRelationshipDegree(RuntimeIdentifier runtimeIdentifier, bool parental, int currentRelationshipDegree)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNull(runtimeIdentifier);

        // Here "child" means the next node in the chosen direction, which is a parent when
        // parental is true.
        foreach (var child in parental? Parents: Children)
        {
            if (child.Equals(runtimeIdentifier))
            {
                return currentRelationshipDegree;
            }

            var relationshipDegree = child.DetermineRelationshipDegree(runtimeIdentifier, parental, currentRelationshipDegree + 1);

            if (relationshipDegree is not NotFound)
            {
                return relationshipDegree;
            }
        }

        return NotFound;
    }

    private IComparer<RuntimeIdentifier> CreateDefaultRelationshipComparer()
    {
        return CreateRelationshipComparer(false, false);
    }

    /// <summary>
    /// Creates a relationship comparer using the specified configuration.
    /// </summary>
    /// <param name="includeAncestors"></param>
    /// <param name="includeDescendants"></param>
    /// <returns></returns>
    public IComparer<RuntimeIdentifier> CreateRelationshipComparer(bool includeAncestors, bool includeDescendants)
    {
        return new RuntimeIdentifierRelationshipComparer(this, includeAncestors, includeDescendants);
    }

    /// <summary>
    /// Returns true, if the specified runtime identifier is a parent; false otherwise.
    /// </summary>
    /// <param name="runtimeIdentifier">Runtime identifier.</param>
    public bool IsParent(string runtimeIdentifier)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNull(runtimeIdentifier);

        return _imports.Contains(runtimeIdentifier);
    }

    /// <summary>
    /// Returns true, if the specified runtime identifier is a parent; false otherwise.
    /// </summary>
    /// <param name="runtimeIdentifier">Runtime identifier.</param>
    public bool IsParent(RuntimeIdentifier runtimeIdentifier)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNull(runtimeIdentifier);

        return IsParent(runtimeIdentifier.ToString());
    }

    /// <summary>
    /// Returns true, if the specified runtime identifier is a child; false otherwise.
    /// </summary>
    /// <param name="runtimeIdentifier">Runtime identifier.</param>
    public bool IsChild(string runtimeIdentifier)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNull(runtimeIdentifier);

        var childRuntimeIdentifier = _catalog[runtimeIdentifier];

        // The catalog indexer throws for an unknown name before this null check can take effect.
        return childRuntimeIdentifier is not null && childRuntimeIdentifier.IsParent(_name);
    }

    /// <summary>
    /// Returns true, if the specified runtime identifier is a child; false otherwise.
    /// </summary>
    /// <param name="runtimeIdentifier">Runtime identifier.</param>
    public bool IsChild(RuntimeIdentifier runtimeIdentifier)
    {
        ArgumentNullExceptionExtensions.ThrowIfNull(runtimeIdentifier);

        return IsChild(runtimeIdentifier.ToString());
    }

    /// <summary>
    /// Returns true, if the specified runtime identifier is an ancestor; false otherwise.
    /// </summary>
    /// <param name="runtimeIdentifier">Runtime identifier.</param>
    public bool IsAncestor(string runtimeIdentifier)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNull(runtimeIdentifier);

        // Walks the whole parent graph on every call, building and sorting Parents again at each
        // level.
        foreach (var parent in Parents)
        {
            if (parent.Equals(runtimeIdentifier))
            {
                return true;
            }

            if (parent.IsAncestor(runtimeIdentifier))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true, if the specified runtime identifier is an ancestor; false otherwise.
    /// </summary>
    /// <param name="runtimeIdentifier">Runtime identifier.</param>
    public bool IsAncestor(RuntimeIdentifier runtimeIdentifier)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNull(runtimeIdentifier);

        return IsAncestor(runtimeIdentifier.ToString());
    }

    /// <summary>
    /// Returns true, if the specified runtime identifier is a decendant; false otherwise.
    /// </summary>
    /// <param name="runtimeIdentifier">Runtime identifier.</param>
    public bool IsDescendant(string runtimeIdentifier)
    {
        // Each level scans the whole catalog through Children, so the cost grows with catalog size
        // times depth.
        foreach (var children in Children)
        {
            if (children.Equals(runtimeIdentifier))
            {
                return true;
            }

            if (children.IsDescendant(runtimeIdentifier))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true, if the specified runtime identifier is a decendant; false otherwise.
    /// </summary>
    /// <param name="runtimeIdentifier">Runtime identifier.</param>
    public bool IsDescendant(RuntimeIdentifier runtimeIdentifier)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNull(runtimeIdentifier);

        return IsDescendant(runtimeIdentifier.ToString());
    }

    /// <summary>
    /// Determines the relationship degree of a runtime identifier.
    /// </summary>
    /// <param name="runtimeIdentifier">Runtime identifier.</param>
    /// <param name="includeAncestors"></param>
    /// <param name="includeDescendants"></param>
    public int DetermineRelationshipDegree(RuntimeIdentifier runtimeIdentifier, bool includeAncestors, bool includeDescendants)
    {
        // Check
        ArgumentNullExceptionExtensions.ThrowIfNull(runtimeIdentifier);

        // A degree of 0 means the identifier is this one itself.
        if (Equals(runtimeIdentifier))
        {
            return Equal;
        }

        if (includeAncestors)
        {
            // Ancestors are searched first, so an identifier reached in both directions gets its
            // ancestor degree.
            int result = DetermineRelationshipDegree(runtimeIdentifier, true, 1);

            if (result != NotFound)
            {
                return result;
            }
        }

        if (!includeDescendants)
        {
            return NotFound;
        }

        return DetermineRelationshipDegree(runtimeIdentifier, false, 1);
    }

    #endregion

    #region object Members

    /// <inheritdoc/>
    public override bool Equals([NotNullWhen(true)] object? obj)
    {
        return Equals(obj as RuntimeIdentifier);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        return _name.GetHashCode();
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        return _name;
    }

    #endregion

    #region Nested Classes

    /// <summary>
    /// Orders identifiers so that the one closer to the reference identifier comes first; a
    /// negative result means x ranks ahead of y.
    /// </summary>
    private sealed class RuntimeIdentifierRelationshipComparer : IComparer<RuntimeIdentifier>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Comparer<int> s_relationshipDegreeComparer = Comparer<int>.Default;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly IEqualityComparer<Version?> s_versionComparer = EqualityComparer<Version?>.Default;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _includeAncestors;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _includeDescendants;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly RuntimeIdentifier _runtimeIdentifier;

        public RuntimeIdentifierRelationshipComparer(RuntimeIdentifier runtimeIdentifier, bool includeAncestors, bool includeDescendants)
        {
            _runtimeIdentifier = runtimeIdentifier ?? throw new ArgumentNullException(nameof(runtimeIdentifier)); ;
            _includeAncestors = includeAncestors;
            _includeDescendants = includeDescendants;
        }

        public int Compare(RuntimeIdentifier? x, RuntimeIdentifier? y)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(x);
            ArgumentNullExceptionExtensions.ThrowIfNull(y);

            // Same pointers?
            if (x.Equals(y))
            {
                // Equality is by name and not by reference, despite the comment above.
                return Equal;
            }

            if (_includeAncestors || _includeDescendants)
            {
                var xDegree = _runtimeIdentifier.DetermineRelationshipDegree(x, _includeAncestors, _includeDescendants);
                var yDegree = _runtimeIdentifier.DetermineRelationshipDegree(y, _includeAncestors, _includeDescendants);

                // X isn't an ancestor nor a descendant?
                if (xDegree is NotFound)
                {
                    // Y is an ancestor or a descendant?
                    return (yDegree is NotFound) ? Equal : Greater;
                }

                // Y isn't an ancestor nor a descendant?
                if (yDegree is NotFound)
                {
                    return Less;
                }

                // The lower the degree, the higher the relationship score
                var degreeComparison = s_relationshipDegreeComparer.Compare(xDegree, yDegree);

                if (degreeComparison != Equal)
                {
                    return degreeComparison;
                }
            }

            // OS matches?
            var result = Compare(_runtimeIdentifier.Os, x.Os, y.Os, StringComparer.Ordinal);

            if (result is Equal)
            {
                // Version matches?
                result = Compare(_runtimeIdentifier.Version, x.Version, y.Version, s_versionComparer);

                if (result != Equal)
                {
                    // Note: Version relationship can't be strict at all. E.g. win81 isn't compatible with win10,
                    // whereas win10 can execute... just like onecore and other variants...
                    return result;
                }
            }
            else
            {
                return result;
            }

            // Architecture matches?
            result = Compare(_runtimeIdentifier.Architecture, x.Architecture, y.Architecture, StringComparer.Ordinal);

            if (result != Equal)
            {
                return result;
            }

            // Additional qualifiers match?
            result = Compare(_runtimeIdentifier.AdditionalQualifiers, x.AdditionalQualifiers, y.AdditionalQualifiers, StringComparer.Ordinal);

            if (result != Equal)
            {
                return result;
            }

            return Equal;
        }

        /// <summary>
        /// Returns Equal when both or neither match the reference, Greater when only y matches and
        /// Less when only x matches.
        /// </summary>
        private static int Compare<T>(T current, T x, T y, IEqualityComparer<T> comparer)
        {
            ArgumentNullExceptionExtensions.ThrowIfNull(comparer);

            // X equals current element?
            if (comparer.Equals(current, x))
            {
                // Y equals current element?
                if (comparer.Equals(current, y))
                {
                    return Equal;
                }
            }
            else
            {
                // Y equals current element?
                if (comparer.Equals(current, y))
                {
                    return Greater;
                }

                return Equal;
            }

            return Less;
        }
    }

    #endregion
}
