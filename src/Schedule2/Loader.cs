namespace Schedule2
{
    /// <summary>The mod's name, version and author, as the MelonInfo attribute gives them to MelonLoader.</summary>
    internal static class Loader
    {
        public const string Id = "Lumberjack";
        public const string Ver = "1.0.0";
        public const string Author = "S2_LJ";
    }
}
