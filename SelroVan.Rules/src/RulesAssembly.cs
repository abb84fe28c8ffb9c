namespace SelroVan.Rules
{
    using System.Reflection;

    /// <summary>
    /// The Rules project's own assembly, for the name tables that find their
    /// enumerators by reflection.
    /// </summary>
    public static class RulesAssembly
    {
        /// <summary>
        /// The assembly holding this type, whatever assembly calls it.
        /// </summary>
        public static Assembly Self => typeof(RulesAssembly).Assembly;
    }
}
